// Stand-in for Zenject's ProjectContext/SceneContext and their kernels: installers from the scene table, NonLazy,
// scene injection, IInitializable/ITickable/IDisposable run with the headless engine's frames and scene loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// Zenject splits this work between a Context, which installs and injects, and a separate
    /// MonoKernel that runs the initializable, tickable and disposable managers. Here one component
    /// does both.
    /// </summary>
    public abstract class KernelContext : MonoBehaviour
    {
        private readonly List<GameObject> created = new List<GameObject>();
        private List<ITickable> tickables = new List<ITickable>();
        private List<IDisposable> disposables = new List<IDisposable>();
        private List<ILateDisposable> lateDisposables = new List<ILateDisposable>();
        private bool disposed;

        public DiContainer Container { get; protected set; }

        public bool Initialized { get; private set; }

        /// <summary>Creates the listed types in this context (installers and scene objects), then runs the installers.</summary>
        protected void Install(IEnumerable<Type> types)
        {
            var installers = new List<object>();
            foreach (var type in types ?? Enumerable.Empty<Type>())
            {
                if (typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    var go = Container.NewGameObject(type.Name);
                    go.SetActive(false);
                    created.Add(go);
                    var component = go.AddComponent(type);
                    Placeholders.Fill(component);
                    if (component is MonoInstaller) installers.Add(component);
                }
                else if (typeof(ScriptableObjectInstaller).IsAssignableFrom(type))
                {
                    var so = ScriptableObject.CreateInstance(type);
                    Placeholders.Fill(so);
                    installers.Add(so);
                }
                else if (typeof(Installer).IsAssignableFrom(type))
                {
                    installers.Add(type);
                }
                else
                {
                    throw new ZenjectException($"'{type}' in the scene table is neither an installer nor a MonoBehaviour.");
                }
            }

            // Installers run in table order whatever their kind. Zenject instead runs plain
            // installers first, then ScriptableObjectInstallers, then MonoInstallers.
            foreach (var entry in installers)
            {
                IInstaller installer;
                if (entry is Type plain) installer = (IInstaller)Container.Instantiate(plain);
                else
                {
                    Container.Inject(entry);
                    installer = (IInstaller)entry;
                }
                installer.InstallBindings();
            }
        }

        /// <summary>Resolves NonLazy bindings, injects the context's objects not injected yet, wakes the objects and
        /// initializes. As in Zenject, the NonLazy objects exist before the scene's objects inject, so a scene object's
        /// FromComponentInHierarchy dependency finds a component that another binding creates.</summary>
        protected void Finish(IEnumerable<GameObject> roots, GameObject contextRoot)
        {
            Container.ResolveNonLazy();

            // The table's own objects must inject; other objects found in the scene (blank placeholders standing in
            // for scene or prefab content) only log when they cannot.
            foreach (var root in roots.ToList())
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb is KernelContext || DiContainer.WasInjected(mb)) continue;
                if (created.Contains(mb.gameObject))
                {
                    Container.InjectIfNeeded(mb, null);
                    continue;
                }
                // Zenject stops with an exception when any scene object fails to inject. Here only
                // the table's own objects do; the others just log.
                try
                {
                    Container.InjectIfNeeded(mb, null);
                }
                catch (ZenjectException e)
                {
                    Debug.LogException(e);
                }
            }

            foreach (var go in created)
                if (go != null) go.SetActive(true);
            if (contextRoot != null) contextRoot.SetActive(true);

            pendingInitializables = Container.ResolveAllLocal<IInitializable>(this);
            // Only ITickable runs each frame here. There are no fixed or late tick lists and no
            // execution-order priorities, which Zenject's TickableManager has.
            tickables = Container.ResolveAllLocal<ITickable>(this);
            disposables = Container.ResolveAllLocal<IDisposable>(this);
            lateDisposables = Container.ResolveAllLocal<ILateDisposable>(this);
            if (!(this is SceneContext)) Initialize();
        }

        private List<IInitializable> pendingInitializables;

        /// <summary>A scene's kernel initializes at Start, as the engine starts the scene's objects after the
        /// scene is loaded (sceneLoaded listeners run first); the project context at once.</summary>
        protected void Start()
        {
            if (this is SceneContext) Initialize();
        }

        private void Initialize()
        {
            if (Initialized || pendingInitializables == null) return;
            var initializables = pendingInitializables;
            Initialized = true;
            foreach (var i in initializables)
            {
                try
                {
                    i.Initialize();
                }
                catch (Exception e)
                {
                    throw new ZenjectException($"Error while initializing IInitializable '{i.GetType()}': {e.Message}", e);
                }
            }
        }

        internal void Tick()
        {
            if (!Initialized || disposed) return;
            foreach (var t in tickables.ToList())
            {
                try
                {
                    t.Tick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void DisposeContext()
        {
            if (disposed) return;
            disposed = true;
            foreach (var d in disposables)
            {
                try
                {
                    d.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (var d in lateDisposables)
            {
                try
                {
                    d.LateDispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- engine hooks (installed when the stand-in assembly loads) ----

        [ModuleInitializer]
        internal static void Hook()
        {
            SceneManager.SceneBuilding += (scene, mode) => SceneContext.Build(scene);
            SceneManager.SceneUnloading += SceneContext.Unload;
            EngineLoop.Update += TickAll;
            EngineLoop.Resetting += ResetAll;
        }

        private static void TickAll()
        {
            if (ProjectContext.HasInstance) ProjectContext.Instance.Tick();
            foreach (var s in SceneContext.All.ToList()) s.Tick();
        }

        private static void ResetAll()
        {
            foreach (var s in SceneContext.All.AsEnumerable().Reverse().ToList()) s.DisposeContext();
            if (ProjectContext.HasInstance) ProjectContext.Instance.DisposeContext();
            SceneContext.ClearAll();
            ProjectContext.Clear();
            ZenjectSceneLoader.ClearPending();
        }
    }

    /// <summary>One per run, parent of every scene context; its objects are DontDestroyOnLoad.</summary>
    public class ProjectContext : KernelContext
    {
        private static ProjectContext instance;

        public static bool HasInstance => !(instance is null);

        public static ProjectContext Instance
        {
            get
            {
                if (instance is null) Create();
                return instance;
            }
        }

        private static void Create()
        {
            var go = new GameObject("ProjectContext");
            go.SetActive(false);
            Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<ProjectContext>();
            instance.Container = new DiContainer { DefaultParent = go.transform };
            instance.Container.BindInstance(new ZenjectSceneLoader(instance.Container));
            instance.Container.BindInstance(instance);
            // Zenject builds the project context from a ProjectContext prefab in Resources. Here
            // its installers come from ContextTable.ProjectInstallers.
            instance.Install(ContextTable.ProjectInstallers);
            instance.Finish(new[] { go }, go);
        }

        internal static void Clear() => instance = null;
    }

    /// <summary>One per loaded scene: runs that scene's installers from the scene table.</summary>
    public class SceneContext : KernelContext
    {
        private static readonly List<SceneContext> all = new List<SceneContext>();

        public Scene Scene { get; private set; }

        public string SceneName { get; private set; }

        public DiContainer ParentContainer => Container.ParentContainer;

        /// <summary>The live scene contexts, in load order.</summary>
        public static IReadOnlyList<SceneContext> All => all;

        /// <summary>The latest live context of the scene with that name (stand-in helper for tests and the host).</summary>
        public static SceneContext ForScene(string sceneName) => all.LastOrDefault(s => s.SceneName == sceneName);

        internal static void Build(Scene scene)
        {
            var project = ProjectContext.Instance;
            var pending = ZenjectSceneLoader.TakePending(scene.name);

            var go = new GameObject("SceneContext");
            if (go.scene != scene) SceneManager.MoveGameObjectToScene(go, scene);
            var context = go.AddComponent<SceneContext>();
            context.Scene = scene;
            context.SceneName = scene.name;
            context.Container = new DiContainer(pending?.Parent ?? project.Container) { ContextScene = scene };
            context.Container.BindInstance(new ZenjectSceneLoader(context.Container));
            context.Container.BindInstance(context);
            all.Add(context);

            pending?.ExtraBindings?.Invoke(context.Container);
            ContextTable.Scenes.TryGetValue(scene.name, out var types);
            // Zenject takes a scene's installers from the SceneContext placed in that scene. Here
            // the context is created on load and its list comes from ContextTable, so a scene
            // missing from the table installs nothing.
            context.Install(types);
            context.Finish(scene.GetRootGameObjects(), null);
        }

        internal static void Unload(Scene scene)
        {
            foreach (var context in all.Where(c => c.Scene == scene).Reverse().ToList())
            {
                all.Remove(context);
                context.DisposeContext();
            }
        }

        internal static void ClearAll() => all.Clear();
    }
}
