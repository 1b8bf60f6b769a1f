// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent(s) holding listeners (those a scene or prefab holds go with it on Instantiate).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode
    {
        EventDefined = 0,
        Void = 1,
        Object = 2,
        Int = 3,
        Float = 4,
        String = 5,
        Bool = 6
    }

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> listeners = new List<Delegate>();

        /// <summary>The listeners a scene or prefab holds (added while the engine builds it, before it wakes):
        /// Instantiate gives them to the clone, on the clone's own objects.</summary>
        [NonSerialized]
        private List<Delegate> persistent;

        protected void AddDelegate(Delegate d)
        {
            if (d == null) return;
            Listeners.Add(d);
            if (World.suppressLifecycle > 0) (persistent ??= new List<Delegate>()).Add(d);
        }

        /// <summary>What Instantiate does: the original's scene or prefab listeners, remapped onto the clone.</summary>
        internal void CopyPersistentFrom(UnityEventBase original, Func<Delegate, Delegate> remap)
        {
            if (original.persistent == null) return;
            persistent = new List<Delegate>();
            foreach (var d in original.persistent)
            {
                var copy = remap(d);
                Listeners.Add(copy);
                persistent.Add(copy);
            }
        }

        protected void RemoveDelegate(Delegate d)
        {
            var list = Listeners;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (Equals(list[i], d))
                {
                    list.RemoveAt(i);
                    return;
                }
            }
        }

        private List<Delegate> Listeners => listeners ??= new List<Delegate>();

        /// <summary>Snapshot, so listeners may add/remove while being invoked.</summary>
        protected Delegate[] Snapshot() => Listeners.ToArray();

        public void RemoveAllListeners()
        {
            Listeners.Clear();
            persistent = null;
        }

        /// <summary>Listeners a scene or prefab would hold are added headless with AddListener, so all count.</summary>
        public int GetPersistentEventCount() => Listeners.Count;
        /// <summary>
        /// This returns null for every index, as GetPersistentTarget does, and
        /// SetPersistentListenerState ignores its arguments; Unity gives the listener's method name
        /// and target and stores the call state, with Off keeping that listener from being invoked.
        /// </summary>
        public string GetPersistentMethodName(int index) => null;
        public Object GetPersistentTarget(int index) => null;
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }

        /// <summary>Stand-in only: the number of runtime listeners.</summary>
        public int ListenerCount => Listeners.Count;

        public static MethodInfo GetValidMethodInfo(object obj, string functionName, Type[] argumentTypes) =>
            obj?.GetType().GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, argumentTypes, null);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (UnityAction d in Snapshot()) d();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> d in Snapshot()) d(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> d in Snapshot()) d(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> d in Snapshot()) d(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (UnityAction<T0, T1, T2, T3> d in Snapshot()) d(arg0, arg1, arg2, arg3);
        }
    }
}
