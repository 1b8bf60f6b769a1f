/*
 * Maps library ids to root directories and reads files and JSON beneath them, addressed either by
 * library id plus relative path or by a full path. It also creates the cache directory when
 * constructed. Reset forgets every library mapping, so SetContentLibraryPath must be called again
 * before any path-based lookup works.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvovo.Demo;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Content
{
    public class PersistentContentService : IProgrammeResettableProvider
    {
        /// <summary>
        /// Computed once on first access and stored in a static field shared by all instances. In
        /// the editor or simulator it resolves to CwtlData/Cache beside the project's Assets
        /// folder; elsewhere it is Application.persistentDataPath.
        /// </summary>
        public static string CachePath
        {
            get
            {
                if (string.IsNullOrEmpty(cachePath))
                {
                    cachePath = ApplicationUtils.IsEditorOrSimulator
                        ? Path.Combine(Application.dataPath, "../CwtlData/Cache")
                        : Application.persistentDataPath;
                }

                return cachePath;
            }
        }

        private static string cachePath;

        /// <summary>
        /// Logging of library changes happens only in demo mode.
        /// </summary>
        protected bool IsVerbose => demoMode.IsDemo;

        [Inject] protected DemoMode demoMode;

        protected Dictionary<string, string> libraryPaths = new();

        /// <summary>
        /// Ignoring null values means JSON nulls are skipped during deserialization, so those
        /// members keep their default values.
        /// </summary>
        private readonly JsonSerializerSettings defaultSerializerSettings;
        /// <summary>
        /// Built from the same settings so that both LoadJson variants follow the same null rules.
        /// </summary>
        private readonly JsonSerializer defaultSerializer;

        public PersistentContentService()
        {
            defaultSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            defaultSerializer = JsonSerializer.Create(defaultSerializerSettings);

            InitializeCacheDirectory();
        }

        /// <summary>
        /// For an unregistered libraryId, GetFullPath returns null, Directory.Exists(null) is
        /// false, and the result is an empty list. The search covers only the top level of the
        /// directory.
        /// </summary>
        public List<string> GetAllFileNamesWithoutExtension(string libraryId, string relativePath, string searchPattern)
        {
            string fullPath = GetFullPath(libraryId, relativePath);

            if (!Directory.Exists(fullPath))
            {
                return new List<string>();
            }

            string[] fullPaths = Directory.GetFiles(fullPath, searchPattern);
            return new List<string>(fullPaths.Select(path => Path.GetFileNameWithoutExtension(path)));
        }

        public List<string> GetAllFileFullPaths(string libraryId, string relativePath, string searchPattern)
        {
            string fullPath = GetFullPath(libraryId, relativePath);

            if (!Directory.Exists(fullPath))
            {
                return new List<string>();
            }

            string[] fullPaths = Directory.GetFiles(fullPath, searchPattern);
            return new List<string>(fullPaths.Select(path => Path.GetFullPath(path)));
        }

        /// <summary>
        /// Registering an id again replaces its path.
        /// </summary>
        public void SetContentLibraryPath(string libraryId, string path)
        {
            if (IsVerbose)
            {
                Debug.Log($"[{GetType().Name}] Set content library '{libraryId}' with path '{path}'");
            }

            if (libraryPaths.ContainsKey(libraryId))
            {
                libraryPaths[libraryId] = path;
            }
            else
            {
                libraryPaths.Add(libraryId, path);
            }
        }

        public string ReadAllText(string fullPath)
        {
            return File.ReadAllText(fullPath);
        }

        public T LoadJson<T>(string libraryId, string relativePath)
        {
            // An unregistered library yields a null path, which File.Exists rejects, so the call
            // returns default.
            string fullPath = GetFullPath(libraryId, relativePath);

            return LoadJson<T>(fullPath);
        }

        /// <summary>
        /// typeSelector chooses the concrete type from the parsed JSON, for example by reading a
        /// discriminator field. The result is cast to T, so the chosen type must be T or derive
        /// from it.
        /// </summary>
        public T LoadJson<T>(string libraryId, string relativePath, Func<JObject, Type> typeSelector)
        {
            string fullPath = GetFullPath(libraryId, relativePath);

            if (!File.Exists(fullPath))
            {
                return default;
            }

            string json = ReadAllText(fullPath);
            JObject jObject = JObject.Parse(json);
            Type type = typeSelector(jObject);

            return (T)jObject.ToObject(type, defaultSerializer);
        }

        public T LoadJson<T>(string fullPath)
        {
            if (!File.Exists(fullPath))
            {
                return default;
            }

            string json = ReadAllText(fullPath);
            return JsonConvert.DeserializeObject<T>(json, defaultSerializerSettings);
        }

        /// <summary>
        /// Returns null for an unregistered id. If filePath is absolute, Path.Combine returns it
        /// unchanged and the library root is ignored.
        /// </summary>
        public string GetFullPath(string libraryId, string filePath)
        {
            if (libraryPaths.TryGetValue(libraryId, out string path))
            {
                return Path.Combine(path, filePath);
            }

            return null;
        }

        public void InitializeCacheDirectory()
        {
            // This has no effect when the directory already exists.
            Directory.CreateDirectory(CachePath);

            // When building for Android disallow the file to be accessed from the Gallery
            if (!Application.isEditor && Application.platform == RuntimePlatform.Android)
            {
                // Creates or truncates an empty .nomedia marker file and closes the handle
                // immediately.
                File.Create(Path.Combine(CachePath, ".nomedia")).Close();
            }
        }

        public UniTask Reset()
        {
            libraryPaths.Clear();
            return UniTask.CompletedTask;
        }
    }
}
