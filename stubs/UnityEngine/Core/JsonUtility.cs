// Stand-in for UnityEngine.JsonUtility: JSON through Newtonsoft with the engine's field rules (public or [SerializeField] fields, no properties).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>Newtonsoft contract with the engine's rules; shared by JsonUtility and Resources.</summary>
    public sealed class UnityContractResolver : DefaultContractResolver
    {
        public static readonly UnityContractResolver Instance = new UnityContractResolver();

        private static bool UsesEngineRules(Type t) =>
            !t.IsPrimitive && t != typeof(string) && !t.IsEnum && !t.IsArray &&
            (t.Namespace == null || (!t.Namespace.StartsWith("System", StringComparison.Ordinal) && !t.Namespace.StartsWith("Newtonsoft", StringComparison.Ordinal)));

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            // Arrays and System types such as Dictionary fall back to Newtonsoft's default rules,
            // so a Dictionary field round-trips here. Unity's JsonUtility skips it.
            if (!UsesEngineRules(objectType)) return base.GetSerializableMembers(objectType);
            var chain = new List<Type>();
            for (var t = objectType; !SerializationRules.IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
            var members = new List<MemberInfo>();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!SerializationRules.IsSerializedField(f)) continue;
                    // Fields that reference engine objects are left out here. Unity's JsonUtility
                    // writes them as instance IDs.
                    if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    members.Add(f);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            if (member is FieldInfo && UsesEngineRules(member.DeclaringType))
            {
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                p.PropertyName = member.Name;
            }
            return p;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (UsesEngineRules(objectType))
            {
                contract.MemberSerialization = MemberSerialization.Fields;
                if (!objectType.IsAbstract && !objectType.IsInterface)
                {
                    if (typeof(ScriptableObject).IsAssignableFrom(objectType))
                        contract.DefaultCreator = () => ScriptableObject.CreateInstance(objectType);
                    else if (objectType.IsClass && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                        contract.DefaultCreator = () => SerializationRules.New(objectType);
                }
            }
            return contract;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);
            return contract;
        }
    }

    public static class JsonUtility
    {
        internal static JsonSerializerSettings Settings(bool pretty) => new JsonSerializerSettings
        {
            ContractResolver = UnityContractResolver.Instance,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Formatting = pretty ? Formatting.Indented : Formatting.None,
            TypeNameHandling = TypeNameHandling.None
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, Settings(prettyPrint));
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var result = JsonConvert.DeserializeObject(json, type, Settings(false));
            if (result != null && !type.IsValueType) SerializationRules.InitFields(result);
            return result;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings(false));
            SerializationRules.InitFields(objectToOverwrite);
        }
    }
}
