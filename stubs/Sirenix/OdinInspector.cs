// Stand-in for Odin Inspector (Sirenix.OdinInspector, Sirenix.Utilities): inspector attributes and dropdown lists; editor only, no behaviour.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class ValueDropdownAttribute : Attribute
    {
        public string ValuesGetter { get; }

        public ValueDropdownAttribute(string valuesGetter)
        {
            ValuesGetter = valuesGetter;
        }
    }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(T value)
        {
            Add(new ValueDropdownItem<T>(value?.ToString(), value));
        }

        public void Add(string text, T value)
        {
            Add(new ValueDropdownItem<T>(text, value));
        }
    }

    /// <summary>A ScriptableObject whose fields Odin serializes; here the engine's own rules apply.</summary>
    public abstract class SerializedScriptableObject : UnityEngine.ScriptableObject
    {
    }
}

namespace Sirenix.Utilities
{
    internal static class NamespaceMarker
    {
    }
}
