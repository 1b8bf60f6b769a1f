/*
 * Exercises the game's debug menu and tools, programme screen, download mode, grade downloads,
 * content removal and a few asset demo scripts by resolving services from the running project,
 * pressing buttons through their onClick events and stepping frames until the expected state
 * appears. Shared helpers build the state that startup and the account and grade screens would
 * build: FetchProgrammes fills the programme library, SignInNewLearner creates and logs in a
 * learner, PlaceInGrade stores a grade and DownloadGrade installs one. Demo mode is a file on
 * disk, so UseDemoMode keeps the old text in a field and Dispose writes it back and resets the
 * time scale after each test.
 */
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
using MelvoRio.CantWaitToLearn.DebugTools.OpenExercise;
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
        /// <summary>
        /// Counts time as 60 frames per second and rounds up, so 1 second steps 60 frames and 2
        /// seconds step 120.
        /// </summary>
        private static void RunSeconds(float seconds) => Frames((int)Math.Ceiling(seconds * 60));

        /// <summary>
        /// Holds the DemoMode.json text from before UseDemoMode overwrote it; it stays null in
        /// tests that never call UseDemoMode, and then Dispose leaves the file untouched.
        /// </summary>
        private string demoModeAsset;

        /// <summary>Turns on demo mode where the game reads it (the DemoMode asset in Resources), before the project starts.</summary>
        private void UseDemoMode()
        {
            // The old text is read before the overwrite so that Dispose can put it back, even if
            // the test fails partway through.
            var path = Path.Combine(Resources.Root, "DemoMode.json");
            demoModeAsset = File.ReadAllText(path);
            // Replaces the whole asset, so any other settings it held are missing until Dispose
            // restores them.
            File.WriteAllText(path, "{ \"IsDemo\": true }");
        }

        /// <summary>
        /// Restores the demo asset, then sets the time scale back to 1, since the debug menu test
        /// sets it to 2 and it would otherwise carry into later tests; base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            // Only rewrites the file when UseDemoMode saved its old text.
            if (demoModeAsset != null)
                File.WriteAllText(Path.Combine(Resources.Root, "DemoMode.json"), demoModeAsset);
            Time.timeScale = 1;
            base.Dispose();
        }

        /// <summary>
        /// Reads an instance field by name, public or private, so the tests can reach buttons and
        /// texts kept in serialized fields; a name that matches no field makes GetField return null
        /// and the call throw, and a wrong T fails the cast.
        /// </summary>
        private static T Serialized<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        /// <summary>The debug menu's tabs, by name.</summary>
        private static Dictionary<string, DebugMenuSelectionButton> Tabs(DebugMenuManager manager) =>
            manager.GetComponentsInChildren<DebugMenuSelectionButton>().ToDictionary(t => t.ButtonNameText.text);

        /// <summary>The panel of that type that the menu holds.</summary>
        private static T Panel<T>(DebugMenuManager manager) where T : AbstractDebugMenuPanel => manager.GetComponentsInChildren<T>(true).Single();

        /// <summary>Runs the button's onClick, as a press on it does (the tool panels need not be shown).</summary>
        private static void Press(Component button) => ((Button)button).onClick.Invoke();

        // H4
        [Fact]
        public void DebugToolsAreLeftOutOfNonDemoBuilds()
        {
            // Without UseDemoMode the container binds neither the menu manager nor the panel
            // factory.
            Assert.False(Project.HasBinding<DebugMenuManager>());
            Assert.False(Project.HasBinding<AbstractDebugMenuPanel.Factory>());
        }

        // H4
        [Fact]
        public void InDemoModeDebugToolsJoinTheMenuAndActOnTheGame()
        {
            // Must run before the first Resolve below, because the project reads the demo asset as
            // it starts.
            UseDemoMode();
            var manager = Project.Resolve<DebugMenuManager>();
            FetchProgrammes();
            var learner = SignInNewLearner();
            // Listeners append in dispatch order, so the list order later shows which press raised
            // which event.
            var events = new List<AbstractEvent>();
            var dispatcher = Project.Resolve<IEventDispatcher>();
            dispatcher.AddEventListener<ConnectionLostEvent>(events.Add);
            dispatcher.AddEventListener<MaintenanceModeActivatedEvent>(events.Add);
            dispatcher.AddEventListener<CompleteInteractionEvent>(events.Add);
            dispatcher.AddEventListener<CompleteExerciseEvent>(events.Add);
            // One frame lets the menu build its tabs and panels before they are looked up.
            Frames(1);
            // Every tool in DebugTools/ (and the time scale panel) has its tab beside the menu's own panels.
            Assert.Equal(new[] { "CheatingMenu", "CheckMissingFiles", "CheckUnusedInteractionsDebugMenu", "DisplaySettingsMenu", "EndOfYearCelebrationDebugTool",
                "ExperienceApiDebugTool", "GoogleClassroomDebugTool", "LanguageDebugMenu", "NetworkConnectionDebugMenu", "OpenCutsceneDebugMenu",
                "OpenExerciseDebugMenu", "OpenOverworldWithArgsDebugMenu", "PlaySessionDebugMenu", "PlayerDataDebugMenu", "PlayerDataDebugTool",
                "SaveGameSlotsMenu", "ScenesDebugMenu", "SetExerciseScoreDebugMenu", "SetPlayerGroupDebugMenu", "TimeScaleDebugMenu" },
                Tabs(manager).Keys.OrderBy(n => n, StringComparer.Ordinal));

            // Panel looks in inactive children too, so these tool panels are found without opening
            // their tabs.
            var network = Panel<NetworkConnectionDebugMenu>(manager);
            var cheats = Panel<CheatingMenu>(manager);
            Press(Serialized<Button>(network, "connectionLostButton"));
            Press(Serialized<Button>(network, "maintenanceModeOnButton"));
            Press(Serialized<Button>(cheats, "completeInteractionButton"));
            Press(Serialized<Button>(cheats, "completeExerciseButton2"));
            // One event per press, in the order the buttons were pressed.
            Assert.Equal(new[] { typeof(ConnectionLostEvent), typeof(MaintenanceModeActivatedEvent), typeof(CompleteInteractionEvent), typeof(CompleteExerciseEvent) },
                events.Select(e => e.GetType()));
            // The fourth event comes from completeExerciseButton2, and it carries 2 as its mistake
            // count.
            Assert.Equal(2, ((CompleteExerciseEvent)events[3]).amountMistakes);

            // Refreshing the player data view must list the signed-in learner's guid in its text.
            var playerData = Panel<PlayerDataDebugTool>(manager);
            Press(Serialized<Button>(playerData, "refreshDataButton"));
            Assert.Contains(learner.ToString(), Serialized<TMPro.TextMeshProUGUI>(playerData, "playerDataText").text);
            Press(Serialized<Button>(playerData, "writeCurrentUserDataToFileButton"));
            // The export name ends with the learner's guid and the username "Ada" given in
            // SignInNewLearner; the leading wildcard lets any prefix match, and exactly one such
            // file must exist.
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, $"*_UserProfileExport_{learner}_Ada.json"));

            // The group panel's dropdown lists the groups; its first change is skipped as the one made on enable.
            Tabs(manager)["SetPlayerGroupDebugMenu"].Button.onClick.Invoke();
            // The dropdown is read only after the group tab's button is invoked, so the panel has
            // been enabled and has filled its options.
            var groups = Serialized<TMPro.TMP_Dropdown>(Panel<SetPlayerGroupDebugMenu>(manager), "dropdown");
            groups.value = 1;
            // The assignment of index 1 is the skipped first change; index 2 then leaves the
            // profile's player group at 3.
            groups.value = 2;
            Assert.Equal(3, Project.Resolve<IUserService>().Profile.PlayerGroup.Value);

            // The open-exercise tool lists the exercises of the programme's content; a tap on one launches it.
            var math = ServerProgramme("ua-uk-math");
            // The exercise list is built from the programme content fetched here, and the learner
            // is signed in for this programme before the tab is opened.
            FetchDemoPackages(math);
            SignInLearner(math);
            Tabs(manager)["OpenExerciseDebugMenu"].Button.onClick.Invoke();
            var exercises = Panel<OpenExerciseDebugMenu>(manager).GetComponentsInChildren<Button>();
            // Only one exercise button is listed for this programme's demo content.
            Assert.Equal(new[] { "math-g0-ex-1" }, exercises.Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
            // Unlike Press, Tap goes through input, so the button must be visible and hit.
            Tap(exercises[0]);
            Assert.True(RunUntil(() => IsLoaded("Exercise") && IsLoaded("Quiz")));
            // The whole flow, from tool presses to exercise launch, must log no exception.
            Assert.Empty(LoggedExceptions);
        }

        /// <summary>A tap at a point of the screen.</summary>
        private static void TapScreen(float x, float y)
        {
            // Screen coordinates start at the bottom left, so y = 10 is near the bottom edge and
            // Screen.height - 10 is near the top.
            Input.mousePosition = new Vector3(x, y, 0);
            Input.Press(KeyCode.Mouse0);
            // Press and release fall on separate frames so the menu sees a press and then a
            // release, not both in one frame.
            Frames(1);
            Input.Release(KeyCode.Mouse0);
            Frames(1);
        }

        // H3
        [Fact]
        public void DebugMenuOpensItsPanelsAndEachPanelDoesItsJob()
        {
            UseDemoMode();
            var manager = Project.Resolve<DebugMenuManager>();
            Frames(1);
            // The menu starts closed even in demo mode; only the corner sequence below opens it.
            Assert.False(manager.IsActive);

            // The four corners in turn, clockwise from the top left.
            TapScreen(10, Screen.height - 10);
            TapScreen(Screen.width - 10, Screen.height - 10);
            TapScreen(Screen.width - 10, 10);
            TapScreen(10, 10);
            Assert.True(manager.IsActive);
            Assert.True(Serialized<GameObject>(manager, "overlayCanvas").activeSelf);
            // After one press of the collapse button the menu reports itself as expanded.
            Press(Serialized<Button>(manager, "debugMenuCollapseButton"));
            Assert.True(manager.IsExpand);

            var tabs = Tabs(manager);
            tabs["TimeScaleDebugMenu"].Button.onClick.Invoke();
            var timeScale = Panel<TimeScaleDebugMenu>(manager);
            // Invoking a tab's button shows its panel.
            Assert.True(timeScale.gameObject.activeSelf);
            // Picks the preset button by its GameObject name and checks that it sets the global
            // time scale to 2.
            Press(timeScale.GetComponentsInChildren<Button>().Single(b => b.name == "SetTimeScale - 2"));
            Assert.Equal(2f, Time.timeScale);

            tabs["PlayerDataDebugMenu"].Button.onClick.Invoke();
            // Opening another tab hides the panel that was shown before.
            Assert.False(timeScale.gameObject.activeSelf);
            // The key is written after the panel opens, so the Read press is what picks it up.
            PlayerPrefs.SetString("GameContext", "School");
            var data = Panel<PlayerDataDebugMenu>(manager);
            Press(data.GetComponentsInChildren<Button>().Single(b => b.name == "Read"));
            // Read lists each key with its value on the next line.
            Assert.Contains("GameContext:\nSchool", data.DataText.text);
            Press(data.GetComponentsInChildren<Button>().Single(b => b.name == "Clear"));
            // Clear deletes the stored PlayerPrefs key.
            Assert.False(PlayerPrefs.HasKey("GameContext"));

            tabs["DisplaySettingsMenu"].Button.onClick.Invoke();
            var display = Panel<DisplaySettingsMenu>(manager);
            // Setting the slider value runs its change listener, which refreshes both texts.
            Serialized<Slider>(display, "resolutionFactorSlider").value = 50;
            // The resolution text reports the screen size as read after the change.
            Assert.Equal($"Current Resolution: {Screen.width}x{Screen.height}", Serialized<TMPro.TextMeshProUGUI>(display, "currentResolutionText").text);
            Assert.Equal("Resolution Factor: 50%", Serialized<TMPro.TextMeshProUGUI>(display, "currentFactorText").text);

            tabs["ScenesDebugMenu"].Button.onClick.Invoke();
            // Finds the scene button by its label, not its object name, and loads that scene.
            Press(Panel<ScenesDebugMenu>(manager).GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>().text.StartsWith("ChooseContext")));
            // Waits up to 600 frames for the scene to finish loading.
            Assert.True(RunUntil(() => IsLoaded("ChooseContext"), 600));

            // Closing clears both the active and expanded flags, so the next opening starts
            // collapsed.
            Press(Serialized<Button>(manager, "closeDebugMenuButton"));
            Assert.False(manager.IsActive);
            Assert.False(manager.IsExpand);
        }

        /// <summary>What startup does first: fetch the remote config, the programmes' content status, and fill the programme library.</summary>
        private static ProgrammeLibrary FetchProgrammes()
        {
            // The test server from the base class must already be running, since every fetch below
            // goes to it.
            Assert.NotNull(Server);
            // The remote config must be fetched first; the provider read next returns the config
            // this fetch stored.
            Await(Project.Resolve<IRemoteConfigurationController>().FetchConfig());
            var library = Project.Resolve<ProgrammeLibrary>();
            // Each configured programme is turned into a Programme model; the array is reused for
            // the status refresh and the library.
            var programmes = Project.Resolve<RemoteConfigurationProvider>().GetRemoteConfig().Programmes
                .Select(ProgrammeMapper.ProgrammeFromConfig).ToArray();
            var refresh = Project.Resolve<IRemoteContentService>().RefreshRemoteContentStatus(programmes);
            // The refresh is polled while frames run, up to 600 frames, instead of awaited
            // directly.
            Assert.True(RunUntil(() => refresh.IsCompleted, 600));
            // Programmes join the library only after their content status is known, so tests can
            // query download needs at once.
            library.AddProgrammes(programmes);
            return library;
        }

        /// <summary>Creates a learner's account and signs them in, as the accounts screen does.</summary>
        private static Guid SignInNewLearner()
        {
            var users = Project.Resolve<IUserDataProvider>();
            // The user provider is initialised before the account builder uses it.
            Await(users.Initialize());
            var builder = Project.Resolve<AccountBuilder>();
            builder.StartNewAccount();
            // Every learner made here is named "Ada", which the export file check relies on.
            builder.SetUsername("Ada");
            var guid = Await(builder.CreateAccount());
            // Waits up to 600 frames until the new profile can be looked up by its guid, then logs
            // that learner in.
            Assert.True(RunUntil(() => users.GetUserProfileByPlayerGuid(guid) != null, 600));
            Await(Project.Resolve<IUserService>().LogInAs(guid));
            return guid;
        }

        /// <summary>Downloads a grade through the download screen's confirmation panel.</summary>
        private static DownloadContentResult DownloadGrade(Programme programme, string gradeId)
        {
            var view = Project.Resolve<DownloadableContentView>();
            // Opens the confirmation for a single grade of one programme; the task is started here
            // and polled below, not awaited.
            var download = Project.Resolve<LaunchDownloadableContentCommand.Factory>().Create()
                .ExecuteDownloadConfirmationForGrades(true, new Dictionary<Programme, List<string>> { [programme] = new List<string> { gradeId } })
                .AsTask();
            // Waits until the confirmation panel is visible, then runs one more frame before
            // pressing start.
            Assert.True(RunUntil(() => view.DownloadConfirmationPanel.activeInHierarchy, 600));
            Frames(1);
            view.StartDownloadButton.onClick.Invoke();
            // Downloads get up to 30000 frames; Result is read only once the task has finished, so
            // it does not block.
            Assert.True(RunUntil(() => download.IsCompleted, 30000));
            return download.Result;
        }

        // B13, B15
        [Fact]
        public void CancellingTheGradeDownloadCancelsTheProgrammeChange()
        {
            var library = FetchProgrammes();
            var math = library.GetProgrammeById("ua-uk-math");
            // Grade 1 corresponds to the "grade-g1" content checked below.
            PlaceInGrade(SignInNewLearner(), math, 1);
            var view = Project.Resolve<DownloadableContentView>();

            // Because the learner already has a grade, the request goes straight to the download
            // confirmation.
            var request = Project.Resolve<RequestProgrammeChangeCommand.Factory>().Create(math).Execute(false).AsTask();
            Assert.True(RunUntil(() => view.DownloadConfirmationPanel.activeInHierarchy, 600));
            Frames(1);
            view.CancelConfirmButton.onClick.Invoke();
            Assert.True(RunUntil(() => request.IsCompleted, 600));

            // Cancelling the download makes the whole programme change report Cancelled.
            Assert.Equal(RequestProgrammeChangeCommand.ProgrammeChangeResult.Cancelled, request.Result);
            // No programme becomes current, the grade still needs a download, nothing is counted
            // as left to download, and the download view is hidden again.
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
            // The grade is installed first so that the programme change below has nothing left to
            // download.
            DownloadGrade(math, "grade-g1");
            // Startup fetches each programme's demo grade.
            var demo = Project.Resolve<IRemoteContentService>().DownloadDemoPackagesForProgramme(math);
            Assert.True(RunUntil(() => demo.IsCompleted, 600));

            LoadScene("Programme");
            var view = SceneContainer("Programme").Resolve<ProgrammeView>();
            // Waits until the programme screen has one button for each of the two configured
            // programmes.
            Assert.True(RunUntil(() => view.ProgrammeButtons.Count == 2, 600));
            Frames(1);
            // Buttons come in this order: math, then reading.
            Assert.Equal(new[] { "ua-uk-math", "ua-uk-reading" }, view.ProgrammeButtons.Select(b => b.Programme.Id));
            view.ProgrammeButtons.Single(b => b.Programme == math).programmeButton.onClick.Invoke();

            // A learner with no progress yet is taken to onboarding, and the math programme
            // becomes current with its game world scene.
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
            // Initialises the concrete UserService, which the cast requires to be the bound type.
            Await(((UserService)users).Initialize());
            // Accounts is loaded before Programme, so the back button has that scene to return to.
            LoadScene("Accounts");
            LoadScene("Programme");
            var view = SceneContainer("Programme").Resolve<ProgrammeView>();
            Assert.True(RunUntil(() => view.ProgrammeButtons.Count == 2, 600));
            Frames(1);
            // The back button is shown on the programme screen.
            Assert.True(view.BackButton.gameObject.activeSelf);

            view.BackButton.onClick.Invoke();

            // Back loads Accounts, unloads Programme and leaves no learner authenticated.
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
            // The learner is not placed in a grade; the command runs on its id once the grade is
            // installed.
            DownloadGrade(math, "grade-g1");
            var sessions = new List<StartPlaySessionEvent>();
            // Collects every play session start so the test can check that exactly one was raised.
            Project.Resolve<IEventDispatcher>().AddEventListener<StartPlaySessionEvent>(e => sessions.Add(e));

            Await(Project.Resolve<ChangeProgrammeCommand.Factory>().Create("ua-uk-math").Execute());

            Assert.Same(math, library.CurrentProgramme);
            // Texts of the downloaded grade are in the localization provider after the change.
            Assert.Equal("First building", Project.Resolve<LocalizationProvider>().GetText("math-g1-building-1-description"));
            var session = Assert.Single(sessions);
            Assert.Equal("ua-uk-math", session.ProgrammeId);
            // The session carries the signed-in learner's profile and the same progress object the
            // user service holds.
            Assert.Equal(guid, session.UserProfileData.PlayerGuid.Value);
            Assert.NotNull(session.UserProgressData);
            Assert.Same(Project.Resolve<IUserService>().Progress, session.UserProgressData);
            // The outer Await gets the programme's progress store, and the inner one asks whether
            // it holds this learner's progress.
            var stored = Await(Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(math)).HasProgressForUser(guid));
            Assert.True(stored);
        }

        /// <summary>Places a learner of a programme in a grade, as the grade selection does.</summary>
        private static void PlaceInGrade(Guid learner, Programme programme, int grade)
        {
            // The steps run in order: get the programme's progress store, make sure the learner
            // has an entry, set the grade, then save.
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
            // A fresh project starts in Wi-Fi-only streaming.
            Assert.Equal(DownloadMode.StreamingWifiOnly, model.DownloadMode);
            var modeView = Project.Resolve<DownloadModeView>();
            var downloadView = Project.Resolve<DownloadableContentView>();

            var prompt = Project.Resolve<LaunchDownloadModeCommand.Factory>().Create().PromptDownloadModeSelection(true).AsTask();
            // Stops waiting as soon as either the view shows or the prompt ends, so a prompt that
            // fails early is caught by the exception check instead of a timeout.
            RunUntil(() => modeView.gameObject.activeSelf || prompt.IsCompleted, 600);
            Assert.Null(prompt.Exception);
            Assert.True(modeView.gameObject.activeSelf);
            Frames(1);
            Assert.True(buttons[DownloadMode.StreamingWifiOnly].Selected);
            // Selects Offline, then confirms, which opens the download screen instead of ending
            // the prompt.
            buttons[DownloadMode.Offline].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            modeView.ConfirmButton.onClick.Invoke();

            // The learner's grade is preselected on the download screen; confirming asks to start.
            Assert.True(RunUntil(() => downloadView.ChooseContentPanel.activeInHierarchy, 600));
            Frames(1);
            // The model switches to Offline at once, but the stored mode is not yet Offline.
            Assert.Equal(DownloadMode.Offline, model.DownloadMode);
            Assert.NotEqual((int)DownloadMode.Offline, PlayerPrefs.GetInt("DownloadMode", 0));
            downloadView.ConfirmButton.onClick.Invoke();
            // Confirming the preselected grade opens the confirmation panel in the same frame.
            Assert.True(downloadView.DownloadConfirmationPanel.activeInHierarchy);
            downloadView.StartDownloadButton.onClick.Invoke();
            // The prompt ends only after the download finishes, up to 30000 frames.
            Assert.True(RunUntil(() => prompt.IsCompleted, 30000));

            Assert.Equal(DownloadModeResult.ResultState.Confirmed, prompt.Result.State);
            // Offline is saved only once its download is done, and the grade is then installed.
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
            // Starts from Offline with no download, so switching away asks to remove content.
            model.DownloadMode = DownloadMode.Offline;
            var modeView = Project.Resolve<DownloadModeView>();
            var removal = Project.Resolve<ContentRemovalConfirmationPanelView>();

            // Opens the mode prompt, moves the selection from Offline to Wi-Fi streaming and
            // confirms, then waits for the removal panel; it returns the still-running prompt for
            // the caller to finish.
            System.Threading.Tasks.Task<DownloadModeResult> ChooseWifiStreaming()
            {
                var prompt = Project.Resolve<LaunchDownloadModeCommand.Factory>().Create().PromptDownloadModeSelection(true).AsTask();
                Assert.True(RunUntil(() => modeView.gameObject.activeSelf, 600));
                Frames(1);
                // Presses a button only when its state differs from the one wanted, so each call
                // starts from the same selection whatever the last run left.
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
            // Cancelling removal ends the prompt but keeps Offline.
            removal.CancelButton.onClick.Invoke();
            Assert.True(RunUntil(() => declined.IsCompleted, 600));
            Assert.Equal(DownloadMode.Offline, model.DownloadMode);

            var confirmed = ChooseWifiStreaming();
            // Confirming removal ends the prompt as Confirmed, switches the model to Wi-Fi
            // streaming, stores it and hides the panel.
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
            // Downloaded programme content sits under the cache path, in the programme id, then
            // "content".
            var content = Path.Combine(PersistentContentService.CachePath, "ua-uk-math", "content");
            // The grade file may be nested at any depth, so the search covers all subdirectories
            // and must find exactly one.
            var grade = Directory.GetFiles(content, "grade-g1.json", SearchOption.AllDirectories).Single();
            // The stray file goes into a content/content/lessons folder under it; WriteAllText
            // needs that folder to exist already.
            var stray = Path.Combine(content, "content", "lessons", "left-over.json");
            File.WriteAllText(stray, "{}");

            // Removal must delete the file that no installed package lists and keep the grade's
            // file, so the grade still counts as installed.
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
            // A learner without a grade in this programme is sent to grade selection first;
            // waiting also ends if the request finishes early.
            RunUntil(() => gradeView.gameObject.activeSelf || request.IsCompleted, 600);
            Assert.Null(request.Exception);
            Assert.True(gradeView.gameObject.activeSelf);
            Frames(1);
            var picker = gradeView.GetComponentsInChildren<ProgrammeGradeSelectionView>().Single();
            // Picks the grade-g1 toggle among the programme's grade toggles and confirms, which
            // leads to the download confirmation.
            picker.GradeToggles.Single(t => t.ChunkStatus.Chunk.GradeId == "grade-g1").ToggleOn(true);
            Serialized<ButtonView>(gradeView, "confirmButton").Button.onClick.Invoke();
            Assert.True(RunUntil(() => downloadView.DownloadConfirmationPanel.activeInHierarchy, 600));
            Frames(1);
            downloadView.StartDownloadButton.onClick.Invoke();
            Assert.True(RunUntil(() => request.IsCompleted, 30000));

            // The request then succeeds, makes math current, stores grade 1 for the learner and
            // installs the grade.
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
            // Before any download the grade is reported as needing one.
            Assert.True(content.GradeNeedsDownload(math, "grade-g1"));

            var result = DownloadGrade(math, "grade-g1");

            // The result names the programme the grade came from, and the grade then needs no
            // download and is locally available.
            Assert.Equal(DownloadContentResult.ResultState.DownloadFinished, result.State);
            Assert.Contains(result.DownloadedProgrammes, p => p.Id == "ua-uk-math");
            Assert.False(content.GradeNeedsDownload(math, "grade-g1"));
            Assert.True(content.IsGradeLocallyAvailable(math, "grade-g1"));
        }

        // B15
        [Fact]
        public void CancellingTheConfirmationReturnsToTheChoiceEvenAfterAGradeOnlyFlow()
        {
            var math = FetchProgrammes().GetProgrammeById("ua-uk-math");
            var view = Project.Resolve<DownloadableContentView>();
            var downloads = Project.Resolve<LaunchDownloadableContentCommand.Factory>();
            var grades = new Dictionary<Programme, List<string>> { [math] = new List<string> { "grade-g1" } };
            // A grade-only flow opens the confirmation panel directly; cancelling there ends this
            // task.
            var declined = downloads.Create().ExecuteDownloadConfirmationForGrades(true, grades).AsTask();
            Assert.True(RunUntil(() => view.DownloadConfirmationPanel.activeInHierarchy, 600));
            Frames(1);
            view.CancelConfirmButton.onClick.Invoke();
            Assert.True(RunUntil(() => declined.IsCompleted, 600));

            // A preselected flow opens the choice panel first, and confirming there moves to the
            // confirmation panel in the same frame.
            var chosen = downloads.Create().ExecutePreSelectedDownload(true, grades).AsTask();
            Assert.True(RunUntil(() => view.ChooseContentPanel.activeInHierarchy, 600));
            Frames(1);
            view.ConfirmButton.onClick.Invoke();
            Assert.True(view.DownloadConfirmationPanel.activeInHierarchy);
            // Cancelling this confirmation goes back to the choice panel and leaves the flow
            // running.
            view.CancelConfirmButton.onClick.Invoke();
            Frames(1);

            Assert.True(view.ChooseContentPanel.activeInHierarchy);
            Assert.False(chosen.IsCompleted);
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
            // At 90 degrees a second, one second is a quarter turn around the centre.
            rotate.speed = 90;

            var mover = new GameObject("mover");
            var translate = mover.AddComponent<CFX_Demo_Translate>();
            translate.rotation = Vector3.zero;
            translate.axis = Vector3.forward;
            // Moves along world forward at 6 units a second, so after one second z is close to 6.
            translate.speed = 6;

            var item = new GameObject("item");
            // The item starts turned 90 degrees about y, so it faces +x at first.
            item.transform.rotation = Quaternion.Euler(0, 90, 0);
            item.AddComponent<AllIn1SpriteShader.DemoItem>();
            new GameObject("time").AddComponent<AllIn1SpriteShader.SetGlobalTime>();

            var effect = new GameObject("effect");
            // The object is inactive while its particle settings and auto-destruct script are
            // added, then enabled and played.
            effect.SetActive(false);
            var particles = effect.AddComponent<ParticleSystem>();
            var main = particles.main;
            main.loop = false;
            // A non-looping 0.2 second effect is finished well before the three seconds run by the
            // end of the test.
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
            // The parent is inactive while the fix is added, so the fix's work starts when the
            // parent is enabled again.
            fix.SetActive(false);
            fix.AddComponent<CFX_ShurikenThreadFix>();
            fix.SetActive(true);
            // Reactivation stops the child's particles at first; they must be playing again after
            // a second.
            Assert.False(childParticles.isPlaying);

            // 60 frames, at the 60-per-second rate RunSeconds assumes.
            RunSeconds(1);

            Assert.True(childParticles.isPlaying);
            // A quarter turn around the centre: from +x to -z (or +z), still 10 away.
            Assert.Equal(10f, Vector3.Distance(orbiting.transform.position, center.transform.position), 1);
            // Precision 0 rounds to whole units: x near 0 and z near 6 pass even with frame-rate
            // error.
            Assert.Equal(0f, orbiting.transform.position.x, 0);
            Assert.Equal(6f, mover.transform.position.z, 0);
            // After a second the item's forward vector points along +z to three decimals.
            Assert.Equal(Vector3.forward.z, item.transform.forward.z, 3);
            // The global shader float is compared with Time.time divided by 20, to two decimals.
            Assert.Equal(Time.time / 20, Shader.GetGlobalFloat("globalUnscaledTime"), 2);

            RunSeconds(2);
            // Unity's == reports a destroyed object as null, so this shows the auto-destruct
            // script removed the finished effect.
            Assert.True(effect == null);
        }

        // H6
        [Fact]
        public void AutoScrollShowsOneChildAtATimeInTurn()
        {
            // Adds a camera tagged MainCamera to the scene before the scroll script starts.
            new GameObject("camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var root = new GameObject("scroll");
            // The root stays inactive until its children are parented and the script's fields are
            // set, so the script sees them when it first runs.
            root.SetActive(false);
            var children = Enumerable.Range(0, 3).Select(i => new GameObject("child" + i)).ToArray();
            foreach (var c in children)
            {
                c.transform.SetParent(root.transform);
                // Every child starts away from the origin; the shown child is moved to local zero.
                c.transform.localPosition = new Vector3(5, 5, 0);
            }
            var scroll = root.AddComponent<AllIn1SpriteShader.Demo2AutoScroll>();
            scroll.totalTime = 4;
            scroll.sceneDescription = new GameObject("description");
            root.SetActive(true);

            // After two frames only the first child is shown, at local zero, and the scene
            // description is hidden.
            Frames(2);
            Assert.Equal(new[] { true, false, false }, children.Select(c => c.activeSelf));
            Assert.Equal(Vector3.zero, children[0].transform.localPosition);
            Assert.False(scroll.sceneDescription.activeSelf);
            // totalTime is shared out over the root and its three children: one second each.
            RunSeconds(1.1f);
            // At 1.1 seconds the second child is shown; at 3.1 seconds, after the next wait, the
            // first child is shown again.
            Assert.Equal(new[] { false, true, false }, children.Select(c => c.activeSelf));
            RunSeconds(2);
            Assert.Equal(new[] { true, false, false }, children.Select(c => c.activeSelf));
        }
    }
}
