// Stand-in for SRDebugger (SRDebug, SRDebugger, SRDebugger.Internal, SRF, SRF.Service): the debug panel is a renderer, so it only keeps its shown/hidden state; the options registry and services are real.
using System;
using System.Collections.Generic;
using SRDebugger;
using SRDebugger.Internal;

public static class SRDebug
{
    private static IDebugService instance;

    static SRDebug()
    {
        UnityEngine.EngineLoop.Resetting += () => instance = null;
    }

    public static IDebugService Instance => instance;

    public static void Init()
    {
        instance ??= new DebugService();
    }
}

namespace SRDebugger
{
    public enum DefaultTabs
    {
        SystemInformation = 0,
        Options = 1,
        Console = 2,
        Profiler = 3,
        BugReporter = 4
    }

    public interface IDebugService
    {
        bool IsDebugPanelVisible { get; }
        void ShowDebugPanel(DefaultTabs tab, bool requireEntryCode = true);
        void HideDebugPanel();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IncrementAttribute : Attribute
    {
        public double Increment { get; }

        public IncrementAttribute(double increment)
        {
            Increment = increment;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NumberRangeAttribute : Attribute
    {
        public double Min { get; }
        public double Max { get; }

        public NumberRangeAttribute(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class SortAttribute : Attribute
    {
        public int SortPriority { get; }

        public SortAttribute(int priority)
        {
            SortPriority = priority;
        }
    }
}

namespace SRDebugger.Internal
{
    internal sealed class DebugService : IDebugService
    {
        public bool IsDebugPanelVisible { get; private set; }

        /// <summary>
        /// This stub ignores the tab and requireEntryCode and sets the flag at once; in SRDebugger
        /// the panel opens on the given tab, and only after the entry code is entered when one is
        /// required and enabled.
        /// </summary>
        public void ShowDebugPanel(DefaultTabs tab, bool requireEntryCode = true)
        {
            IsDebugPanelVisible = true;
        }

        public void HideDebugPanel()
        {
            IsDebugPanelVisible = false;
        }
    }

    /// <summary>Objects whose properties and methods the options tab would list.</summary>
    public class InternalOptionsRegistry
    {
        private readonly List<object> containers = new List<object>();

        public IReadOnlyList<object> Containers => containers;

        public void AddOptionContainer(object container)
        {
            if (container != null && !containers.Contains(container))
            {
                containers.Add(container);
            }
        }
    }
}

namespace SRF.Service
{
    /// <summary>One instance per service type, made on first request.</summary>
    public static class SRServiceManager
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        static SRServiceManager()
        {
            UnityEngine.EngineLoop.Resetting += () => services.Clear();
        }

        public static T GetService<T>() where T : class
        {
            if (!services.TryGetValue(typeof(T), out object service))
            {
                service = Activator.CreateInstance(typeof(T));
                services[typeof(T)] = service;
            }
            return (T)service;
        }
    }
}

namespace SRF
{
    using UnityEngine;

    public static class SRFIListExtensions
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>A uniformly chosen element; throws on an empty list.</summary>
        public static T Random<T>(this IList<T> list)
        {
            if (list.Count == 0)
            {
                throw new IndexOutOfRangeException("Cannot select a random item from an empty list");
            }
            return list[random.Next(list.Count)];
        }

        /// <summary>A uniformly chosen element, or default for an empty list.</summary>
        public static T RandomOrDefault<T>(this IList<T> list)
        {
            return list.Count == 0 ? default : list[random.Next(list.Count)];
        }
    }

    public static class SRFGameObjectExtensions
    {
        /// <summary>The first component of type T (an interface or class), or null.</summary>
        public static T GetIComponent<T>(this GameObject gameObject) where T : class
        {
            return gameObject.GetComponent(typeof(T)) as T;
        }
    }

    public static class SRFTransformExtensions
    {
        /// <summary>The direct children, in order; a snapshot, so callers may reparent while iterating.</summary>
        public static IEnumerable<Transform> GetChildren(this Transform transform)
        {
            var children = new List<Transform>(transform.childCount);
            for (int i = 0; i < transform.childCount; i++)
            {
                children.Add(transform.GetChild(i));
            }
            return children;
        }
    }
}
