using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CantWaitToLearn.Host;
using Cysharp.Threading.Tasks;
using CantWaitToLearn.Server;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.HUD;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Util;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Syvovo.ScreenTransition;
using Zenject;

namespace CantWaitToLearn.Tests
{
    /// <summary>
    /// Base of the tests that run the game: a fresh engine with its own data folders, the host's scene
    /// tables, and the stand-in server with the development settings pointed at it.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        private static readonly Lazy<StubServer> server = new Lazy<StubServer>(StartServer);

        /// <summary>
        /// Starts the stand-in server on a free port and gives this run its own copy of the settings in
        /// Resources, pointed at that port, so that test runs can overlap.
        /// </summary>
        private static StubServer StartServer()
        {
            var started = Task.Run(() => StubServer.StartAsync(0)).GetAwaiter().GetResult();
            var resources = Path.Combine(Path.GetTempPath(), "cwtl-tests", "resources-" + started.Port);
            foreach (var file in Directory.GetFiles(Resources.Root, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(resources, Path.GetRelativePath(Resources.Root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.WriteAllText(copy, File.ReadAllText(file).Replace("127.0.0.1:" + StubServer.DefaultPort, "127.0.0.1:" + started.Port));
            }
            Resources.Root = resources;
            return started;
        }

        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "cwtl-tests", Guid.NewGuid().ToString("N"));

        /// <summary>The exceptions the game logged during the test.</summary>
        protected readonly List<string> LoggedExceptions = new List<string>();

        protected GameTest()
        {
            EngineLoop.Reset();
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) LoggedExceptions.Add(message + "\n" + stack); };
            Application.persistentDataPath = Path.Combine(DataDir, "persistent");
            Application.temporaryCachePath = Path.Combine(DataDir, "cache");
            GameTables.Apply();
            _ = server.Value;
            // The game keeps its cache folder for the whole run; each test has its own data folder.
            typeof(MelvoRio.CantWaitToLearn.Content.PersistentContentService)
                .GetField("cachePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, null);
        }

        protected static StubServer Server => server.Value;

        protected static DiContainer Project => ProjectContext.Instance.Container;

        protected static DiContainer SceneContainer(string scene) => SceneContext.ForScene(scene).Container;

        protected static bool RunUntil(Func<bool> condition, int maxFrames = 6000) => EngineLoop.RunUntil(condition, maxFrames);

        protected static void Frames(int count) => EngineLoop.Run(count);

        protected static bool IsLoaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

        /// <summary>Loads a scene as the engine does and runs frames until it is loaded (anew, if it was).</summary>
        protected static void LoadScene(string scene, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var before = SceneManager.GetSceneByName(scene).handle;
            SceneManager.LoadScene(scene, mode);
            if (!RunUntil(() => IsLoaded(scene) && SceneManager.GetSceneByName(scene).handle != before, 600))
                throw new InvalidOperationException($"Scene {scene} did not load");
        }

        /// <summary>A press, release and click on the object, as the event system sends a tap.</summary>
        protected static void Tap(Component target)
        {
            var pointer = new PointerEventData(EventSystem.current) { clickCount = 1 };
            ExecuteEvents.Execute(target.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target.gameObject, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target.gameObject, pointer, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Loads the learner's gameworld, where the programme screen takes them.</summary>
        protected static GameworldView LoadGameworld(string gameworld)
        {
            LoadScene(gameworld);
            return EnterGameworld(gameworld);
        }

        /// <summary>Runs frames until the gameworld has laid out its content (its segments there, the loader hidden, as
        /// its content is read off the main thread) and takes taps (every building's button subscribed, which the
        /// controller does after the layout); gives its view.</summary>
        protected static GameworldView EnterGameworld(string gameworld)
        {
            var loader = Project.ResolveId<FadeLoaderView>(LoaderInstances.GlobalLoader);
            GameworldView world = null;
            if (!RunUntil(() => IsLoaded(gameworld) && (world = UnityEngine.Object.FindObjectOfType<GameworldView>()) != null
                && world.SegmentViews.Count > 0 && !loader.IsShown
                && world.SegmentViews.All(segment => segment.Button.GetComponent<UniRx.Triggers.ObservableTriggerBase>() != null)))
                throw new InvalidOperationException($"The gameworld {gameworld} did not set itself up");
            Frames(60);
            return world;
        }

        /// <summary>A new learner's first tap on the first building opens it, the next enters its lessons page.</summary>
        protected static void EnterBuilding(GameworldView world)
        {
            Tap(world.SegmentViews[0].Button);
            Frames(120);
            Tap(world.SegmentViews[0].Button);
            if (!RunUntil(() => IsLoaded("GamesPerBuilding")))
                throw new InvalidOperationException("The building was not entered");
        }

        /// <summary>The shapes each instruction names, in the order the caregiver taps them.</summary>
        protected static readonly Dictionary<string, (ShapeType, ShapeSize, int, ShapeType, ShapeSize, int)> instructions =
            new Dictionary<string, (ShapeType, ShapeSize, int, ShapeType, ShapeSize, int)>
            {
                ["caregiver-lock-instruction01"] = (ShapeType.Circle, ShapeSize.Large, 2, ShapeType.Square, ShapeSize.Large, 4),
                ["caregiver-lock-instruction02"] = (ShapeType.Circle, ShapeSize.Small, 4, ShapeType.Triangle, ShapeSize.Small, 5),
                ["caregiver-lock-instruction03"] = (ShapeType.Triangle, ShapeSize.Large, 3, ShapeType.Square, ShapeSize.Small, 2),
                ["caregiver-lock-instruction04"] = (ShapeType.Triangle, ShapeSize.Small, 3, ShapeType.Square, ShapeSize.Large, 1),
                ["caregiver-lock-instruction05"] = (ShapeType.Circle, ShapeSize.Large, 1, ShapeType.Square, ShapeSize.Small, 3),
                ["caregiver-lock-instruction06"] = (ShapeType.Circle, ShapeSize.Small, 2, ShapeType.Triangle, ShapeSize.Large, 2),
            };

        /// <summary>The caregiver reads the instruction on screen and taps the shapes it names.</summary>
        protected static void PassLock(CaregiverLockView view)
        {
            var (a, aSize, aTimes, b, bSize, bTimes) = instructions[view.instructionText.GetComponent<Polyglot.LocalizedTextMeshProUGUI>().Key];
            void Tap(ShapeType type, ShapeSize size, int times)
            {
                for (var i = 0; i < times; i++) view.shapeButtons.Single(b => b.shape.Equals(new Shape(type, size))).button.onClick.Invoke();
            }
            Tap(a, aSize, aTimes);
            Tap(b, bSize, bTimes);
        }

        /// <summary>In the gameworld the HUD's settings menu opens, its button there shows the caregiver lock, and the
        /// caregiver passes it.</summary>
        protected static void PassGameworldLock(string gameworld, Func<HUDView, Component> button)
        {
            var hud = SceneContainer(gameworld).Resolve<HUDView>();
            var lockView = SceneContainer(gameworld).Resolve<CaregiverLockView>();
            Tap(hud.SettingsButton);
            Tap(button(hud));
            if (!RunUntil(() => lockView.gameObject.activeInHierarchy, 600))
                throw new InvalidOperationException("The caregiver lock did not open");
            PassLock(lockView);
        }

        /// <summary>Runs frames until the task ends and gives its result.</summary>
        protected static T Await<T>(UniTask<T> task)
        {
            var t = task.AsTask();
            if (!RunUntil(() => t.IsCompleted))
                throw new TimeoutException("The task did not end");
            return t.GetAwaiter().GetResult();
        }

        protected static void Await(UniTask task) => Await(task.AsTask());

        protected static void Await(Task task)
        {
            if (!RunUntil(() => task.IsCompleted))
                throw new TimeoutException("The task did not end");
            task.GetAwaiter().GetResult();
        }

        /// <summary>Writes content/{folder}/{id}.json where the programme's extracted packages leave it.</summary>
        protected static void WriteContent(Programme programme, string folder, string id, string json)
        {
            var path = Path.Combine(RemoteContentService.GetContentExtractedPath(programme), "content", folder);
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, id + ".json"), json);
        }

        /// <summary>The programme as start-up lists it from the server's remote config (its fonts and colours).</summary>
        protected static Programme ServerProgramme(string id)
        {
            var library = Project.Resolve<ProgrammeLibrary>();
            if (library.GetProgrammeById(id) == null)
            {
                Await(Project.Resolve<IRemoteConfigurationController>().FetchConfig());
                library.AddProgrammes(Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes
                    .Select(ProgrammeMapper.ProgrammeFromConfig).ToArray());
            }
            return library.GetProgrammeById(id);
        }

        /// <summary>What start-up fetches of the programme's content: its demo packages, with the demo grade and what every
        /// exercise shows (the guide's spritesheets, the reward fruit and their images).</summary>
        protected static void FetchDemoPackages(Programme programme)
        {
            var content = Project.Resolve<IRemoteContentService>();
            Await(content.RefreshRemoteContentStatus(programme));
            Await(content.DownloadDemoPackagesForProgramme(programme));
        }

        /// <summary>What start-up and the profile picker do: the programme listed and current, users loaded, a new
        /// learner enrolled in its grade 1 logged in, and the programme's content switched to.</summary>
        protected static Guid SignInLearner(Programme programme)
        {
            var library = Project.Resolve<ProgrammeLibrary>();
            if (library.GetProgrammeById(programme.Id) == null)
                library.AddProgrammes(programme);
            library.SetCurrentProgramme(programme);
            Await(Project.Resolve<IUserDataProvider>().Initialize());
            var id = NewLearner(programme, "Mia");
            Await(Project.Resolve<IUserService>().Initialize());
            Await(Project.Resolve<IUserService>().LogInAs(id));
            Await(Project.Resolve<ChangeProgrammeCommand.Factory>().Create(programme.Id).Execute());
            return id;
        }

        /// <summary>What the onboarding does: a new learner enrolled in the programme's grade 1.</summary>
        protected static Guid NewLearner(Programme programme, string name)
        {
            var builder = Project.Resolve<AccountBuilder>();
            builder.StartNewAccount();
            builder.SetUsername(name);
            builder.EnrollInProgramme(programme, 1);
            return Await(builder.CreateAccount());
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
