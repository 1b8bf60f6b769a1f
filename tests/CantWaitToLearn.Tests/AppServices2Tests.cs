/*
 * Integration tests drive the game's services and views through the test harness it inherits,
 * reaching them through the project container, loaded scenes and objects built in code. Most tests
 * write their inputs to disk, fetch them from the local test server or set engine statics before
 * acting, then check what was shown, raised, written or removed. Engine statics such as the
 * platform, internet reachability and data path are saved and restored in finally blocks, so later
 * tests see their normal values. Helpers at the end read private fields by reflection, register
 * content library folders, report which notice is shown and build WAV bytes and a ready fade
 * loader.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn;
using MelvoRio.CantWaitToLearn.AppSupport;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.ErrorHandler;
using MelvoRio.CantWaitToLearn.Fonts;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.LocalDebugContent;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Network.Events;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Util;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Samples.ContentChunkSample;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.Startup;
using MelvoRio.CantWaitToLearn.Utils;
using MelvoRio.CantWaitToLearn.Video;
using MelvoRio.CantWaitToLearn.Video.Events;
using Polyglot;
using Syvovo.Events;
using Syvovo.InputUtils;
using Syvovo.ScreenTransition;
using Syvovo.UIPanel;
using Syvovo.UIPanel.Animators;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace CantWaitToLearn.Tests
{
    public class AppServices2Tests : GameTest
    {
        // A2
        [Fact]
        public void AppSupportShowsOneBlockingNoticeByPriority()
        {
            // Loading the startup scene and running one frame creates the single notification
            // dialog that the rest of the test inspects.
            LoadScene("Startup");
            Frames(1);
            var dispatcher = Project.Resolve<IEventDispatcher>();
            var dialog = Object.FindObjectsOfType<NotificationDialog>().Single();
            // A null result means the dialog's canvas is disabled, that is, no notice is on
            // screen.
            string Shown() => ShownNotice(dialog);

            // The expected sequence follows a priority order. A connection loss replaces a generic
            // error, and a later blocking error does not displace it. Maintenance outranks the
            // connection loss, and ending maintenance brings the connection notice back. Restoring
            // the connection leaves nothing shown.
            dispatcher.DispatchEvent(new BlockingErrorEvent());
            Assert.Equal("generic-error-title", Shown());
            dispatcher.DispatchEvent(new RequiredConnectionNotAvailableEvent());
            Assert.Equal("disconnected-title", Shown());
            dispatcher.DispatchEvent(new BlockingErrorEvent("other-title", "other-message", true));
            Assert.Equal("disconnected-title", Shown());
            dispatcher.DispatchEvent(new MaintenanceModeActivatedEvent());
            Assert.Equal("maintenance-mode-title", Shown());
            dispatcher.DispatchEvent(new MaintenanceModeDeactivatedEvent());
            Assert.Equal("disconnected-title", Shown());
            dispatcher.DispatchEvent(new ConnectionRestoredEvent());
            Assert.Null(Shown());
            // The critical update arrives first and still stays on top when maintenance and
            // connection loss follow it, so the order of arrival does not decide which notice is
            // shown.
            dispatcher.DispatchEvent(new CriticalUpdateRequiredEvent("1.0.0", "2.0.0", "store"));
            dispatcher.DispatchEvent(new MaintenanceModeActivatedEvent());
            dispatcher.DispatchEvent(new RequiredConnectionNotAvailableEvent());
            Assert.Equal("critical-update-title", Shown());

            // A notice that another's close shows can be closed by its own id.
            var next = System.Guid.Empty;
            // Hide closes the generic error, and its onClosed callback at once shows the
            // connection notice and stores that notice's id in next. HideIfCurrent must accept
            // this id and report true.
            dialog.Show("generic-error-title", "generic-error-message", onClosed: () => next = dialog.Show("disconnected-title", "disconnected-message"));
            dialog.Hide();
            Assert.True(dialog.HideIfCurrent(next));
            Assert.Null(Shown());
        }

        // A2
        [Fact]
        public void StartupOnACachedConfigNeedingAnUpdateStopsOnTheCriticalUpdateNotice()
        {
            // The served config is copied into the cached-config file with a minimum version above
            // the app's and maintenance switched on. If the served text does not contain these
            // exact strings, Replace leaves it unchanged and the test no longer sets up this case.
            using (var http = new System.Net.Http.HttpClient())
            {
                var config = http.GetStringAsync(Server.BaseUrl + "/content/app-config.json").Result
                    .Replace("\"MinimumVersion\": \"1.0.0\"", "\"MinimumVersion\": \"9.0.0\"")
                    .Replace("\"MaintenanceMode\": false", "\"MaintenanceMode\": true");
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(RemoteConfigurationController.CachedConfigPath, config);
            }
            // Port 1 on loopback gives a remote URL that cannot be reached, so startup has to rely
            // on the cached config written above.
            Project.Resolve<RemoteAppConfigSettings>().RemoteConfigUrl = "http://127.0.0.1:1/app-config.json";

            LoadScene("Startup");
            var dialog = Object.FindObjectsOfType<NotificationDialog>().Single();
            // The critical update notice must win over the maintenance flag also set in the cache.
            // Running 60 more frames then checks that startup stays on it instead of moving on to
            // the next scene.
            Assert.True(RunUntil(() => ShownNotice(dialog) == "critical-update-title", 600));
            Frames(60);
            Assert.Equal("critical-update-title", ShownNotice(dialog));
            Assert.True(IsLoaded("Startup"));
            Assert.False(IsLoaded("ChooseContext"));
        }

        /// <summary>
        /// Reads the dialog's private canvas and title fields. The title's localization key is
        /// returned only while the canvas is enabled.
        /// </summary>
        private static string ShownNotice(NotificationDialog dialog) =>
            Field<Canvas>(dialog, "canvas").enabled ? Field<LocalizedTextMeshProUGUI>(dialog, "title").Key : null;

        // A3
        [Fact]
        public void RemoteContentDownloadsExtractsAndRemovesAGradeChunk()
        {
            // Seeds the old single-cache layout so the migrator has something to move. The checks
            // after it expect the file under the programme's own folder and the old root gone.
            var oldCache = Path.Combine(PersistentContentService.CachePath, "full-content", "v1", "content");
            Directory.CreateDirectory(oldCache);
            File.WriteAllText(Path.Combine(oldCache, "old.json"), "{}");
            Await(Project.Resolve<IContentCacheMigrator>().ExecuteMigrations().AsUniTask());
            Assert.True(File.Exists(Path.Combine(PersistentContentService.CachePath, "ua-uk-math", "content", "content", "old.json")));
            Assert.False(Directory.Exists(Path.Combine(PersistentContentService.CachePath, "full-content")));

            Await(Project.Resolve<IRemoteConfigurationController>().FetchConfig());
            // The programme is mapped from the fetched remote config entry with id ua-uk-math, and
            // First throws if the config has no such entry.
            var math = ProgrammeMapper.ProgrammeFromConfig(Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes.First(p => p.Id == "ua-uk-math"));
            var content = Project.Resolve<IRemoteContentService>();
            Await(content.RefreshRemoteContentStatus(math).AsUniTask());
            var status = content.GetProgrammeContentStatus(math);
            var chunk = status.ChunkStatuses.Single();
            Assert.Equal("grade-g1", chunk.Chunk.GradeId);
            Assert.False(chunk.IsLocallyAvailable);
            Assert.True(content.GradeNeedsDownload(math, "grade-g1"));

            // Marking the one grade chunk for download also brings in its shared package. The
            // expected ids are math-common, then math-grade-g1.
            status.SetChunkAction(chunk, IChunkStatus.ChunkAction.Download);
            Assert.Equal(new[] { "math-common", "math-grade-g1" }, status.GetPackagesToDownload().Select(p => p.PackageToDownload.Id));
            Assert.True(status.GetTotalDownloadSizeBytes() > 0);
            var steps = new List<IRemoteContentService.IContentProgress.ProgressStep>();
            // The callback records each progress step, and the run must end on Finish. The checks
            // after it cover the extracted grade file, the package's .meta marker, the removal of
            // the download-temp folder and a manifest holding both packages.
            Await(content.ApplyContentStatus(status, p => steps.Add(p.Step)).AsUniTask());

            Assert.Equal(IRemoteContentService.IContentProgress.ProgressStep.Finish, steps.Last());
            Assert.True(content.IsGradeLocallyAvailable(math, "grade-g1"));
            Assert.False(content.GradeNeedsDownload(math, "grade-g1"));
            var extracted = RemoteContentService.GetContentExtractedPath(math);
            Assert.True(File.Exists(Path.Combine(extracted, "content", "grades", "grade-g1.json")));
            Assert.True(File.Exists(Path.Combine(extracted, "math-grade-g1.meta")));
            Assert.False(Directory.Exists(Path.Combine(PersistentContentService.CachePath, "ua-uk-math", "download-temp")));
            // The ids are sorted because the manifest's package order is not part of what is
            // checked.
            Assert.Equal(new[] { "math-common", "math-grade-g1" }, content.GetAssetsManifestForProgramme(math, true, true).Packages.Select(p => p.Id).OrderBy(id => id));

            // The status is read again for its chunk. Removal lists only the grade package, and
            // math-common has to stay in the manifest afterwards.
            status.SetChunkAction(status.ChunkStatuses.Single(), IChunkStatus.ChunkAction.Remove);
            Assert.Equal(new[] { "math-grade-g1" }, status.GetPackagesToRemove().Select(p => p.PackageArchiveManifest.Id));
            Await(content.ApplyContentStatus(status, null).AsUniTask());
            Assert.False(content.IsGradeLocallyAvailable(math, "grade-g1"));
            Assert.False(File.Exists(Path.Combine(extracted, "math-grade-g1.meta")));
            var kept = content.GetAssetsManifestForProgramme(math, true, true).Packages.Select(p => p.Id).ToList();
            Assert.Contains("math-common", kept);
            Assert.DoesNotContain("math-grade-g1", kept);
        }

        // A3
        [Fact]
        public void RemoteContentOffersNoUpdateForDemoPackagesThatWereNeverDownloaded()
        {
            Await(Project.Resolve<IRemoteConfigurationController>().FetchConfig());
            var math = ProgrammeMapper.ProgrammeFromConfig(Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes.First(p => p.Id == "ua-uk-math"));
            var content = Project.Resolve<IRemoteContentService>();
            Await(content.RefreshRemoteContentStatus(math).AsUniTask());
            var status = content.GetProgrammeContentStatus(math);
            // Downloads the grade chunk first, so the refresh that follows has local content to
            // compare with.
            status.SetChunkAction(status.ChunkStatuses.Single(), IChunkStatus.ChunkAction.Download);
            Await(content.ApplyContentStatus(status, null).AsUniTask());

            Await(content.RefreshRemoteContentStatus(math).AsUniTask());
            status = content.GetProgrammeContentStatus(math);
            // Demo packages were never fetched, so they must count neither as available nor as
            // having updates, and the total download size must be zero.
            Assert.False(status.DemoPackagesAreLocallyAvailable);
            Assert.False(status.DemoPackagesHaveUpdates);
            Assert.False(status.HasUpdate);
            Assert.Equal(0, status.GetTotalDownloadSizeBytes());
        }

        // A3
        [Fact]
        public void RemoteContentUsesTheCachedManifestWhenTheHostIsUnreachable()
        {
            Await(Project.Resolve<IRemoteConfigurationController>().FetchConfig());
            var config = Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes.First(p => p.Id == "ua-uk-math");
            var online = ProgrammeMapper.ProgrammeFromConfig(config);
            // An online refresh first, so that a manifest exists before the service is used
            // without a connection.
            Await(Project.Resolve<IRemoteContentService>().RefreshRemoteContentStatus(online).AsUniTask());

            // A later run of the game (a fresh service) without a connection.
            var offline = ProgrammeMapper.ProgrammeFromConfig(config);
            offline.RemoteContentHostAddress = "http://127.0.0.1:1/";
            // A new service instance from the container, so nothing the first service holds in
            // memory can answer for the offline programme.
            var content = Project.Instantiate<RemoteContentService>();
            Await(content.RefreshRemoteContentStatus(offline).AsUniTask());
            var status = content.GetProgrammeContentStatus(offline);
            // The remote host is marked unavailable, yet the chunk list still comes back, from the
            // manifest kept by the online refresh.
            Assert.False(status.IsRemoteAvailable);
            Assert.Equal("grade-g1", status.ChunkStatuses.Single().Chunk.GradeId);

            // The reading programme was never refreshed online, so nothing is cached for it.
            // Without a connection the refresh must throw the required-connection exception, which
            // Await passes on to Assert.Throws.
            var reading = ProgrammeMapper.ProgrammeFromConfig(Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes.First(p => p.Id == "ua-uk-reading"));
            reading.RemoteContentHostAddress = "http://127.0.0.1:1/";
            Assert.Throws<MelvoRio.CantWaitToLearn.Network.RequiredConnectionNotAvailableException>(() => Await(content.RefreshRemoteContentStatus(reading).AsUniTask()));
        }

        // A4
        [Fact]
        public void MediaProvidersLoadSpritesClipsAndFontsFromTheContentCache()
        {
            // Each collection JSON maps an id to an image hash and extension. Library registers
            // the folder so the providers look up files by that hash, such as a1 plus .png.
            var json = Path.Combine(Library("content"), "imagecollection");
            Directory.CreateDirectory(json);
            File.WriteAllText(Path.Combine(json, "imagecollection.json"), "[{\"InteractionItemId\":\"apple\",\"ImageReference\":{\"hash\":\"a1\",\"ext\":\".png\"}}]");
            File.WriteAllText(Path.Combine(json, "spritesheetscollection.json"), "[{\"spritesheetId\":\"run\",\"spritesheetReference\":{\"hash\":\"run\",\"ext\":\".png\",\"frameWidth\":2,\"framesPerSecond\":12}}]");
            var images = Library("images");
            // Every image is a 4 by 2 PNG. The spritesheet's two frame files run0 and run1 match
            // the two sheets the test later expects.
            foreach (var name in new[] { "a1.png", "run0.png", "run1.png" })
                File.WriteAllBytes(Path.Combine(images, name), new Texture2D(4, 2).EncodeToPNG());
            // Sixteen zero bytes are enough here, as the test only checks that the font is taken
            // up under the file's name.
            File.WriteAllBytes(Path.Combine(Library("fonts"), "regular.ttf"), new byte[16]);
            var clipPath = Path.Combine(Library("audio"), "hello.wav");
            // Eight thousand samples per second for one second, which the loader must report as a
            // length of 1 second.
            File.WriteAllBytes(clipPath, Wav(8000));

            var items = Project.Resolve<InteractionItemProvider>();
            var apple = Await(items.GetItemSprite("apple"));
            Assert.Equal(4, apple.texture.width);
            Assert.Equal("interaction_texture_apple", apple.texture.name);
            // An id with no entry in the collection gives null rather than an exception.
            Assert.Null(Await(items.GetItemSprite("pear")));

            var cached = Project.Resolve<CachedImageProvider>();
            var reference = new ImageReference { hash = "a1", ext = ".png" };
            // Two requests for the same reference must return the very same sprite object, so
            // loaded sprites are cached.
            Assert.Same(Await(cached.GetSprite(reference)), Await(cached.GetSprite(reference)));

            var sheet = Await(Project.Resolve<SpritesheetProvider>().GetSpritesheetData("run"));
            Assert.Equal(2, sheet.spritesheets.Count);
            Assert.Equal(12, sheet.framesPerSecond);

            var clips = new AudioCachedContentLoader();
            var clip = Await(clips.LoadContent(clipPath));
            Assert.Equal(1f, clip.length, 2);
            Assert.Same(clip, Await(clips.LoadContent(clipPath)));

            var fonts = Project.Resolve<FontProvider>();
            Await(fonts.AddFonts(new[] { new FontReference { Id = "Regular", FontAsset = "regular.ttf" } }));
            var go = new GameObject("Label");
            // The object stays inactive until fontStyles is set and injection is done, so the
            // updater wakes only with its font provider and weight in place.
            go.SetActive(false);
            var text = go.AddComponent<TextMeshProUGUI>();
            var updater = go.AddComponent<FontUpdater>();
            // fontStyles is private, so it is set by reflection. The lookup covers only fields
            // declared on FontUpdater itself.
            typeof(FontUpdater).GetField("fontStyles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(updater, FontWeight.Regular);
            Project.Inject(updater);
            go.SetActive(true);
            Assert.Equal("regular.ttf", text.font.name);
        }

        // A4
        [Fact]
        public void RewardProviderDrawsEveryFruitOnceBeforeRepeatingOne()
        {
            var json = Path.Combine(Library("content"), "imagecollection");
            Directory.CreateDirectory(json);
            // Two rewards, so each round of two draws has to use both before either can repeat.
            File.WriteAllText(Path.Combine(json, "rewardscollection.json"),
                "[{\"RewardId\":\"apple\",\"ImageReference\":{\"hash\":\"apple\",\"ext\":\".png\"}},{\"RewardId\":\"pear\",\"ImageReference\":{\"hash\":\"pear\",\"ext\":\".png\"}}]");
            foreach (var name in new[] { "apple.png", "pear.png" })
                File.WriteAllBytes(Path.Combine(Library("images"), name), new Texture2D(8, 8).EncodeToPNG());
            var rewards = Project.Resolve<RewardProvider>();

            // Three rounds check that the no-repeat rule starts over after every fruit has been
            // drawn.
            for (var round = 0; round < 3; round++)
            {
                var first = Await(rewards.GetRandomEntry());
                var second = Await(rewards.GetRandomEntry());
                Assert.NotEqual(first.rewardId, second.rewardId);
                Assert.Equal(8, first.rewardImage.texture.width);
                // Looking a reward up by its internal id must give back the same object that the
                // draw returned.
                Assert.Same(second, Await(rewards.GetRewardData(second.InternalId)));
            }
        }

        // A6
        [Fact]
        public void AudioControllerPlaysBankEffectsMusicChainsAndQueuedSpeechAndSavesMutes()
        {
            var audio = Project.Resolve<AudioController>();
            // The sample count is the rate times the duration, so 0.1 seconds gives 800 mono
            // samples at 8000 Hz.
            AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(8000 * seconds), 1, 8000, false);
            // One frame first, so the controller's sources are ready before anything is played.
            Frames(1);

            var bell = audio.PlaySfx(AudioIds.Bell);
            Assert.Equal("Bell", bell.clip.name);
            Assert.True(bell.isPlaying);

            var intro = audio.PlayBackgroundMusicChain(AudioIds.GenericAmbient, AudioIds.GenericExerciseMusic);
            Assert.Equal("GenericAmbient", intro.clip.name);
            // The looping part of the chain is found among the controller's sources by its clip
            // name. The intro must have stopped by the time the loop plays, and the loop source
            // must be set to loop.
            var loop = audio.GetComponents<AudioSource>().Single(source => source.clip?.name == "GenericExerciseMusic");
            Assert.True(RunUntil(() => loop.isPlaying, 600));
            Assert.False(intro.isPlaying);
            Assert.True(loop.loop);

            var heard = new List<string>();
            var done = false;
            audio.QueueSpeech(Clip("one", 0.1f));
            // A null clip is queued between two real ones. The heard list must still be exactly
            // one, then two, so the null entry is skipped.
            audio.QueueSpeech(null);
            audio.QueueSpeech(Clip("two", 0.1f));
            audio.PlaySpeechQueue(() => done = true).Forget();
            var voice = Field<AudioSource>(audio, "voiceAudioSource");
            // Each clip name is recorded once, when the voice source is first seen playing it,
            // until the queue's completion callback sets done.
            Assert.True(RunUntil(() => { if (voice.isPlaying && !heard.Contains(voice.clip.name)) heard.Add(voice.clip.name); return done; }, 600));
            Assert.Equal(new[] { "one", "two" }, heard);

            // Two frames let the mute reach player prefs. Only the effects flag is saved as muted,
            // while music stays unmuted and the effects volume reads zero.
            audio.SfxVolume.IsMuted.Value = true;
            Frames(2);
            Assert.True(PlayerPrefsUtils.GetBool(PlayerPrefBools.SfxMuted));
            Assert.Equal(0f, audio.SfxVolume.Volume.Value);
            Assert.False(PlayerPrefsUtils.GetBool(PlayerPrefBools.MusicMuted));
        }

        // A10
        [Fact]
        public void ErrorHandlerReportsLoggedErrorsAndUnhandledPromiseRejections()
        {
            // Resolving the service is enough to start it. The listener then counts only the log
            // lines it writes for reported exceptions.
            Project.Resolve<ErrorHandlerService>();
            var reports = new List<string>();
            Application.LogCallback listener = (message, stackTrace, type) =>
            {
                if (message.StartsWith("[ErrorHandlerService] Reported exception")) reports.Add(message);
            };
            Application.logMessageReceived += listener;
            try
            {
                Debug.LogError("boom");
                Debug.LogWarning("only a warning");
                // The rejected promise is ended with Done and no handler, so the failure counts as
                // an unhandled rejection.
                RSG.Promise.Rejected(new System.InvalidOperationException("promise failed")).Done();
            }
            finally
            {
                // Removed in finally, so the listener does not outlive the test even if logging
                // throws.
                Application.logMessageReceived -= listener;
            }

            // Two reports, in order, for the logged error and for the promise failure. The warning
            // must not produce a report.
            Assert.Equal(2, reports.Count);
            Assert.Contains("boom", reports[0]);
            Assert.Contains("promise failed", reports[1]);
        }

        // A13
        [Fact]
        public void PanelsFollowTheUIStateWithTheirAnimatorsAndTheLoaderFadesInAndOut()
        {
            var root = new GameObject("Panels");
            // The root stays inactive while the controller and panels are set up and injected, so
            // nothing wakes with empty lists or missing dependencies.
            root.SetActive(false);
            var controller = root.AddComponent<UIPanelController>();
            controller.DefaultState = "Menu";
            controller.DefaultActiveSubPanels = new List<string>();
            controller.PanelsPrefabs = new List<UIPanel>();
            controller.SubPanelsPrefabs = new List<UISubPanel>();
            // Builds a child panel that is active only in the given state, with fresh show, hide
            // and initialize events, so the test can add listeners to them.
            UIPanel Panel(string state)
            {
                var go = new GameObject(state);
                go.transform.SetParent(root.transform);
                var panel = go.AddComponent<UIPanel>();
                panel.ActiveStates = new List<string> { state };
                panel.OnShow = new UnityEvent();
                panel.OnHide = new UnityEvent();
                panel.OnInitialize = new UnityEvent();
                return panel;
            }
            var menu = Panel("Menu");
            // The animator's show and hide are wired to the panel's events, which makes the panel
            // fade instead of switching at once.
            var animator = menu.gameObject.AddComponent<BasicUIPanelAnimator>();
            menu.OnShow.AddListener(animator.ShowAnimated);
            menu.OnHide.AddListener(animator.HideAnimated);
            var settings = Panel("Settings");
            // The true argument includes the inactive panels, so every component is injected
            // before the root is turned on.
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
                Project.Inject(component);
            root.SetActive(true);
            Frames(1);

            var menuGroup = menu.GetComponent<CanvasGroup>();
            Assert.True(menu.gameObject.activeSelf);
            Assert.False(settings.gameObject.activeSelf);
            Assert.True(RunUntil(() => menuGroup.alpha == 1f, 600));

            // Right after the change, the old panel is still active but no longer interactable. It
            // turns inactive, with alpha 0, only once its fade-out has run.
            menu.ChangeState("Settings");
            Assert.Equal("Settings", controller.CurrentState);
            Assert.True(settings.gameObject.activeSelf);
            Assert.False(menuGroup.interactable);
            Assert.True(menu.gameObject.activeSelf);
            Assert.True(RunUntil(() => !menu.gameObject.activeSelf, 600));
            Assert.Equal(0f, menuGroup.alpha);

            var loader = FadeLoader(out var overlay, out var overlayGroup);
            Assert.False(overlay.activeSelf);
            Assert.False(loader.IsShown);

            // The overlay is active at full alpha after showing, and inactive at zero alpha after
            // hiding.
            Await(loader.ShowAsync());
            Assert.True(loader.IsShown);
            Assert.True(overlay.activeSelf);
            Assert.Equal(1f, overlayGroup.alpha);
            Await(loader.HideAsync());
            Assert.False(overlay.activeSelf);
            Assert.Equal(0f, overlayGroup.alpha);
        }

        // A13
        [Fact]
        public void APanelThatAStateMakesFromItsPrefabUnderTheControllerShows()
        {
            var root = new GameObject("Panels");
            root.SetActive(false);
            var controller = root.AddComponent<UIPanelController>();
            controller.DefaultActiveSubPanels = new List<string>();
            controller.SubPanelsPrefabs = new List<UISubPanel>();
            controller.PanelsParent = root.transform;
            // The prefab is inactive and not under the root, so the only UIPanel found under the
            // root afterwards is the one made for the state.
            var prefab = new GameObject("Settings");
            prefab.SetActive(false);
            var settings = prefab.AddComponent<UIPanel>();
            settings.ActiveStates = new List<string> { "Settings" };
            controller.PanelsPrefabs = new List<UIPanel> { settings };
            Project.Inject(controller);
            root.SetActive(true);
            Frames(1);

            // The state is set through a dispatched event, and one frame runs so the controller
            // can make the panel from its prefab.
            Project.Resolve<IEventDispatcher>().DispatchEvent(new UISetStateEvent("Settings"));
            Frames(1);

            var shown = root.GetComponentsInChildren<UIPanel>(true).Single();
            Assert.True(shown.gameObject.activeSelf);
        }

        /// <summary>A fade loader with its overlay, woken as a scene would hold it.</summary>
        private FadeLoaderView FadeLoader(out GameObject overlay, out CanvasGroup overlayGroup)
        {
            var loaderObject = new GameObject("Loader");
            loaderObject.SetActive(false);
            var loader = loaderObject.AddComponent<FadeLoaderView>();
            overlay = new GameObject("Overlay");
            overlayGroup = overlay.AddComponent<CanvasGroup>();
            typeof(FadeLoaderView).GetField("targetObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(loader, overlay);
            typeof(FadeLoaderView).GetField("canvasGroup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(loader, overlayGroup);
            loaderObject.SetActive(true);
            Frames(1);
            return loader;
        }

        // A13
        [Fact]
        public void ALoaderHiddenWhileItFadesInLetsEveryCallerThatShowedItGoOn()
        {
            var loader = FadeLoader(out var overlay, out _);

            // Two overlapping shows, then a hide issued two frames in, while the fade-in may still
            // be running. All three tasks must complete, and the overlay ends up inactive.
            var shown = loader.ShowAsync();
            var shownAgain = loader.ShowAsync();
            Frames(2);
            var hidden = loader.HideAsync();

            Await(shown);
            Await(shownAgain);
            Await(hidden);
            Assert.False(overlay.activeSelf);
        }

        // A13
        [Fact]
        public void PageSwiperTurnsAPageOnAFarEnoughSwipeAndMovesToAnIndex()
        {
            var go = new GameObject("Swiper");
            go.SetActive(false);
            var swiper = go.AddComponent<PageSwiper>();
            // Three pages, each one screen wide, in a content rect, plus one dot per page. The
            // page at index i is the one the content's x of minus i times the screen width brings
            // into view.
            var content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            var dots = new GameObject("Dots").transform;
            for (var i = 0; i < 3; i++)
            {
                var page = new GameObject("Page" + i, typeof(RectTransform)).GetComponent<RectTransform>();
                page.sizeDelta = new Vector2(Screen.width, 600);
                page.SetParent(content, false);
                new GameObject("Dot" + i).transform.SetParent(dots, false);
            }
            typeof(PageSwiper).GetField("content", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(swiper, content);
            typeof(PageSwiper).GetField("dotsContainer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(swiper, dots);
            Project.Inject(swiper);
            go.SetActive(true);
            swiper.Initialize();
            var pages = new List<int>();
            // Every page change the swiper reports is collected, so the final check can show which
            // swipes actually turned a page.
            swiper.OnSwipeRX.Subscribe(pages.Add);

            // A swipe is a single drag from the press point to the end point, followed by an
            // end-drag. Ninety frames let the content settle before the checks.
            void Swipe(float fromX, float toX)
            {
                var drag = new UnityEngine.EventSystems.PointerEventData(null) { pressPosition = new Vector2(fromX, 300), position = new Vector2(toX, 300) };
                swiper.OnDrag(drag);
                swiper.OnEndDrag(drag);
                Frames(90);
            }
            // A 100-pixel swipe does not turn the page, while a 1000-pixel swipe to the left goes
            // to page 1, moving the content one screen width left.
            Swipe(1500, 1400);
            Assert.Equal(0, swiper.CurrentPage);
            Swipe(1500, 500);
            Assert.Equal(1, swiper.CurrentPage);
            Assert.Equal(-Screen.width, content.localPosition.x, 1);
            Swipe(500, 1500);
            Assert.Equal(0, swiper.CurrentPage);
            // Swiping right again on the first page leaves it there and reports nothing. The
            // reported pages are therefore 1, 0 and then 2 from the move by index.
            Swipe(500, 1500);
            Assert.Equal(0, swiper.CurrentPage);

            Await(swiper.MovePanelToIndex(2, true));
            Assert.Equal(-2f * Screen.width, content.localPosition.x, 1);
            Assert.Equal(new[] { 1, 0, 2 }, pages);
        }

        // A7
        [Fact]
        public void VideoPlayerPlaysTheContentFileReportsStallsAndAsksToClose()
        {
            var flags = Project.Resolve<FeatureFlags>();
            // Stall detection is a private flag, so it is switched on by reflection. Offline mode
            // makes the provider resolve a local file, whose 16 zero bytes are enough here.
            typeof(FeatureFlags).GetField("enableVideoStallingDetection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(flags, true);
            Project.Resolve<DownloadModeModel>().DownloadMode = DownloadMode.Offline;
            var videos = Path.Combine(DataDir, "lib", "videos");
            Directory.CreateDirectory(videos);
            File.WriteAllBytes(Path.Combine(videos, "intro.mp4"), new byte[16]);
            Project.Resolve<PersistentContentService>().SetContentLibraryPath("videos", videos);
            var path = Project.Resolve<VideoProvider>().GetVideoFullPath(new VideoReference { hash = "intro", ext = ".mp4" });
            Assert.Equal(Path.Combine(videos, "intro.mp4"), path);

            var dispatcher = Project.Resolve<IEventDispatcher>();
            var events = new List<string>();
            dispatcher.AddEventListener<VideoStalledEvent>(_ => events.Add("stalled"));
            dispatcher.AddEventListener<VideoUnstalledEvent>(_ => events.Add("unstalled"));
            dispatcher.AddEventListener<VideoCloseRequestedEvent>(_ => events.Add("close"));
            // The onboarding's video screen (start-up loads the users first).
            Await(Project.Resolve<MelvoRio.CantWaitToLearn.User.Providers.IUserDataProvider>().Initialize());
            LoadScene("Onboarding");
            var view = SceneContainer("Onboarding").Resolve<VideoPlayerView>();
            Frames(1);

            var platform = Application.platform;
            // The platform is set to Android only for the play-through, and it is restored in
            // finally so later tests see the original value.
            Application.platform = RuntimePlatform.Android;
            try
            {
                var ended = false;
                view.VideoEndedObservable.Subscribe(_ => ended = true);
                view.Init();
                Await(view.Load(path));
                Await(view.Play());
                // Pausing right after play must be reported as a stall, which also shows the back
                // button. Playing again must report the end of the stall and then the end of the
                // video.
                view.Pause();
                Assert.True(RunUntil(() => events.Contains("stalled"), 600));
                Assert.True(view.backButton.gameObject.activeSelf);
                Await(view.Play());
                Assert.True(RunUntil(() => events.Contains("unstalled"), 600));
                Assert.True(RunUntil(() => ended, 600));
            }
            finally
            {
                Application.platform = platform;
            }

            // Pressing back must raise a close request, seen as the last event recorded.
            view.backButton.onClick.Invoke();
            Assert.Equal("close", events.Last());
            var player = Object.FindObjectsOfType<RenderHeads.Media.AVProVideo.MediaPlayer>().Single();
            view.Dispose();
            Frames(1);
            // After Dispose and one frame the media player is destroyed. The comparison relies on
            // the engine's object equality, under which a destroyed object equals null.
            Assert.True(player == null);
        }

        // A7
        [Fact]
        public void VideoProviderStreamsFromTheProgrammeHostOnlyOnTheNetworkTheModeAllows()
        {
            Await(Project.Resolve<IRemoteConfigurationController>().FetchConfig());
            var math = ProgrammeMapper.ProgrammeFromConfig(Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes.First(p => p.Id == "ua-uk-math"));
            var library = Project.Resolve<ProgrammeLibrary>();
            library.AddProgrammes(math);
            library.SetCurrentProgramme(math);
            Project.Resolve<PersistentContentService>().SetContentLibraryPath("videos", Path.Combine(DataDir, "videos"));
            var mode = Project.Resolve<DownloadModeModel>();
            var videos = Project.Resolve<VideoProvider>();
            var intro = new VideoReference { hash = "intro", ext = ".mp4" };
            var reachability = Application.internetReachability;
            try
            {
                // Streaming limited to Wi-Fi, on a local-area network, gives an HLS playlist URL
                // on the programme's streaming host.
                mode.DownloadMode = DownloadMode.StreamingWifiOnly;
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                var stream = videos.GetVideoFullPath(intro);
                Assert.StartsWith(math.RemoteContentStreamingHostAddress, stream);
                Assert.EndsWith("videos/hls/intro/intro.m3u8", stream);

                // On a carrier network Wi-Fi-only mode falls back to the local file. Allowing
                // cellular brings back the same stream URL, and with no network the local file is
                // used again.
                Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
                Assert.Equal(Path.Combine(DataDir, "videos", "intro.mp4"), videos.GetVideoFullPath(intro));
                mode.DownloadMode = DownloadMode.StreamingWifiAndCellular;
                Assert.Equal(stream, videos.GetVideoFullPath(intro));
                Application.internetReachability = NetworkReachability.NotReachable;
                Assert.Equal(Path.Combine(DataDir, "videos", "intro.mp4"), videos.GetVideoFullPath(intro));
            }
            finally
            {
                // Reachability is a shared engine value, so the saved value is put back whatever
                // the outcome.
                Application.internetReachability = reachability;
            }
        }

        // A19
        [Fact]
        public void LocalDebugContentReadsConfigLocalizationAndProgrammeLibrariesFromTheEditorFolder()
        {
            // The debug folder sits beside the test's Assets folder, which dataPath is pointed at
            // below. The config and localization files are copied from the test server into it.
            var root = Path.Combine(DataDir, "CwtlData", "LocalDebugContent");
            Directory.CreateDirectory(Path.Combine(root, "localization"));
            Directory.CreateDirectory(Path.Combine(root, "ua-uk-math", "content"));
            using (var http = new System.Net.Http.HttpClient())
            {
                File.WriteAllText(Path.Combine(root, "app-config.json"), http.GetStringAsync(Server.BaseUrl + "/content/app-config.json").Result);
                File.WriteAllText(Path.Combine(root, "localization", "app-localization.csv"), http.GetStringAsync(Server.BaseUrl + "/content/localization/app-localization.csv").Result);
            }
            var dataPath = Application.dataPath;
            Application.dataPath = Path.Combine(DataDir, "Assets");
            try
            {
                var configuration = Project.Instantiate<LocalDebugConfigurationController>();
                Await(configuration.FetchConfig());
                Assert.False(configuration.IsCriticalUpdateNeeded());
                // The debug controller's fetch fills the same config provider that the remote path
                // uses, so the programme is mapped from there.
                var math = ProgrammeMapper.ProgrammeFromConfig(Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes.First(p => p.Id == "ua-uk-math"));

                var fetch = Project.Instantiate<FetchLocalDebugContentComand>();
                Await(fetch.ExecuteAppLocalization());
                Assert.Equal("Something went wrong", Project.Resolve<LocalizationProvider>().GetText("generic-error-title"));
                var progress = 0f;
                // Progress must reach 1. The debug content is then served straight from the editor
                // folder, so a content path resolves into the programme's folder there.
                Await(fetch.ExecuteRemoteContent(p => progress = p, "ua-uk-math"));
                Assert.Equal(1f, progress);
                var content = Project.Resolve<PersistentContentService>();
                Assert.Equal(Path.GetFullPath(Path.Combine(root, "ua-uk-math", "content", "a.json")), Path.GetFullPath(content.GetFullPath("content", "a.json")));

                var service = Project.Instantiate<LocalDebugContentService>();
                var status = service.GetProgrammeContentStatus(math);
                // The debug service reports four chunks, all treated as local. Applying the status
                // goes straight to a single Finish step.
                Assert.Equal(4, status.ChunkStatuses.Count);
                Assert.True(service.IsGradeLocallyAvailable(math, status.ChunkStatuses[0].Chunk.GradeId));
                Assert.False(service.GradeNeedsDownload(math, status.ChunkStatuses[0].Chunk.GradeId));
                var steps = new List<IRemoteContentService.IContentProgress.ProgressStep>();
                Await(service.ApplyContentStatus(status, p => steps.Add(p.Step)).AsUniTask());
                Assert.Equal(new[] { IRemoteContentService.IContentProgress.ProgressStep.Finish }, steps);
            }
            finally
            {
                Application.dataPath = dataPath;
            }
        }

        // A18
        [Fact]
        public void ContentChunkSampleDownloadsTheChunkPickedWithItsKey()
        {
            // The sample runs on a cache left by an earlier start of the game.
            Directory.CreateDirectory(Path.Combine(PersistentContentService.CachePath, "ua-uk-math", "content"));
            // The sample reads the programme from the cache folder made above. The status label
            // must list the chunk as not local, with no action set.
            LoadScene("ContentChunkSample");
            var sample = Object.FindObjectsOfType<ContentChunkSampleController>().Single();
            var status = Field<TextMeshProUGUI>(sample, "contentStatusLabel");
            Assert.True(RunUntil(() => (status.text ?? "").Contains("Content status for programme: ua-uk-math"), 3000));
            Assert.Contains("isLocallyAvailable = False, action = None", status.text);

            // Pressing 1 for one frame marks the first chunk for download. The labels must then
            // show the Download action and the grade package.
            Input.Press(KeyCode.Alpha1);
            Frames(1);
            Input.Release(KeyCode.Alpha1);
            Assert.Contains("action = Download", status.text);
            Assert.Contains("math-grade-g1", Field<TextMeshProUGUI>(sample, "toDownloadLabel").text);

            // Return applies the chosen actions. The test waits for the grade to become local, for
            // the label to show it with no action, and for the Finish step and the grade file on
            // disk.
            Input.Press(KeyCode.Return);
            Frames(1);
            Input.Release(KeyCode.Return);
            var content = Project.Resolve<IRemoteContentService>();
            var math = Project.Resolve<ProgrammeLibrary>().CurrentProgramme;
            Assert.True(RunUntil(() => content.IsGradeLocallyAvailable(math, "grade-g1"), 3000));
            Assert.True(RunUntil(() => status.text.Contains("isLocallyAvailable = True, action = None"), 600));
            Assert.Contains("Step: Finish", Field<TextMeshProUGUI>(sample, "progressLabel").text);
            Assert.True(File.Exists(Project.Resolve<PersistentContentService>().GetFullPath("content", Path.Combine("grades", "grade-g1.json"))));
        }

        // A15
        [Fact]
        public void ScreenTapPatternActivatesOnTheCornerSequenceWithinTheTimeout()
        {
            var go = new GameObject("Activator");
            go.SetActive(false);
            var activator = go.AddComponent<ScreenTapPatternActivator>();
            // The pattern is a top-left tap followed by a bottom-right tap, and a correct sequence
            // must raise OnActivation once.
            activator.ActivationSequence = new List<ScreenTapPatternActivator.ScreenQuadrant>
            {
                ScreenTapPatternActivator.ScreenQuadrant.TopLeft, ScreenTapPatternActivator.ScreenQuadrant.BottomRight,
            };
            activator.OnActivation = new UnityEvent();
            var activations = 0;
            activator.OnActivation.AddListener(() => activations++);
            go.SetActive(true);
            Frames(1);
            // A tap holds the mouse button for one frame at the given screen position, then
            // releases it for one frame.
            void Tap(float x, float y)
            {
                Input.mousePosition = new Vector3(x, y, 0);
                Input.Press(KeyCode.Mouse0);
                Frames(1);
                Input.Release(KeyCode.Mouse0);
                Frames(1);
            }
            // Positions are 10 pixels in from the corners, with y counted up from the bottom of
            // the screen.
            var topLeft = new Vector2(10, Screen.height - 10);
            var bottomRight = new Vector2(Screen.width - 10, 10);

            Tap(topLeft.x, topLeft.y);
            Tap(bottomRight.x, bottomRight.y);
            Assert.Equal(1, activations);

            Tap(topLeft.x, topLeft.y);
            // A centre tap between the two corners breaks the sequence. Then a wait longer than
            // the step timeout, counted as 60 frames per second plus five, breaks it again. For a
            // 2-second timeout that is 125 frames. Neither attempt may add an activation.
            Tap(Screen.width / 2f, Screen.height / 2f);
            Tap(bottomRight.x, bottomRight.y);
            Tap(topLeft.x, topLeft.y);
            Frames((int)(activator.PatternStepTimeout * 60) + 5);
            Tap(bottomRight.x, bottomRight.y);
            Assert.Equal(1, activations);
        }

        /// <summary>
        /// Makes the library folder under the test data directory, registers it with the content
        /// service under the given id and returns its path, so files written there are found by id.
        /// </summary>
        private string Library(string id)
        {
            var path = Path.Combine(DataDir, "lib", id);
            Directory.CreateDirectory(path);
            Project.Resolve<PersistentContentService>().SetContentLibraryPath(id, path);
            return path;
        }

        /// <summary>A mono 16-bit WAV file of one second of silence.</summary>
        private static byte[] Wav(int rate)
        {
            // Mono 16-bit audio takes 2 bytes per sample. At 8000 Hz that is 16000 data bytes, a
            // RIFF size of 36 plus 16000, a byte rate of 16000 and a block size of 2.
            var data = rate * 2;
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + data); w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write(System.Text.Encoding.ASCII.GetBytes("data")); w.Write(data); w.Write(new byte[data]);
            return stream.ToArray();
        }

        /// <summary>
        /// Reads a non-public instance field of the object's runtime type by reflection. A field
        /// that is missing, or declared only on a base class, gives a null FieldInfo, and GetValue
        /// then throws a NullReferenceException.
        /// </summary>
        private static T Field<T>(object target, string name) => (T)target.GetType()
            .GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);
    }
}
