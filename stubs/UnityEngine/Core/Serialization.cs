// Stand-in for the engine's serializer rules (UnityEngine): which fields are serialized, and the defaults it gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializationRules
    {
        private static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineBase(Type t) =>
            t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
            t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);

        /// <summary>
        /// Only modifiers and attributes are checked here; Unity also leaves out fields whose type
        /// it cannot serialize, such as Dictionary or multidimensional arrays.
        /// </summary>
        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false);
        }

        /// <summary>The serialized fields of a type, bases first, stopping at the engine's own base classes.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (serializedFields)
            {
                if (serializedFields.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (var t = type; !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerializedField));
                cached = list.ToArray();
                serializedFields[type] = cached;
                return cached;
            }
        }

        /// <summary>A plain class or struct the engine serializes by value ([Serializable], not from the base library).</summary>
        internal static bool IsCustomSerializable(Type t)
        {
            if (t == null || t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || t.IsInterface || t.IsAbstract) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static object New(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        /// <summary>What the engine does to a new script or asset: null string -> "", null array/List -> empty, null [Serializable] class -> new.</summary>
        internal static void InitFields(object target, int depth = 0)
        {
            // Nesting stops after seven levels in this stub; Unity's serializer allows
            // serializable classes to nest up to ten levels deep.
            if (target == null || depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                var ft = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (f.IsDefined(typeof(SerializeReference), false)) continue;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (IsList(ft)) f.SetValue(target, New(ft));
                    else if (ft.IsClass && IsCustomSerializable(ft) && depth < 7)
                    {
                        var inst = New(ft);
                        InitFields(inst, depth + 1);
                        f.SetValue(target, inst);
                    }
                }
                else if (ft.IsClass && IsCustomSerializable(value.GetType()))
                {
                    InitFields(value, depth + 1);
                }
            }
        }
    }
}
