// Stand-in for the engine's Instantiate (UnityEngine): clones a GameObject with its components and children, copying serialized state and remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private sealed class RefComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        private static readonly object Skip = new object();
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo != null) return InstantiateGameObject(original, sourceGo, parent, worldSpace, position, rotation);
            var map = new Dictionary<Object, Object>(new RefComparer());
            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.CreateUnstarted(so.GetType());
                map[so] = copy;
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                World.StartScriptableObject(copy);
                return copy;
            }
            // Any other Object gets a shallow MemberwiseClone, so its reference fields stay shared
            // with the original; Unity instead makes a full engine-side copy of assets such as
            // materials or meshes.
            var clone = (Object)memberwiseClone.Invoke(original, null);
            clone.NewIdentity();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        private static Object InstantiateGameObject(Object original, GameObject source, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>(new RefComparer());
            GameObject root;
            World.suppressLifecycle++;
            try
            {
                root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                {
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                }
                if (parent != null)
                {
                    if (position.HasValue)
                    {
                        root.transform.SetParent(parent, false);
                        root.transform.position = position.Value;
                        root.transform.rotation = rotation ?? Quaternion.identity;
                    }
                    else if (worldSpace)
                    {
                        var p = source.transform.position;
                        var r = source.transform.rotation;
                        root.transform.SetParent(parent, false);
                        root.transform.position = p;
                        root.transform.rotation = r;
                    }
                    else
                    {
                        root.transform.SetParent(parent, false);
                    }
                }
                else if (position.HasValue)
                {
                    root.transform.position = position.Value;
                    root.transform.rotation = rotation ?? Quaternion.identity;
                }
            }
            finally
            {
                World.suppressLifecycle--;
            }
            World.RefreshHierarchy(root);
            if (parent != null) World.NotifyChildrenChanged(parent.gameObject);
            return map.TryGetValue(original, out var result) ? result : root;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var st = source.transformField;
            var go = new GameObject(source.name, st is RectTransform)
            {
                activeSelfField = source.activeSelfField,
                tag = source.tag,
                layer = source.layer,
                isStatic = source.isStatic,
                hideFlags = source.hideFlags
            };
            var t = go.transformField;
            t.localPositionField = st.localPositionField;
            t.localRotationField = st.localRotationField;
            t.localScaleField = st.localScaleField;
            if (t is RectTransform rt && st is RectTransform srt) rt.CopyRectFrom(srt);
            map[source] = go;
            map[st] = t;
            foreach (var c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = World.CreateRaw(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
                copy.hideFlags = c.hideFlags;
                map[c] = copy;
            }
            foreach (var child in st.children.ToList())
            {
                if (child.isDestroyed || child.gameObject == null || child.gameObject.isDestroyed) continue;
                var childClone = CloneTree(child.gameObject, map);
                childClone.transformField.SetParent(t, false);
            }
            return go;
        }

        /// <summary>Fields copied on Instantiate: the serialized ones, plus the state of the engine's own (stand-in) components.</summary>
        private static FieldInfo[] FieldsToCopy(Type type)
        {
            lock (copyFields)
            {
                if (copyFields.TryGetValue(type, out var cached)) return cached;
                var stubs = typeof(Object).Assembly;
                var list = new List<FieldInfo>();
                for (var t = type; !SerializationRules.IsEngineBase(t); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsStatic || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (SerializationRules.IsSerializedField(f) || t.Assembly == stubs) list.Add(f);
                    }
                }
                cached = list.ToArray();
                copyFields[type] = cached;
                return cached;
            }
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in FieldsToCopy(source.GetType()))
            {
                var v = Copy(f.GetValue(source), f.FieldType, map, depth);
                if (!ReferenceEquals(v, Skip)) f.SetValue(target, v);
            }
        }

        /// <summary>A listener on the clone: its target (an object of the original, or a lambda's captured objects) swapped for the clone's.</summary>
        private static Delegate Remap(Delegate listener, Dictionary<Object, Object> map)
        {
            var target = listener.Target;
            var mapped = target == null ? null : RemapTarget(target, map, 0);
            return ReferenceEquals(mapped, target) ? listener : Delegate.CreateDelegate(listener.GetType(), mapped, listener.Method);
        }

        private static object RemapTarget(object target, Dictionary<Object, Object> map, int depth)
        {
            if (target is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = target.GetType();
            if (depth > 3 || !type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) return target;
            var copy = memberwiseClone.Invoke(target, null);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var v = f.GetValue(target);
                if (v != null && !f.FieldType.IsValueType) f.SetValue(copy, RemapTarget(v, map, depth + 1));
            }
            return copy;
        }

        private static object Copy(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            // A struct value is copied whole here, even fields Unity would not serialize, such as
            // private ones without SerializeField; Unity's clone goes through serialization and
            // leaves those at their defaults.
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
            if (depth > 10) return Skip;
            if (value is Events.UnityEventBase original)
            {
                var copy = (Events.UnityEventBase)SerializationRules.New(type);
                CopyFields(value, copy, map, depth + 1);
                copy.CopyPersistentFrom(original, d => Remap(d, map));
                return copy;
            }
            if (value is Array array && type.GetArrayRank() == 1)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++)
                {
                    var e = Copy(array.GetValue(i), type.GetElementType(), map, depth + 1);
                    copy.SetValue(ReferenceEquals(e, Skip) ? null : e, i);
                }
                return copy;
            }
            if (SerializationRules.IsList(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                var elementType = type.GetGenericArguments()[0];
                foreach (var item in (IList)value)
                {
                    var e = Copy(item, elementType, map, depth + 1);
                    list.Add(ReferenceEquals(e, Skip) ? null : e);
                }
                return list;
            }
            if (SerializationRules.IsCustomSerializable(type))
            {
                var copy = SerializationRules.New(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}
