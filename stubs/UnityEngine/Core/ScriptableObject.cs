// Stand-in for UnityEngine.ScriptableObject: data objects made by CreateInstance (Awake/OnEnable run), serialized fields initialised as the engine does.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool enableCalled;

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializationRules.InitFields(so);
            World.StartScriptableObject(so);
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var t in World.SafeTypes(asm))
                    if ((t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t))
                        return CreateInstance(t);
            }
            return null;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Stand-in: made without running Awake/OnEnable (used before data is read in, then started).</summary>
        internal static ScriptableObject CreateUnstarted(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializationRules.InitFields(so);
            return so;
        }

        public void SetDirty() { }
    }
}
