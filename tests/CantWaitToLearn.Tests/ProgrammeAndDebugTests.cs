using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.RemoveContent;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Util;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.Generic;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.PlaySession.Events;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.DebugTools;
using MelvoRio.CantWaitToLearn.DebugTools.Network;
using MelvoRio.CantWaitToLearn.DebugTools.PlayerData;
using MelvoRio.CantWaitToLearn.DebugTools.SetPlayerGroup;
using MelvoRio.CantWaitToLearn.Network.Events;
using Syvovo.DebugMenu;
using Syvovo.DebugMenu.Events;
using Syvovo.DebugMenu.DisplaySettings;
using Syvovo.DebugMenu.PlayerData;
using Syvovo.DebugMenu.Scenes;
using Syvovo.DebugMenu.TimeScale;
using Syvovo.Events;
using UnityEngine.UI;
using UnityEngine;
using Xunit;

namespace CantWaitToLearn.Tests
{
    /// <summary>Programme screen and commands, download mode, downloads, content removal (B12-B16); debug menu and tools, asset demo scripts (H3, H4, H6).</summary>
    public class ProgrammeAndDebugTests : GameTest
    {
        private static void RunSeconds(float seconds) => Frames((int)Math.Ceiling(seconds * 60));

        private string demoModeAsset;

        /// <summary>Turns on demo mode where the game reads it (the DemoMode asset in Resources), before the project starts.</summary>
        private void UseDemoMode()
        {
            var path = Path.Combine(Resources.Root, "DemoMode.json");
            demoModeAsset = File.ReadAllText(path);
            File.WriteAllText(path, "{ \"IsDemo\": true }");
        }

        public override void Dispose()
        {
            if (demoModeAsset != null)
                File.WriteAllText(Path.Combine(Resources.Root, "DemoMode.json"), demoModeAsset);
            Time.timeScale = 1;
            base.Dispose();
        }

        /// <summary>A panel prefab as the debug menu's prefabs hold it; setUp fills in what the prefab would hold.</summary>
        private static T PanelPrefab<T>(Action<T> setUp = null) where T : AbstractDebugMenuPanel
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.SetActive(false);
            var panel = go.AddComponent<T>();
            panel.MenuName = typeof(T).Name;
            Placeholders.Fill(panel);
            setUp?.Invoke(panel);
            return panel;
        }

        private static void LabelChild(Component button) =>
            new GameObject("label", typeof(RectTransform)).AddComponent<Text>().transform.SetParent(button.transform, false);

        private static T Serialized<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        /// <summary>A debug tool as the debug tools installer makes it from its prefab: its tab comes up in the debug menu.</summary>
        private static T Tool<T>(Action<T> setUp = null) where T : AbstractDebugMenuPanel
        {
            var tool = (T)Project.Resolve<AbstractDebugMenuPanel.Factory>().Create(PanelPrefab(setUp).gameObject);
            tool.gameObject.SetActive(true);
            return tool;
        }

        // H4
        [Fact]
        public void DebugToolsAreLeftOutOfNonDemoBuilds()
        {
            Assert.False(Project.HasBinding<DebugMenuManager>());
            Assert.False(Project.HasBinding<AbstractDebugMenuPanel.Factory>());
        }

        // H4
        [Fact]
        public void InDemoModeDebugToolsJoinTheMenuAndActOnTheGame()
        {
            UseDemoMode();
            var manager = Project.Resolve<DebugMenuManager>();
            FetchProgrammes();
            var learner = SignInNewLearner();
            var events = new List<AbstractEvent>();
            var dispatcher = Project.Resolve<IEventDispatcher>();
            dispatcher.AddEventListener<ConnectionLostEvent>(events.Add);
            dispatcher.AddEventListener<MaintenanceModeActivatedEvent>(events.Add);
            dispatcher.AddEventListener<CompleteInteractionEvent>(events.Add);
            dispatcher.AddEventListener<CompleteExerciseEvent>(events.Add);

            var network = Tool<NetworkConnectionDebugMenu>();
            var cheats = Tool<CheatingMenu>();
            var playerData = Tool<PlayerDataDebugTool>();
            var group = Tool<SetPlayerGroupDebugMenu>();
            Frames(1);
            Assert.Equal(new[] { "CheatingMenu", "NetworkConnectionDebugMenu", "PlayerDataDebugTool", "SetPlayerGroupDebugMenu" },
                manager.GetComponentsInChildren<DebugMenuSelectionButton>().Select(t => t.ButtonNameText.text).OrderBy(n => n));

            Serialized<Button>(network, "connectionLostButton").onClick.Invoke();
            Serialized<Button>(network, "maintenanceModeOnButton").onClick.Invoke();
            Serialized<Button>(cheats, "completeInteractionButton").onClick.Invoke();
            Serialized<Button>(cheats, "completeExerciseButton2").onClick.Invoke();
            Assert.Equal(new[] { typeof(ConnectionLostEvent), typeof(MaintenanceModeActivatedEvent), typeof(CompleteInteractionEvent), typeof(CompleteExerciseEvent) },
                events.Select(e => e.GetType()));
            Assert.Equal(2, ((CompleteExerciseEvent)events[3]).amountMistakes);

            Serialized<Button>(playerData, "refreshDataButton").onClick.Invoke();
            Assert.Contains(learner.ToString(), Serialized<TMPro.TextMeshProUGUI>(playerData, "playerDataText").text);
            Serialized<Button>(playerData, "writeCurrentUserDataToFileButton").onClick.Invoke();
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, $"*_UserProfileExport_{learner}_Ada.json"));

            // The prefab's dropdown lists the groups; its first change is skipped as the one made on enable.
            var groups = Serialized<TMPro.TMP_Dropdown>(group, "dropdown");
            groups.options = Enumerable.Range(1, 3).Select(n => new TMPro.TMP_Dropdown.OptionData("Group " + n)).ToList();
            groups.value = 1;
            groups.value = 2;
            Assert.Equal(3, Project.Resolve<IUserService>().Profile.PlayerGroup.Value);
        }

        // H3
        [Fact]
        public void DebugMenuOpensItsPanelsAndEachPanelDoesItsJob()
        {
            UseDemoMode();
            var manager = Project.Resolve<DebugMenuManager>();
            var scenes = PanelPrefab<ScenesDebugMenu>(p =>
            {
                Serialized<ScenesDebugConfig>(p, "scenesConfig").ScenesDebugConfiguration.Add(
                    new ScenesDebugConfig.SceneConfig { SceneID = "ChooseContext", SceneTitle = "Home" });
                LabelChild(Serialized<Button>(p, "sceneButtonSource"));
            });
            var playerData = PanelPrefab<PlayerDataDebugMenu>(p =>
                p.DataEntries.Add(new PlayerDataDebugMenu.DataEntry { Key = "DownloadMode", Type = PlayerDataDebugMenu.DataTypes.Int }));
            var display = PanelPrefab<DisplaySettingsMenu>();
            Serialized<List<AbstractDebugMenuPanel>>(manager, "availableDebugPanels").AddRange(new AbstractDebugMenuPanel[] { scenes, playerData, display });
            var timeScalePrefab = PanelPrefab<TimeScaleDebugMenu>(p => LabelChild(Serialized<Button>(p, "animationButtonSource")));
            Frames(1);
            // The time scale panel adds itself to the manager.
            Project.Resolve<AbstractDebugMenuPanel.Factory>().Create(timeScalePrefab.gameObject).gameObject.SetActive(true);
            Frames(1);
            Assert.False(manager.IsActive);

            Project.Resolve<IEventDispatcher>().DispatchEvent(new SetDebugMenuActiveEvent(true));
            Assert.True(manager.IsActive);
            Assert.True(Serialized<GameObject>(manager, "overlayCanvas").activeSelf);
            Serialized<Button>(manager, "debugMenuCollapseButton").onClick.Invoke();
            Assert.True(manager.IsExpand);

            var tabs = manager.GetComponentsInChildren<DebugMenuSelectionButton>().ToDictionary(t => t.ButtonNameText.text);
            Assert.Equal(new[] { "DisplaySettingsMenu", "PlayerDataDebugMenu", "ScenesDebugMenu", "TimeScaleDebugMenu" }, tabs.Keys.OrderBy(k => k));
            var panels = manager.GetComponentsInChildren<AbstractDebugMenuPanel>(true).ToDictionary(p => p.MenuName);

            tabs["TimeScaleDebugMenu"].Button.onClick.Invoke();
            Assert.True(panels["TimeScaleDebugMenu"].gameObject.activeSelf);
            panels["TimeScaleDebugMenu"].GetComponentsInChildren<Button>().Single(b => b.name == "SetTimeScale - 2").onClick.Invoke();
            Assert.Equal(2f, Time.timeScale);

            tabs["PlayerDataDebugMenu"].Button.onClick.Invoke();
            Assert.False(panels["TimeScaleDebugMenu"].gameObject.activeSelf);
            PlayerPrefs.SetInt("DownloadMode", 1);
            var data = (PlayerDataDebugMenu)panels["PlayerDataDebugMenu"];
            data.ReadGameData();
            Assert.Contains("DownloadMode:\n1", data.DataText.text);
            data.ClearGameData();
            Assert.False(PlayerPrefs.HasKey("DownloadMode"));

            tabs["DisplaySettingsMenu"].Button.onClick.Invoke();
            var displayPanel = (DisplaySettingsMenu)panels["DisplaySettingsMenu"];
            var slider = Serialized<Slider>(displayPanel, "resolutionFactorSlider");
            slider.maxValue = 100;
            displayPanel.SetFactor(50);
            Assert.Equal($"Current Resolution: {Screen.width}x{Screen.height}", Serialized<TMPro.TextMeshProUGUI>(displayPanel, "currentResolutionText").text);
            Assert.Equal("Resolution Factor: 50%", Serialized<TMPro.TextMeshProUGUI>(displayPanel, "currentFactorText").text);

            tabs["ScenesDebugMenu"].Button.onClick.Invoke();
            panels["ScenesDebugMenu"].GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>().text.StartsWith("Home")).onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("ChooseContext"), 600));

            Serialized<Button>(manager, "closeDebugMenuButton").onClick.Invoke();
            Assert.False(manager.IsActive);
            Assert.False(manager.IsExpand);
        }

        /// <summary>What startup does first: fetch the remote config, the programmes' content status, and fill the programme library.</summary>
        private static ProgrammeLibrary FetchProgrammes()
        {
            Assert.NotNull(Server);
            Await(Project.Resolve<IRemoteConfigurationController>().FetchConfig());
            var library = Project.Resolve<ProgrammeLibrary>();
            var programmes = Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes
                .Select(ProgrammeMapper.ProgrammeFromConfig).ToArray();
            var refresh = Project.Resolve<IRemoteContentService>().RefreshRemoteContentStatus(programmes);
            Assert.True(RunUntil(() => refresh.IsCompleted, 600));
            library.AddProgrammes(programmes);
            return library;
        }

        /// <summary>Creates a learner's account and signs them in, as the accounts screen does.</summary>
        private static Guid SignInNewLearner()
        {
            var users = Project.Resolve<IUserDataProvider>();
            Await(users.Initialize());
            var builder = Project.Resolve<AccountBuilder>();
            builder.StartNewAccount();
            builder.SetUsername("Ada");
            var guid = Await(builder.CreateAccount());
            Assert.True(RunUntil(() => users.GetUserProfileByPlayerGuid(guid) != null, 600));
            Await(Project.Resolve<IUserService>().LogInAs(guid));
            return guid;
        }

        /// <summary>Downloads a grade through the download screen's confirmation panel.</summary>
        private static DownloadContentResult DownloadGrade(Programme programme, string gradeId)
        {
            var view = Project.Resolve<DownloadableContentView>();
            var download = Project.Resolve<LaunchDownloadableContentCommand.Factory>().Create()
                .ExecuteDownloadConfirmationForGrades(true, new Dictionary<Programme, List<string>> { [programme] = new List<string> { gradeId } })
                .AsTask();
            Assert.True(RunUntil(() => view.DownloadConfirmationPanel.activeInHierarchy, 600));
            Frames(1);
            view.StartDownloadButton.onClick.Invoke();
            Assert.True(RunUntil(() => download.IsCompleted, 30000));
            return download.Result;
        }

        // B13, B15
        [Fact]
        public void CancellingTheGradeDownloadCancelsTheProgrammeChange()
        {
            var library = FetchProgrammes();
            var math = library.GetProgrammeById("ua-uk-math");
            PlaceInGrade(SignInNewLearner(), math, 1);
            var view = Project.Resolve<DownloadableContentView>();

            var request = Project.Resolve<RequestProgrammeChangeCommand.Factory>().Create(math).Execute(false).AsTask();
            Assert.True(RunUntil(() => view.DownloadConfirmationPanel.activeInHierarchy, 600));
            Frames(1);
            view.CancelConfirmButton.onClick.Invoke();
            Assert.True(RunUntil(() => request.IsCompleted, 600));

            Assert.Equal(RequestProgrammeChangeCommand.ProgrammeChangeResult.Cancelled, request.Result);
            Assert.False(library.HasCurrentProgramme);
            Assert.True(Project.Resolve<IRemoteContentService>().GradeNeedsDownload(math, "grade-g1"));
            Assert.Equal(0, Project.Resolve<IRemoteContentService>().GetProgrammeContentStatus(math).GetTotalDownloadSizeBytes());
            Assert.False(view.gameObject.activeSelf);
        }

        // B12
        [Fact]
        public void TappingAProgrammeOnTheProgrammeScreenChangesToItAndLeadsANewLearnerToOnboarding()
        {
            var library = FetchProgrammes();
            var math = library.GetProgrammeById("ua-uk-math");
            var learner = SignInNewLearner();
            PlaceInGrade(learner, math, 1);
            DownloadGrade(math, "grade-g1");
            // Startup fetches each programme's demo grade.
            var demo = Project.Resolve<IRemoteContentService>().DownloadDemoPackagesForProgramme(math);
            Assert.True(RunUntil(() => demo.IsCompleted, 600));

            LoadScene("Programme");
            var view = SceneContainer("Programme").Resolve<ProgrammeView>();
            Assert.True(RunUntil(() => view.ProgrammeButtons.Count == 2, 600));
            Frames(1);
            Assert.Equal(new[] { "ua-uk-math", "ua-uk-reading" }, view.ProgrammeButtons.Select(b => b.Programme.Id));
            view.ProgrammeButtons.Single(b => b.Programme == math).programmeButton.onClick.Invoke();

            Assert.True(RunUntil(() => IsLoaded("Onboarding")));
            Assert.Same(math, library.CurrentProgramme);
            Assert.Equal("GameworldMath", Project.Resolve<IUserService>().GameworldScene);
        }

        // B12
        [Fact]
        public void BackFromTheProgrammeScreenToAccountsLogsTheLearnerOut()
        {
            FetchProgrammes();
            SignInNewLearner();
            var users = Project.Resolve<IUserService>();
            Await(((UserService)users).Initialize());
            LoadScene("Accounts");
            LoadScene("Programme");
            var view = SceneContainer("Programme").Resolve<ProgrammeView>();
            Assert.True(RunUntil(() => view.ProgrammeButtons.Count == 2, 600));
            Frames(1);
            Assert.True(view.BackButton.gameObject.activeSelf);

            view.BackButton.onClick.Invoke();

            Assert.True(RunUntil(() => IsLoaded("Accounts") && !IsLoaded("Programme"), 600));
            Assert.False(users.Authenticated);
        }

        // B13
        [Fact]
        public void ChangingProgrammeLoadsItsContentAndStartsAPlaySessionWithTheLearnersProgress()
        {
            var library = FetchProgrammes();
            var math = library.GetProgrammeById("ua-uk-math");
            var guid = SignInNewLearner();
            DownloadGrade(math, "grade-g1");
            var sessions = new List<StartPlaySessionEvent>();
            Project.Resolve<IEventDispatcher>().AddEventListener<StartPlaySessionEvent>(e => sessions.Add(e));

            Await(Project.Resolve<ChangeProgrammeCommand.Factory>().Create("ua-uk-math").Execute());

            Assert.Same(math, library.CurrentProgramme);
            Assert.Equal("First building", Project.Resolve<LocalizationProvider>().GetText("math-g1-building-1-description"));
            var session = Assert.Single(sessions);
            Assert.Equal("ua-uk-math", session.ProgrammeId);
            Assert.Equal(guid, session.UserProfileData.PlayerGuid.Value);
            Assert.NotNull(session.UserProgressData);
            Assert.Same(Project.Resolve<IUserService>().Progress, session.UserProgressData);
            var stored = Await(Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(math)).HasProgressForUser(guid));
            Assert.True(stored);
        }

        /// <summary>Places a learner of a programme in a grade, as the grade selection does.</summary>
        private static void PlaceInGrade(Guid learner, Programme programme, int grade)
        {
            var progress = Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(programme));
            Await(progress.EnsureProgressForUser(learner));
            Await(progress.SetUserGrade(learner, grade));
            Await(progress.Save());
        }

        /// <summary>The download mode view's radio buttons, one per mode.</summary>
        private static Dictionary<DownloadMode, DownloadModeRadioButton> DownloadModeButtons() =>
            Project.Resolve<DownloadModeView>().RadioButtons.ToDictionary(button => button.DownloadMode);

        // B14
        [Fact]
        public void ChoosingOfflineDownloadsTheActiveGradesBeforeKeepingTheMode()
        {
            var library = FetchProgrammes();
            var math = library.GetProgrammeById("ua-uk-math");
            var buttons = DownloadModeButtons();
            PlaceInGrade(SignInNewLearner(), math, 1);
            var model = Project.Resolve<DownloadModeModel>();
            Assert.Equal(DownloadMode.StreamingWifiOnly, model.DownloadMode);
            var modeView = Project.Resolve<DownloadModeView>();
            var downloadView = Project.Resolve<DownloadableContentView>();

            var prompt = Project.Resolve<LaunchDownloadModeCommand.Factory>().Create().PromptDownloadModeSelection(true).AsTask();
            RunUntil(() => modeView.gameObject.activeSelf || prompt.IsCompleted, 600);
            Assert.Null(prompt.Exception);
            Assert.True(modeView.gameObject.activeSelf);
            Frames(1);
            Assert.True(buttons[DownloadMode.StreamingWifiOnly].Selected);
            buttons[DownloadMode.Offline].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            modeView.ConfirmButton.onClick.Invoke();

            // The learner's grade is preselected on the download screen; confirming asks to start.
            Assert.True(RunUntil(() => downloadView.ChooseContentPanel.activeInHierarchy, 600));
            Frames(1);
            Assert.Equal(DownloadMode.Offline, model.DownloadMode);
            Assert.NotEqual((int)DownloadMode.Offline, PlayerPrefs.GetInt("DownloadMode", 0));
            downloadView.ConfirmButton.onClick.Invoke();
            Assert.True(downloadView.DownloadConfirmationPanel.activeInHierarchy);
            downloadView.StartDownloadButton.onClick.Invoke();
            Assert.True(RunUntil(() => prompt.IsCompleted, 30000));

            Assert.Equal(DownloadModeResult.ResultState.Confirmed, prompt.Result.State);
            Assert.Equal((int)DownloadMode.Offline, PlayerPrefs.GetInt("DownloadMode", 0));
            Assert.True(Project.Resolve<IRemoteContentService>().IsGradeLocallyAvailable(math, "grade-g1"));
            Assert.False(modeView.gameObject.activeSelf);
        }

        // B14, B16
        [Fact]
        public void LeavingOfflineForStreamingKeepsOfflineUntilTheContentRemovalIsConfirmed()
        {
            FetchProgrammes();
            var buttons = DownloadModeButtons();
            var model = Project.Resolve<DownloadModeModel>();
            model.DownloadMode = DownloadMode.Offline;
            var modeView = Project.Resolve<DownloadModeView>();
            var removal = Project.Resolve<ContentRemovalConfirmationPanelView>();

            System.Threading.Tasks.Task<DownloadModeResult> ChooseWifiStreaming()
            {
                var prompt = Project.Resolve<LaunchDownloadModeCommand.Factory>().Create().PromptDownloadModeSelection(true).AsTask();
                Assert.True(RunUntil(() => modeView.gameObject.activeSelf, 600));
                Frames(1);
                if (buttons[DownloadMode.Offline].Selected)
                    buttons[DownloadMode.Offline].GetComponent<Button>().onClick.Invoke();
                if (!buttons[DownloadMode.StreamingWifiOnly].Selected)
                    buttons[DownloadMode.StreamingWifiOnly].GetComponent<Button>().onClick.Invoke();
                modeView.ConfirmButton.onClick.Invoke();
                Assert.True(RunUntil(() => removal.gameObject.activeSelf, 600));
                Frames(1);
                return prompt;
            }

            var declined = ChooseWifiStreaming();
            removal.CancelButton.onClick.Invoke();
            Assert.True(RunUntil(() => declined.IsCompleted, 600));
            Assert.Equal(DownloadMode.Offline, model.DownloadMode);

            var confirmed = ChooseWifiStreaming();
            removal.ConfirmButton.onClick.Invoke();
            Assert.True(RunUntil(() => confirmed.IsCompleted, 600));
            Assert.Equal(DownloadModeResult.ResultState.Confirmed, confirmed.Result.State);
            Assert.Equal(DownloadMode.StreamingWifiOnly, model.DownloadMode);
            Assert.Equal((int)DownloadMode.StreamingWifiOnly, PlayerPrefs.GetInt("DownloadMode", 0));
            Assert.False(removal.gameObject.activeSelf);
        }

        // B16
        [Fact]
        public void RemovingUnusedContentDeletesOnlyFilesNoInstalledPackageHolds()
        {
            var math = FetchProgrammes().GetProgrammeById("ua-uk-math");
            DownloadGrade(math, "grade-g1");
            var content = Path.Combine(PersistentContentService.CachePath, "ua-uk-math", "content");
            var grade = Directory.GetFiles(content, "grade-g1.json", SearchOption.AllDirectories).Single();
            var stray = Path.Combine(content, "content", "lessons", "left-over.json");
            File.WriteAllText(stray, "{}");

            Await(Project.Resolve<LaunchRemoveContentFlowCommand.Factory>().Create().RemoveUnusedContent());

            Assert.False(File.Exists(stray));
            Assert.True(File.Exists(grade));
            Assert.True(Project.Resolve<IRemoteContentService>().IsGradeLocallyAvailable(math, "grade-g1"));
        }

        // B13
        [Fact]
        public void RequestedProgrammeWithoutAGradeEnrolsTheLearnerDownloadsTheGradeAndChanges()
        {
            var library = FetchProgrammes();
            var math = library.GetProgrammeById("ua-uk-math");
            var learner = SignInNewLearner();
            var gradeView = Project.Resolve<GradeSelectionView>();
            var downloadView = Project.Resolve<DownloadableContentView>();

            var request = Project.Resolve<RequestProgrammeChangeCommand.Factory>().Create(math).Execute(false).AsTask();
            RunUntil(() => gradeView.gameObject.activeSelf || request.IsCompleted, 600);
            Assert.Null(request.Exception);
            Assert.True(gradeView.gameObject.activeSelf);
            Frames(1);
            var picker = gradeView.GetComponentsInChildren<ProgrammeGradeSelectionView>().Single();
            picker.GradeToggles.Single(t => t.ChunkStatus.Chunk.GradeId == "grade-g1").ToggleOn(true);
            Serialized<ButtonView>(gradeView, "confirmButton").Button.onClick.Invoke();
            Assert.True(RunUntil(() => downloadView.DownloadConfirmationPanel.activeInHierarchy, 600));
            Frames(1);
            downloadView.StartDownloadButton.onClick.Invoke();
            Assert.True(RunUntil(() => request.IsCompleted, 30000));

            Assert.Equal(RequestProgrammeChangeCommand.ProgrammeChangeResult.Success, request.Result);
            Assert.Same(math, library.CurrentProgramme);
            Assert.Equal("GameworldMath", Project.Resolve<IUserService>().GameworldScene);
            var progress = Await(Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(math)).GetProgressForUser(learner));
            Assert.Equal(1, progress.PlayerGrade.Value);
            Assert.True(Project.Resolve<IRemoteContentService>().IsGradeLocallyAvailable(math, "grade-g1"));
        }

        // B15
        [Fact]
        public void ConfirmedGradeDownloadInstallsTheGradeAndReportsItsProgramme()
        {
            var math = FetchProgrammes().GetProgrammeById("ua-uk-math");
            var content = Project.Resolve<IRemoteContentService>();
            Assert.True(content.GradeNeedsDownload(math, "grade-g1"));

            var result = DownloadGrade(math, "grade-g1");

            Assert.Equal(DownloadContentResult.ResultState.DownloadFinished, result.State);
            Assert.Contains(result.DownloadedProgrammes, p => p.Id == "ua-uk-math");
            Assert.False(content.GradeNeedsDownload(math, "grade-g1"));
            Assert.True(content.IsGradeLocallyAvailable(math, "grade-g1"));
        }

        // H6
        [Fact]
        public void AssetDemoScriptsDoTheirEffectsOverFrames()
        {
            var center = new GameObject("center");
            center.transform.position = new Vector3(0, 0, 0);
            var orbiting = new GameObject("camera");
            orbiting.transform.position = new Vector3(10, 0, 0);
            var rotate = orbiting.AddComponent<CFX_Demo_RotateCamera>();
            rotate.rotationCenter = center.transform;
            rotate.speed = 90;

            var mover = new GameObject("mover");
            var translate = mover.AddComponent<CFX_Demo_Translate>();
            translate.rotation = Vector3.zero;
            translate.axis = Vector3.forward;
            translate.speed = 6;

            var item = new GameObject("item");
            item.transform.rotation = Quaternion.Euler(0, 90, 0);
            item.AddComponent<AllIn1SpriteShader.DemoItem>();
            new GameObject("time").AddComponent<AllIn1SpriteShader.SetGlobalTime>();

            var effect = new GameObject("effect");
            effect.SetActive(false);
            var particles = effect.AddComponent<ParticleSystem>();
            var main = particles.main;
            main.loop = false;
            main.duration = 0.2f;
            main.startLifetime = 0.2f;
            effect.AddComponent<CFX_AutoDestructShuriken>();
            effect.SetActive(true);
            particles.Play();

            var fix = new GameObject("fix");
            var child = new GameObject("child");
            child.transform.SetParent(fix.transform);
            var childParticles = child.AddComponent<ParticleSystem>();
            childParticles.Play();
            fix.SetActive(false);
            fix.AddComponent<CFX_ShurikenThreadFix>();
            fix.SetActive(true);
            Assert.False(childParticles.isPlaying);

            RunSeconds(1);

            Assert.True(childParticles.isPlaying);
            // A quarter turn around the centre: from +x to -z (or +z), still 10 away.
            Assert.Equal(10f, Vector3.Distance(orbiting.transform.position, center.transform.position), 1);
            Assert.Equal(0f, orbiting.transform.position.x, 0);
            Assert.Equal(6f, mover.transform.position.z, 0);
            Assert.Equal(Vector3.forward.z, item.transform.forward.z, 3);
            Assert.Equal(Time.time / 20, Shader.GetGlobalFloat("globalUnscaledTime"), 2);

            RunSeconds(2);
            Assert.True(effect == null);
        }

        // H6
        [Fact]
        public void AutoScrollShowsOneChildAtATimeInTurn()
        {
            new GameObject("camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var root = new GameObject("scroll");
            root.SetActive(false);
            var children = Enumerable.Range(0, 3).Select(i => new GameObject("child" + i)).ToArray();
            foreach (var c in children)
            {
                c.transform.SetParent(root.transform);
                c.transform.localPosition = new Vector3(5, 5, 0);
            }
            var scroll = root.AddComponent<AllIn1SpriteShader.Demo2AutoScroll>();
            scroll.totalTime = 4;
            scroll.sceneDescription = new GameObject("description");
            root.SetActive(true);

            Frames(2);
            Assert.Equal(new[] { true, false, false }, children.Select(c => c.activeSelf));
            Assert.Equal(Vector3.zero, children[0].transform.localPosition);
            Assert.False(scroll.sceneDescription.activeSelf);
            // totalTime is shared out over the root and its three children: one second each.
            RunSeconds(1.1f);
            Assert.Equal(new[] { false, true, false }, children.Select(c => c.activeSelf));
            RunSeconds(2);
            Assert.Equal(new[] { true, false, false }, children.Select(c => c.activeSelf));
        }
    }
}
