// Stand-in for UnityEngine.Resources: loads plain files under Resources.Root (JSON for ScriptableObjects, any file for TextAsset); missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => loaded;
    }

    public class Resources
    {
        private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        /// <summary>Stand-in only: the folder the resources are read from (default: Resources beside the running assembly).</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void ResetCache() => cache.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var type = systemTypeInstance ?? typeof(Object);
            var key = (path.Replace('\\', '/').Trim('/'), type);
            if (cache.TryGetValue(key, out var cached) && cached != null) return cached;
            var result = LoadUncached(key.Item1, type);
            if (result != null) cache[key] = result;
            return result;
        }

        private static string FindFile(string path, params string[] preferredExtensions)
        {
            var basePath = Path.Combine(Root, path);
            foreach (var ext in preferredExtensions)
                if (File.Exists(basePath + ext)) return basePath + ext;
            var dir = Path.GetDirectoryName(basePath);
            var name = Path.GetFileName(basePath);
            if (dir == null || !Directory.Exists(dir)) return null;
            return Directory.EnumerateFiles(dir, name + ".*")
                .Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta", StringComparison.Ordinal))
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
        }

        private static Object LoadUncached(string path, Type type)
        {
            var name = Path.GetFileName(path);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var file = FindFile(path, ".json", ".asset");
                return file == null ? null : ReadScriptableObject(file, type, name);
            }
            if (typeof(TextAsset).IsAssignableFrom(type))
            {
                var file = FindFile(path, ".txt", ".json", ".csv", ".bytes");
                return file == null ? null : MakeTextAsset(file, name);
            }
            if (type == typeof(Object))
            {
                var file = FindFile(path, ".json", ".txt", ".csv", ".bytes");
                return file == null ? null : MakeTextAsset(file, name);
            }
            // These types never look for a file, so any path gives a fresh blank object. Unity's
            // Load returns null when no asset exists at the path.
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var asset = Placeholders.MakeAsset(type, name);
                return type == typeof(GameObject) ? asset : asset.GetComponent(type);
            }
            if (type.IsAbstract) return null;
            var placeholder = Placeholders.Make(type);
            if (placeholder != null) placeholder.name = name;
            return placeholder;
        }

        internal static TextAsset MakeTextAsset(string file, string name)
        {
            var asset = new TextAsset(File.ReadAllText(file));
            asset.name = name;
            return asset;
        }

        internal static ScriptableObject ReadScriptableObject(string file, Type type, string name)
        {
            if (type.IsAbstract) return null;
            var so = ScriptableObject.CreateUnstarted(type);
            so.name = name;
            try
            {
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
            }
            catch (Exception e)
            {
                Debug.LogException(new Exception($"Resources: could not read {file} as {type.Name}", e));
            }
            World.StartScriptableObject(so);
            return so;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path ?? "");
            if (!Directory.Exists(dir)) return Array.Empty<Object>();
            var result = new List<Object>();
            foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (file.EndsWith(".meta", StringComparison.Ordinal)) continue;
                var rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                var withoutExt = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                var asset = Load(withoutExt, systemTypeInstance);
                if (asset != null && systemTypeInstance.IsInstanceOfType(asset) && !result.Contains(asset)) result.Add(asset);
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset loads at once and the request is finished before it is returned. Unity's
            // ResourceRequest finishes on a later frame and reports isDone false until then.
            var request = new ResourceRequest { loaded = Load(path, type) };
            request.Finish();
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded, not even the cache, and the operation finishes at once. Unity
            // frees unreferenced assets over later frames.
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var key in cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) cache.Remove(key);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true);
    }
}
