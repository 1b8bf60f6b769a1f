// Stand-in for UnityEngine.GameObject: components, activation (with lifecycle), tags, scene membership, lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformField;
        internal bool activeSelfField = true;
        internal int sceneHandle;
        internal bool isAsset;
        private string tagField = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            if (components == null) return;
            foreach (var t in components)
            {
                if (typeof(Transform).IsAssignableFrom(t)) continue;
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            transformField = rectTransform ? new RectTransform() : new Transform();
            transformField.gameObjectField = this;
            components.Add(transformField);
            World.RegisterGameObject(this);
            SceneManager.AttachNewRoot(this);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !isDestroyed && activeSelfField && (transformField.parentField == null ? !isAsset : transformField.parentField.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        /// <summary>
        /// The layer setter stores any int here, while Unity accepts only 0 to 31 and reports an
        /// error for anything else.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => tagField;
            // Any string is stored as the tag, and null or empty becomes Untagged; Unity rejects a
            // tag that is not defined in its tag manager.
            set => tagField = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public Scene scene => SceneManager.SceneOf(this);

        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false here, where
        /// Unity reports that the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) => tagField == tag;

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            World.RefreshHierarchy(this);
        }

        [Obsolete]
        public bool active
        {
            get => activeInHierarchy;
            set => SetActive(value);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => World.AddComponent(this, componentType, true);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in components)
                if (!c.isDestroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.isDestroyed && c is T).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) => components.Where(c => !c.isDestroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            World.InChildren(this, type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => World.InChildren(this, typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => World.InChildren(this, type, includeInactive).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive) => World.InParent(this, type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => World.InParent(this, typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => World.InParent(this, type, includeInactive).ToArray();

        // ---- messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!World.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var any = false;
            foreach (var t in World.SelfAndDescendants(this).ToList())
                if (t.activeInHierarchy) any |= World.SendMessage(t, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var any = false;
            for (var t = transform; t != null; t = t.parent) any |= World.SendMessage(t.gameObject, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessageUpwards {methodName} has no receiver!");
        }

        // ---- static lookups ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                var trimmed = name.TrimStart('/');
                var first = trimmed.Split('/')[0];
                foreach (var root in World.LiveGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == first))
                {
                    var rest = trimmed.Length > first.Length ? trimmed.Substring(first.Length + 1) : "";
                    var t = rest.Length == 0 ? root.transform : root.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return World.LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject FindGameObjectWithTag(string tag) => World.LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.CompareTag(tag));

        public static GameObject[] FindGameObjectsWithTag(string tag) => World.LiveGameObjects().Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray();

        /// <summary>
        /// This creates only a bare object named after the primitive, with a Transform and nothing
        /// else; Unity also adds the mesh filter, renderer and collider for the shape.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }
}
