// Stand-in for UnityEngine.SceneManagement: scenes by name (Single/Additive), built through the SceneBuilding hook, loaded over the following frame(s).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }

    public enum LocalPhysicsMode
    {
        None = 0,
        Physics2D = 1,
        Physics3D = 2
    }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;

        public LoadSceneParameters(LoadSceneMode mode)
        {
            loadSceneMode = mode;
            localPhysicsMode = LocalPhysicsMode.None;
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int handleValue;

        internal Scene(int handle) { handleValue = handle; }

        public int handle => handleValue;
        private SceneManager.SceneData Data => SceneManager.DataOf(handleValue);
        public string name => Data?.name;
        public string path => Data?.path;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.isLoaded ?? false;
        public bool isDirty => false;
        public int rootCount => Data?.roots.Count(g => !g.isDestroyed) ?? 0;
        public bool IsValid() => Data != null;

        /// <summary>
        /// Gives the roots of any known scene, loaded or not, and an empty array for an invalid
        /// one. Unity throws an ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() => Data?.roots.Where(g => !g.isDestroyed).ToArray() ?? Array.Empty<GameObject>();

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public bool Equals(Scene other) => handleValue == other.handleValue;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handleValue;
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int handle;
            public string name;
            public string path;
            public int buildIndex = -1;
            public bool isLoaded;
            public readonly List<GameObject> roots = new List<GameObject>();
        }

        private sealed class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
            public int readyFrame;
        }

        private static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly List<Pending> pending = new List<Pending>();
        private static readonly List<(SceneData scene, AsyncOperation op)> pendingUnloads = new List<(SceneData, AsyncOperation)>();
        private static int nextHandle;
        private static SceneData active, building, dontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Stand-in hook: the scene exists and receives new root objects; build its content here (before sceneLoaded).</summary>
        public static Action<Scene, LoadSceneMode> SceneBuilding;

        /// <summary>Stand-in hook: a scene is about to be unloaded (before its objects are destroyed).</summary>
        public static Action<Scene> SceneUnloading;

        /// <summary>Stand-in only: build index by scene name (the engine's build settings), when the host knows them.</summary>
        public static readonly Dictionary<string, int> BuildIndices = new Dictionary<string, int>();

        public static int sceneCount => loaded.Count;
        public static int loadedSceneCount => loaded.Count(s => s.isLoaded);
        /// <summary>
        /// Counts only the names the host put in BuildIndices, so it stays zero until they are
        /// filled. Unity counts the scenes in the build settings.
        /// </summary>
        public static int sceneCountInBuildSettings => BuildIndices.Count;

        internal static SceneData DataOf(int handle) => scenes.TryGetValue(handle, out var d) ? d : null;

        internal static void ResetScenes()
        {
            scenes.Clear();
            loaded.Clear();
            pending.Clear();
            pendingUnloads.Clear();
            active = building = dontDestroy = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        private static SceneData NewScene(string name)
        {
            // The path is built from the name and points at no file. In Unity it is the scene
            // asset's real location in the project.
            var d = new SceneData
            {
                handle = ++nextHandle,
                name = name,
                path = "Assets/Scenes/" + name + ".unity",
                buildIndex = BuildIndices.TryGetValue(name, out var i) ? i : -1
            };
            scenes[d.handle] = d;
            return d;
        }

        private static SceneData ActiveData
        {
            get
            {
                if (active == null)
                {
                    active = NewScene("Untitled");
                    active.isLoaded = true;
                    loaded.Add(active);
                }
                return active;
            }
        }

        // ---- object membership ----

        internal static void AttachNewRoot(GameObject go)
        {
            var target = building ?? ActiveData;
            target.roots.Add(go);
            go.sceneHandle = target.handle;
        }

        internal static void AttachRoot(GameObject go, Scene scene)
        {
            var d = DataOf(scene.handle) ?? building ?? ActiveData;
            if (!d.roots.Contains(go)) d.roots.Add(go);
            go.sceneHandle = d.handle;
        }

        internal static void DetachRoot(GameObject go)
        {
            DataOf(go.sceneHandle)?.roots.Remove(go);
        }

        internal static Scene SceneOf(GameObject go)
        {
            if (go == null) return default;
            return new Scene(go.transform.root.gameObject.sceneHandle);
        }

        internal static int RootIndex(GameObject go) => DataOf(go.sceneHandle)?.roots.IndexOf(go) ?? 0;

        internal static void SetRootIndex(GameObject go, int index)
        {
            var d = DataOf(go.sceneHandle);
            if (d == null) return;
            d.roots.Remove(go);
            d.roots.Insert(Math.Clamp(index, 0, d.roots.Count), go);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (dontDestroy == null)
            {
                dontDestroy = NewScene("DontDestroyOnLoad");
                dontDestroy.isLoaded = true;
            }
            if (root.sceneHandle == dontDestroy.handle) return;
            DetachRoot(root);
            dontDestroy.roots.Add(root);
            root.sceneHandle = dontDestroy.handle;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = DataOf(scene.handle);
            if (go == null || d == null || go.transform.parent != null) return;
            DetachRoot(go);
            d.roots.Add(go);
            go.sceneHandle = d.handle;
        }

        // ---- queries ----

        public static Scene GetActiveScene() => new Scene(ActiveData.handle);

        public static bool SetActiveScene(Scene scene)
        {
            var d = DataOf(scene.handle);
            if (d == null || !d.isLoaded || d == dontDestroy) return false;
            if (d == active) return true;
            var previous = active == null ? default : new Scene(active.handle);
            active = d;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            var d = loaded.FirstOrDefault(s => s.name == name);
            return d == null ? default : new Scene(d.handle);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            var d = loaded.FirstOrDefault(s => s.buildIndex == buildIndex);
            return d == null ? default : new Scene(d.handle);
        }

        public static Scene GetSceneAt(int index) => new Scene(loaded[index].handle);

        public static Scene CreateScene(string sceneName)
        {
            var d = NewScene(sceneName);
            d.isLoaded = true;
            loaded.Add(d);
            return new Scene(d.handle);
        }

        // ---- loading ----

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, 0);

        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            Queue(sceneName, parameters.loadSceneMode, 0);
            // Returns an invalid default Scene. Unity returns a handle to the scene being loaded.
            return default;
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(NameOfIndex(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, 1);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => Queue(sceneName, parameters.loadSceneMode, 1);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(NameOfIndex(sceneBuildIndex), mode);

        /// <summary>
        /// An index with no entry in BuildIndices becomes a scene named by its digits (index 3
        /// gives "3"), which then loads like any other. Unity logs an error and loads nothing for
        /// an index missing from the build settings.
        /// </summary>
        private static string NameOfIndex(int index) => BuildIndices.FirstOrDefault(p => p.Value == index).Key ?? index.ToString();

        private static AsyncOperation Queue(string sceneName, LoadSceneMode mode, int extraFrames)
        {
            World.Hook();
            var op = new AsyncOperation();
            pending.Add(new Pending { name = sceneName, mode = mode, operation = op, readyFrame = Time.frameCount + extraFrames });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);

        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            var d = DataOf(scene.handle);
            if (d == null || !d.isLoaded || loaded.Count(s => s.isLoaded) <= 1)
            {
                Debug.LogWarning($"Unloading the scene '{scene.name}' is not possible (not loaded, or the last loaded scene).");
                return null;
            }
            World.Hook();
            var op = new AsyncOperation();
            pendingUnloads.Add((d, op));
            return op;
        }

        [Obsolete("Use UnloadSceneAsync")]
        public static bool UnloadScene(string sceneName)
        {
            var d = DataOf(GetSceneByName(sceneName).handle);
            if (d == null) return false;
            Unload(d);
            return true;
        }

        /// <summary>Runs at the end of each frame: finishes unloads and loads that are due.</summary>
        internal static void ProcessPending()
        {
            if (pendingUnloads.Count > 0)
            {
                var unloads = pendingUnloads.ToList();
                pendingUnloads.Clear();
                foreach (var (d, op) in unloads)
                {
                    Unload(d);
                    op.Finish();
                }
            }
            if (pending.Count == 0) return;
            foreach (var p in pending.ToList())
            {
                if (!pending.Contains(p)) continue;
                if (!p.operation.allowSceneActivation)
                {
                    p.operation.SetProgress(0.9f);
                    continue;
                }
                if (Time.frameCount < p.readyFrame)
                {
                    p.operation.SetProgress(0.9f);
                    continue;
                }
                pending.Remove(p);
                Load(p.name, p.mode);
                p.operation.Finish();
            }
        }

        /// <summary>
        /// Any name loads, giving an empty scene unless SceneBuilding adds objects. Unity refuses a
        /// scene that is not in the build settings and logs an error.
        /// </summary>
        private static void Load(string sceneName, LoadSceneMode mode)
        {
            World.RunInitializers(false);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var d in loaded.ToList()) Unload(d);
            }
            var scene = NewScene(sceneName);
            loaded.Add(scene);
            var previousActive = active;
            if (mode == LoadSceneMode.Single || active == null) active = scene;
            var handle = new Scene(scene.handle);
            var outer = building;
            building = scene;
            try
            {
                SceneBuilding?.Invoke(handle, mode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = outer;
            }
            scene.isLoaded = true;
            if (mode == LoadSceneMode.Single) Time.LevelLoaded();
            sceneLoaded?.Invoke(handle, mode);
            World.RunInitializers(true);
            if (active == scene && previousActive != scene)
                activeSceneChanged?.Invoke(previousActive == null ? default : new Scene(previousActive.handle), handle);
        }

        private static void Unload(SceneData d)
        {
            var handle = new Scene(d.handle);
            try
            {
                SceneUnloading?.Invoke(handle);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            foreach (var root in d.roots.ToList()) World.DestroyNow(root);
            d.roots.Clear();
            d.isLoaded = false;
            loaded.Remove(d);
            if (active == d) active = loaded.FirstOrDefault(s => s.isLoaded);
            sceneUnloaded?.Invoke(handle);
        }
    }
}
