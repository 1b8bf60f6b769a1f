// Stand-in for UnityEngine.PlayerPrefs: key/value preferences kept in memory and persisted as JSON in persistentDataPath on Save (and on Quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        /// <summary>Stand-in only: the file the preferences persist to.</summary>
        public static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                var path = FilePath;
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    try
                    {
                        foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                        {
                            switch (p.Value.Type)
                            {
                                case JTokenType.Integer:
                                    values[p.Name] = p.Value.Value<int>();
                                    break;
                                case JTokenType.Float:
                                    values[p.Name] = p.Value.Value<float>();
                                    break;
                                default:
                                    values[p.Name] = p.Value.ToString();
                                    break;
                            }
                        }
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
                    }
                }
                return values;
            }
        }

        internal static void ResetMemory()
        {
            values = null;
            loadedFrom = null;
        }

        /// <summary>
        /// Setters never throw PlayerPrefsException here. Unity throws it on platforms with a
        /// storage quota when a value would push the preferences past that limit.
        /// </summary>
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => key != null && Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            var o = new JObject();
            foreach (var pair in Values)
            {
                switch (pair.Value)
                {
                    case int i:
                        o[pair.Key] = i;
                        break;
                    case float f:
                        o[pair.Key] = new JValue((double)f);
                        break;
                    default:
                        o[pair.Key] = (string)pair.Value;
                        break;
                }
            }
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, o.ToString(Formatting.Indented));
        }
    }
}
