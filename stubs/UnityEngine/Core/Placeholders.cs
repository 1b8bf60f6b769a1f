// Stand-in for what scenes and prefabs provide (UnityEngine): blank objects for serialized references the missing scene/prefab would have set.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Placeholders
    {
        /// <summary>How deep Fill goes into the components it creates.</summary>
        public static int MaxDepth = 3;

        /// <summary>Stand-in hook for what a scene or prefab holds beyond blank fields (the host sets it): runs for each
        /// object that Fill prepares (the scene table's objects and every placeholder component, prefab or
        /// ScriptableObject), after its fields are set and before it wakes.</summary>
        public static Action<Object> Prepared;

        /// <summary>Sets null serialized Object fields (public or [SerializeField]) of target to blank placeholders.</summary>
        public static void Fill(object target)
        {
            if (target == null) return;
            World.suppressLifecycle++;
            var created = new List<GameObject>();
            try
            {
                Fill(target, 0, created);
            }
            finally
            {
                World.suppressLifecycle--;
            }
            foreach (var go in created)
                if (!go.isDestroyed) World.RefreshHierarchy(go);
        }

        /// <summary>One blank object of the type (a Component comes on a new GameObject of its own).</summary>
        public static Object Make(Type type)
        {
            World.suppressLifecycle++;
            var created = new List<GameObject>();
            Object result;
            try
            {
                result = Make(type, null, type.Name, 0, created);
            }
            finally
            {
                World.suppressLifecycle--;
            }
            foreach (var go in created)
                if (!go.isDestroyed) World.RefreshHierarchy(go);
            return result;
        }

        private static void Fill(object target, int depth, List<GameObject> created)
        {
            var parent = (target as Component)?.transform;
            foreach (var f in depth <= MaxDepth ? SerializationRules.SerializedFields(target.GetType()) : Array.Empty<FieldInfo>())
            {
                if (!typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                // A toggle has a group only where the scene gives it one.
                if (target is UI.Toggle && f.FieldType == typeof(UI.ToggleGroup)) continue;
                var current = f.GetValue(target) as Object;
                if (current != null) continue;
                var made = IsPrefabField(f)
                    ? PrefabAsset(f.FieldType, FieldLabel(f))
                    : Make(f.FieldType, parent, FieldLabel(f), depth, created);
                if (made != null) f.SetValue(target, made);
            }
            if (target is Object prepared) Prepared?.Invoke(prepared);
        }

        /// <summary>For an abstract component type (say TMP_Text), the nearest concrete subclass in its assembly.</summary>
        private static Type ConcreteOf(Type type)
        {
            Type best = null;
            int Depth(Type t) { var d = 0; for (; t != type; t = t.BaseType) d++; return d; }
            foreach (var t in type.Assembly.GetTypes())
                if (!t.IsAbstract && !t.ContainsGenericParameters && type.IsAssignableFrom(t)
                    && (best == null || Depth(t) < Depth(best) || (Depth(t) == Depth(best) && string.CompareOrdinal(t.Name, best.Name) < 0)))
                    best = t;
            return best;
        }

        /// <summary>A field named as a prefab refers to an asset, not to an object of the scene.</summary>
        private static bool IsPrefabField(FieldInfo f) =>
            f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0
            && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType));

        /// <summary>A blank prefab; for an abstract type none, as only the binding that instantiates it knows what it held.</summary>
        private static Object PrefabAsset(Type type, string name)
        {
            if (type.IsAbstract) return null;
            var go = MakeAsset(type, name);
            return type == typeof(GameObject) ? go : (Object)go.GetComponent(type);
        }

        private static string FieldLabel(FieldInfo f)
        {
            var n = f.Name.TrimStart('_');
            if (n.StartsWith("m_", StringComparison.Ordinal)) n = n.Substring(2);
            return n.Length > 0 ? char.ToUpperInvariant(n[0]) + n.Substring(1) : f.FieldType.Name;
        }

        private static Object Make(Type type, Transform parent, string name, int depth, List<GameObject> created)
        {
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                if (type == typeof(Object) || type == typeof(Component)) type = typeof(GameObject);
                else if (!type.IsInterface && typeof(Component).IsAssignableFrom(type) && ConcreteOf(type) is Type concrete) type = concrete;
                else return null;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // The game's scenes are interfaces: what they hold sits on RectTransforms.
                var go = new GameObject(name, true);
                if (parent != null) go.transform.SetParent(parent, false);
                else created.Add(go);
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return World.AddComponent(go, type, false);
                var c = World.AddComponent(go, type, false);
                if (c != null) Fill(c, depth + 1, created);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateUnstarted(type);
                so.name = name;
                Fill(so, depth + 1, created);
                World.StartScriptableObject(so);
                return so;
            }
            try
            {
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }

        /// <summary>A blank prefab (an asset outside every scene) holding a component of the type, or none for GameObject.</summary>
        public static GameObject MakePrefab(Type type, string name) => MakeAsset(type, name);

        /// <summary>A prefab-like asset: a GameObject outside every scene, not active in the hierarchy (clones are).</summary>
        internal static GameObject MakeAsset(Type type, string name)
        {
            World.suppressLifecycle++;
            try
            {
                var go = new GameObject(name, true);
                World.MakeAsset(go);
                if (type != typeof(GameObject) && !type.IsAbstract)
                {
                    var c = World.AddComponent(go, type, false);
                    if (c != null && !(c is Transform)) Fill(c, 1, new List<GameObject>());
                }
                return go;
            }
            finally
            {
                World.suppressLifecycle--;
            }
        }
    }
}
