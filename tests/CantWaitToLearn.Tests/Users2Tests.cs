/*
 * Drives the user-facing flows of the game through its scenes and services: the caregiver lock,
 * profile picking, avatar choice, progress storage per programme, the caregiver menu, the HUD and
 * full onboarding from the splash screen. Most tests first call StartUsers, so the math programme
 * is registered and current before the user data provider is initialised. They then make accounts
 * with NewAccount the way onboarding does. Screens are driven by invoking button handlers or Tap
 * and polling with RunUntil, often with a few frames' wait before a tap so a newly shown view has
 * set itself up. Private fields are read through Field by reflection. OnboardAndPlay, LessonsPage,
 * PlayQuiz and Screen chain together to play a new learner from the name screen into a finished
 * first exercise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cdm.Authentication.Clients;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Accounts;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Caregiver;
using MelvoRio.CantWaitToLearn.ChooseContext;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.HUD;
using MelvoRio.CantWaitToLearn.HUD.Modals;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.UserSelection;
using MelvoRio.CantWaitToLearn.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace CantWaitToLearn.Tests
{
    /// <summary>B2 learning context, B3 profile picker, B4 home onboarding, B5 avatar, B6 caregiver lock,
    /// B8 progress per programme, B10 caregiver menu, B11 HUD.</summary>
    public class Users2Tests : GameTest
    {
        /// <summary>
        /// Its UserProgressDataPostfix equals its id, so its progress is stored under that id.
        /// </summary>
        private readonly Programme math = new Programme { Id = "ua-uk-math", Label = "Math", UserProgressDataPostfix = "ua-uk-math" };

        /// <summary>What start-up does before users are touched: the programme list, then the providers.</summary>
        private void StartUsers()
        {
            // The programme is added and made current before the providers are initialised, which
            // is the order start-up uses.
            var library = Project.Resolve<ProgrammeLibrary>();
            library.AddProgrammes(math);
            library.SetCurrentProgramme(math);
            Await(Project.Resolve<IUserDataProvider>().Initialize());
        }

        /// <summary>An account made as the onboarding makes it.</summary>
        private Guid NewAccount(string name)
        {
            var builder = Project.Resolve<AccountBuilder>();
            builder.StartNewAccount();
            builder.SetUsername(name);
            // Every account made here is enrolled in math at grade 2, which the progress test
            // later reads back.
            builder.EnrollInProgramme(math, 2);
            return Await(builder.CreateAccount());
        }

        /// <summary>
        /// Reads a field by reflection, public or not, on the object's own type; a wrong name
        /// throws on the null field, a wrong type throws on the cast.
        /// </summary>
        private static T Field<T>(object owner, string name) => (T)owner.GetType()
            .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        [Fact]
        public void CaregiverLockOpensOnTheNamedShapesAndCanBeCanceled()
        {
            LoadScene("ChooseContext");
            Frames(2);
            var container = SceneContainer("ChooseContext");
            var controller = container.Resolve<CaregiverLockController>();
            var view = container.Resolve<CaregiverLockView>();

            // The request is turned into a Task so the test can poll IsCompleted while frames run.
            var request = controller.RequestLockAndWaitForResult().AsTask();
            Frames(2);
            PassLock(view);
            Assert.True(RunUntil(() => request.IsCompleted));
            Assert.Equal(CaregiverLockController.LockResult.Correct, request.Result);
            Assert.False(view.gameObject.activeSelf);

            // This request is made with the true argument, and one shape is tapped before Cancel,
            // giving Canceled rather than Correct.
            request = controller.RequestLockAndWaitForResult(true).AsTask();
            Frames(2);
            view.shapeButtons[0].button.onClick.Invoke();
            Tap(view.CancelButton);
            Assert.True(RunUntil(() => request.IsCompleted));
            Assert.Equal(CaregiverLockController.LockResult.Canceled, request.Result);

            // A shape tapped before the cancel is not kept: the next request is passed.
            request = controller.RequestLockAndWaitForResult().AsTask();
            Frames(2);
            PassLock(view);
            Assert.True(RunUntil(() => request.IsCompleted), "the lock was not passed");
            Assert.Equal(CaregiverLockController.LockResult.Correct, request.Result);

            // The named shapes tapped in the wrong order clear the taps, and the caregiver then passes the lock.
            request = controller.RequestLockAndWaitForResult().AsTask();
            Frames(2);
            // The instructions table is looked up by the localization key shown on the lock. It
            // gives two shapes, each with a size and a tap count.
            var (a, aSize, aTimes, b, bSize, bTimes) = instructions[view.instructionText.GetComponent<Polyglot.LocalizedTextMeshProUGUI>().Key];
            // The shapes are tapped in reverse order, b before a, each the number of times listed.
            // The toggles must then all turn off before the correct entry is made.
            foreach (var (type, size, times) in new[] { (b, bSize, bTimes), (a, aSize, aTimes) })
                for (var i = 0; i < times; i++) view.shapeButtons.Single(s => s.shape.Equals(new Shape(type, size))).button.onClick.Invoke();
            Assert.True(RunUntil(() => view.shapeToggles.All(t => !t.isOn), 600), "the wrong entry was kept");
            PassLock(view);
            Assert.True(RunUntil(() => request.IsCompleted));
            Assert.Equal(CaregiverLockController.LockResult.Correct, request.Result);
        }

        [Fact]
        public void ProfilePickerLogsInAndOpensProgrammeOrStartsANewAccountOrGoesBack()
        {
            StartUsers();
            var id = NewAccount("Mia");
            LoadScene("Accounts");
            UserSelectCard mia = null;
            // Only a card shown in the hierarchy is taken, so an inactive card is not clicked.
            Assert.True(RunUntil(() => (mia = Object.FindObjectsOfType<UserSelectCard>().FirstOrDefault(c => c.gameObject.activeInHierarchy)) != null));
            mia.GetComponent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("Programme")));
            var users = Project.Resolve<IUserService>();
            // The card logs in the account it shows, and then the Programme scene opens.
            Assert.True(users.Authenticated);
            Assert.Equal(id, users.Profile.PlayerGuid.Value);

            LoadScene("Accounts");
            Frames(2);
            // The new-account button is private, so it is reached through Field.
            Field<Button>(Object.FindObjectOfType<UserSelectionView>(), "newAccountButton").onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("Onboarding")));

            LoadScene("Accounts");
            Frames(2);
            Object.FindObjectOfType<UserSelectionView>().BackButton.onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("ChooseContext")));
        }
        [Fact]
        public void AvatarPickedInOnboardingIsSavedToTheLoggedInProfile()
        {
            StartUsers();
            var id = NewAccount("Mia");
            var users = Project.Resolve<IUserService>();
            Await(users.LogInAs(id));
            LoadScene("Onboarding");
            Frames(3);
            var view = SceneContainer("Onboarding").Resolve<AvatarSelectionView>();
            // Fox is selected when the screen opens, so choosing owl is a real change.
            Assert.Equal("fox", view.GetSelectedAvatarId());
            Field<Button>(view.AvatarImageCollection["owl"], "button").onClick.Invoke();
            Field<MelvoRio.CantWaitToLearn.Generic.ButtonView>(view, "confirmButton").Button.onClick.Invoke();

            Assert.Equal("owl", users.Profile.PlayerAvatarId.Value);
            Assert.False(view.gameObject.activeSelf);
            var data = Project.Resolve<IUserDataProvider>();
            // After Reset the provider reads the profile again, so owl is shown to have been saved
            // and not only held in memory.
            Await(data.Reset());
            Assert.Equal("owl", data.GetUserProfileByPlayerGuid(id).PlayerAvatarId.Value);
        }

        [Fact]
        public void ProgressIsKeptPerProgrammeInTheLocalStore()
        {
            // Reading is added before StartUsers, which registers only math. The account, enrolled
            // only in math, therefore starts with no reading progress.
            var reading = new Programme { Id = "ua-uk-reading", Label = "Reading", UserProgressDataPostfix = "ua-uk-reading" };
            Project.Resolve<ProgrammeLibrary>().AddProgrammes(reading);
            StartUsers();
            var id = NewAccount("Mia");
            var progress = Project.Resolve<ProgressProvider>();
            Assert.True(Await(Await(progress.GetProgressForProgramme(math)).HasProgressForUser(id)));
            Assert.False(Await(Await(progress.GetProgressForProgramme(reading)).HasProgressForUser(id)));

            // Asking for a programme's progress the user has none in starts it; saving keeps it under that programme.
            var readingProgress = Await(progress.GetUserProgressForProgramme(reading.Id, id));
            readingProgress.PlayerGrade.Value = 4;
            // The last argument is true; after Reset both programmes' grades are read back, 2 from
            // the enrollment and 4 from this save.
            Await(progress.SetUserProgressForProgramme(reading.Id, id, readingProgress, true));
            Await(progress.Reset());
            Assert.Equal(2, Await(progress.GetUserProgressForProgramme(math.Id, id)).PlayerGrade.Value);
            Assert.Equal(4, Await(progress.GetUserProgressForProgramme(reading.Id, id)).PlayerGrade.Value);
            // Local progress is kept in PlayerPrefs under "PlayerProgress_" plus the programme's
            // postfix, and the entry holds the user's guid.
            Assert.Contains(id.ToString(), PlayerPrefs.GetString("PlayerProgress_ua-uk-reading", ""));

            // One call removes the user's progress from both programmes, checked again after a
            // Reset.
            Await(progress.RemoveAllProgressForUser(id));
            Await(progress.Reset());
            Assert.False(Await(Await(progress.GetProgressForProgramme(math)).HasProgressForUser(id)));
            Assert.False(Await(Await(progress.GetProgressForProgramme(reading)).HasProgressForUser(id)));
        }
        [Fact]
        public void CaregiverMenuRemovesEditsAndAddsAccountsChangesTheDownloadModeAndLogsOut()
        {
            StartUsers();
            var mia = NewAccount("Mia");
            var leo = NewAccount("Leo");
            var users = Project.Resolve<IUserService>();
            var data = Project.Resolve<IUserDataProvider>();
            Await(users.LogInAs(mia));

            LoadScene("CaregiverMenu");
            Frames(3);
            var accounts = SceneContainer("CaregiverMenu").Resolve<AccountsPanelView>();
            // Inactive buttons are included in the search, and the button is matched by the
            // account's guid.
            var leoButton = Object.FindObjectsOfType<AccountButton>(true).Single(b => b.Guid == leo);
            Field<Button>(leoButton, "removeButton").onClick.Invoke();
            // Removal only happens after the confirmation is accepted; the profile then disappears
            // and its button is hidden.
            Field<Button>(accounts, "acceptConfirmationButton").onClick.Invoke();
            // Result reads the profile task synchronously on each poll.
            Assert.True(RunUntil(() => !data.GetAllProfiles().Result.ContainsKey(leo)));
            Assert.False(leoButton.gameObject.activeSelf);
            Assert.True(data.GetAllProfiles().Result.ContainsKey(mia));

            // Editing an account opens its dashboard.
            Field<Button>(Object.FindObjectsOfType<AccountButton>(true).Single(b => b.Guid == mia), "editButton").onClick.Invoke();
            var dashboard = SceneContainer("CaregiverMenu").Resolve<UserDashboardView>();
            Assert.True(RunUntil(() => dashboard.gameObject.activeSelf));
            Assert.Equal(mia, accounts.AccountToEdit);
            Assert.Empty(LoggedExceptions);

            // The settings change the download mode.
            var cellular = ModeOption(DownloadMode.StreamingWifiAndCellular);
            Field<Button>(SceneContainer("CaregiverMenu").Resolve<SettingsPanelView>(), "editDownloadModeButton").onClick.Invoke();
            Assert.True(RunUntil(() => cellular.gameObject.activeInHierarchy));
            // Two frames pass after the option shows before it is tapped, as elsewhere in these
            // tests.
            Frames(2);
            cellular.GetComponent<Button>().onClick.Invoke();
            Project.Resolve<DownloadModeView>().ConfirmButton.onClick.Invoke();
            Assert.True(RunUntil(() => Project.Resolve<DownloadModeModel>().DownloadMode == DownloadMode.StreamingWifiAndCellular));

            // A new account is made in the onboarding, by no one logged in.
            Field<Button>(accounts, "addUserButton").onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("Onboarding")));
            // Adding a user from the menu logs the current account out before onboarding opens.
            Assert.False(users.Authenticated);

            // The menu is opened again with the account logged back in to test logout separately.
            Await(users.LogInAs(mia));
            LoadScene("CaregiverMenu");
            Frames(3);
            Field<Button>(SceneContainer("CaregiverMenu").Resolve<SettingsPanelView>(), "logoutButton").onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("ChooseContext")));
            Assert.False(users.Authenticated);
        }

        /// <summary>Loads a gameworld for its HUD (no grade content to lay out).</summary>
        private static void LoadGameworld()
        {
            LoadScene("GameworldReading");
            // 60 frames let the gameworld and its HUD finish loading before the HUD is used.
            Frames(60);
        }

        [Fact]
        public void HudMutesSoundOpensTheCaregiverMenuBehindTheLockAndSwitchesAccount()
        {
            StartUsers();
            var users = Project.Resolve<IUserService>();
            Await(users.LogInAs(NewAccount("Mia")));
            LoadGameworld();
            var scene = SceneContainer("GameworldReading");

            var audio = Project.Resolve<AudioController>();
            // The expected state is the negation of the state found, since the sound setting may
            // already be muted from an earlier run.
            var muted = audio.SfxVolume.IsMuted.Value;
            scene.Resolve<SettingsModal>().SfxButton.onClick.Invoke();
            Assert.Equal(!muted, audio.SfxVolume.IsMuted.Value);

            // The caregiver button leads through the lock before the menu loads.
            PassGameworldLock("GameworldReading", hud => hud.CaregiverButton);
            Assert.True(RunUntil(() => IsLoaded("CaregiverMenu")));

            LoadGameworld();
            Tap(SceneContainer("GameworldReading").Resolve<HUDView>().SwitchAccountButton);
            Assert.True(RunUntil(() => IsLoaded("Accounts")));
            // Switching account logs out and opens the profile picker.
            Assert.False(users.Authenticated);
        }
        /// <summary>An option of the download mode window.</summary>
        private static DownloadModeRadioButton ModeOption(DownloadMode mode) =>
            Project.Resolve<DownloadModeView>().RadioButtons.Single(option => option.DownloadMode == mode);

        [Fact]
        public void LearningContextIsSavedThenTheDownloadModeChosenAndOnboardingOpens()
        {
            LoadScene("ContextInformation");
            ChooseHomeAndOffline();
            // The home choice is saved under the game context key, offline as the download mode,
            // and the setup is marked done.
            Assert.Equal("context-information-option-home", PlayerPrefsUtils.GetString(PlayerPrefStrings.GameContext, ""));
            Assert.Equal(DownloadMode.Offline, Project.Resolve<DownloadModeModel>().DownloadMode);
            Assert.True(PlayerPrefsUtils.GetBool(PlayerPrefBools.HasCompletedSetup));
        }

        /// <summary>On the learning context screen the caregiver passes the lock, picks home and then offline
        /// downloads; the onboarding opens.</summary>
        private static void ChooseHomeAndOffline()
        {
            // The view and the offline option are resolved before the lock, so they are known
            // before those screens show.
            var modes = Project.Resolve<DownloadModeView>();
            var offline = ModeOption(DownloadMode.Offline);
            var view = SceneContainer("ContextInformation").Resolve<ContextInformationView>();
            Frames(3);
            // The lock view is found even while inactive; passing it moves the context screen to
            // its second page.
            PassLock(Object.FindObjectOfType<CaregiverLockView>(true));
            Assert.True(RunUntil(() => view.CurrentScreen == 1 && view.RadioButtonTexts[0].gameObject.activeInHierarchy));
            Frames(2);
            view.RadioButtonTexts[0].GetComponent<Button>().onClick.Invoke();
            // The confirm button becomes active once a context has been picked.
            Assert.True(view.ConfirmButton1.gameObject.activeSelf);
            view.ConfirmButton1.onClick.Invoke();

            // Confirming the context opens the download mode window, where offline is picked and
            // confirmed; onboarding then loads.
            Assert.True(RunUntil(() => offline.gameObject.activeInHierarchy));
            Frames(2);
            offline.GetComponent<Button>().onClick.Invoke();
            modes.ConfirmButton.onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("Onboarding")));
        }

        [Fact]
        public void NewLearnersAreOnboardedFromTheStartIntoEachGameworldAndPlayItsFirstExercise()
        {
            LoadScene(SceneHelper.Splash);
            Assert.True(RunUntil(() => IsLoaded("ChooseContext"), 3000));
            // The home button is found by its child name under the context view.
            SceneContainer("ChooseContext").Resolve<ChooseContextView>().transform.Find("HomeButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("ContextInformation")));
            ChooseHomeAndOffline();
            OnboardAndPlay("ua-uk-math", "Mia");

            // Back in the gameworld a second learner is made: switch account, then a new account on the profile picker.
            LessonsPage().BackButton.onClick.Invoke();
            EnterGameworld("GameworldMath");
            Tap(SceneContainer("GameworldMath").Resolve<HUDView>().SwitchAccountButton);
            Assert.True(RunUntil(() => IsLoaded("Accounts")));
            Frames(2);
            Field<Button>(Object.FindObjectOfType<UserSelectionView>(), "newAccountButton").onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded("Onboarding")));
            // The second learner onboards into reading, so both gameworlds are covered.
            OnboardAndPlay("ua-uk-reading", "Leo");
            Assert.Empty(LoggedExceptions);
        }

        /// <summary>The onboarding of a new learner starting the programme's grade 1, by taps: quick play's demo
        /// exercise while the grade is not there, its download, the video, the guide's intro into the gameworld; then
        /// the learner plays the first building's exercise and sees it done on the lessons page.</summary>
        private static void OnboardAndPlay(string programmeId, string name)
        {
            var programme = Project.Resolve<ProgrammeLibrary>().GetProgrammeById(programmeId);
            var users = Project.Resolve<IUserService>();
            var view = SceneContainer("Onboarding").Resolve<OnboardingView>();
            Frames(3);
            PassLock(Object.FindObjectOfType<CaregiverLockView>(true));
            // Screen names the last active child of the onboarding grid, which identifies the page
            // shown.
            Assert.True(RunUntil(() => view.NameInputField.gameObject.activeInHierarchy && Screen(view) == "NameView"));
            view.NameInputField.text = name;
            view.AddNameButton.Button.onClick.Invoke();
            Assert.True(RunUntil(() => Screen(view) == "DataCollection"));
            view.DontCollectDataButton.Button.onClick.Invoke();
            Assert.True(RunUntil(() => Screen(view) == "GradePanel"));
            // Several grade views may exist; only the one for this programme is used, and its
            // grade 1 toggle is set.
            var grades = Object.FindObjectsOfType<ProgrammeGradeSelectionView>().Single(g => g.ProgrammeContentStatus?.Programme == programme);
            Field<Toggle>(grades.GradeToggles.First(t => t.ChunkStatus.Chunk.GradeId == "grade-g1"), "toggle").isOn = true;
            Field<MelvoRio.CantWaitToLearn.Generic.ButtonView>(view.AccountCreationGradeSelectionView, "confirmButton").Button.onClick.Invoke();

            // The hand-off screen creates the account and logs it in.
            Assert.True(RunUntil(() => users.Authenticated));
            Assert.Equal(name, users.Profile.PlayerName.Value);
            // Finishing the grade page has already created the account, logged it in and given it
            // progress in the chosen programme.
            Assert.True(Await(Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(programme)).HasProgressForUser(users.Profile.PlayerGuid.Value)));
            view.HandOffConfirm.onClick.Invoke();
            // The avatar screen's one confirm saves the avatar picked and moves on.
            Assert.True(RunUntil(() => Screen(view) == "AvatarView"));
            Field<Button>(SceneContainer("Onboarding").Resolve<AvatarSelectionView>().AvatarImageCollection["owl"], "button").onClick.Invoke();
            view.AvatarConfirm.onClick.Invoke();

            // The only programme with progress is chosen; its grade is not on the device, so quick play's demo
            // exercise is played while it is fetched, and the download is confirmed.
            PlayQuiz();
            var download = Project.Resolve<DownloadableContentView>();
            Assert.True(RunUntil(() => download.DownloadConfirmationPanel.activeInHierarchy, 3000));
            // The panel sets itself up in the frame after it shows, as a player could not tap before.
            Frames(1);
            download.StartDownloadButton.onClick.Invoke();

            // The onboarding starts again with the programme's video, then the avatar and the guide's intro.
            Assert.True(RunUntil(() => IsLoaded("Onboarding") && SceneContainer("Onboarding").Resolve<OnboardingView>() != view, 30000));
            view = SceneContainer("Onboarding").Resolve<OnboardingView>();
            var videoEnded = false;
            // The subscription is made before the wait, so the end of the video is not missed.
            view.VideoPlayerView.VideoEndedObservable.Subscribe(_ => videoEnded = true);
            Assert.True(RunUntil(() => videoEnded && Screen(view) == "AvatarView", 3000));
            view.AvatarConfirm.onClick.Invoke();
            Assert.True(RunUntil(() => Screen(view) == "VirtualTeacherIntroView"));
            // The avatar and current programme picked before the reload are still set after it.
            Assert.Equal("owl", users.Profile.PlayerAvatarId.Value);
            Assert.Same(programme, Project.Resolve<ProgrammeLibrary>().CurrentProgramme);
            Frames(10);
            view.VirtualTeacherIntroView.GetComponent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => IsLoaded(programme.Gameworld)));
            // Tapping the guide's intro loads the programme's gameworld and records the onboarding
            // cutscene as seen.
            Assert.True(users.IsUserOnboardedAt("cutscene-onboarding-001"));

            // The building shows its stage, the major upgrade's picture in the grade's content.
            var world = EnterGameworld(programme.Gameworld);
            // A reading world's first segment is a story view holding an array of stage objects;
            // other worlds keep a single private stage object.
            var stage = world.SegmentViews[0] is MelvoRio.CantWaitToLearn.Gameworld.Reading.GameworldStoryView story
                ? story.majorUpgradeObjects[0] : Field<GameObject>(world.SegmentViews[0], "majorUpgradeObject");
            // A sprite on the stage shows that the grade's content was loaded after the download.
            Assert.NotNull(stage.GetComponent<Image>().sprite);
            EnterBuilding(world);
            // The first building has exactly one game button, and its exercise id is kept to check
            // progress afterwards.
            var button = LessonsPage().GetAllGameButtons().Single();
            var exercise = button.exerciseId;
            Tap(button);
            PlayQuiz();
            // The exercise has ended once the lessons scene is loaded and the exercise scene is
            // gone; the wait is up to 20000.
            Assert.True(RunUntil(() => IsLoaded("GamesPerBuilding") && !IsLoaded("Exercise"), 20000), "the exercise did not end");
            // The button is found again because the lessons page is built anew after the exercise.
            button = LessonsPage().GetAllGameButtons().Single();
            Assert.True(Field<Image>(button, "completedImage").gameObject.activeSelf);
            Assert.True(users.Progress.GetExerciseProgress(exercise).IsCompleted);
        }

        /// <summary>The lessons page, once its intro and the rewards it still had to show are over and it takes taps.</summary>
        private static GamesPerBuildingView LessonsPage()
        {
            GamesPerBuildingView page = null;
            // The page takes taps only once its interaction blocker is inactive, which is after
            // the intro and any rewards.
            Assert.True(RunUntil(() => (page = Object.FindObjectOfType<GamesPerBuildingView>()) != null
                && !Field<Component>(page, "interactionBlocker").gameObject.activeSelf, 3000));
            return page;
        }

        /// <summary>Once the quiz plays, the learner taps its right answer.</summary>
        private static void PlayQuiz()
        {
            // The quiz scene must be loaded and in the Playing state before any tap, with up to
            // 3000 allowed.
            Assert.True(RunUntil(() => IsLoaded("Quiz") && SceneContainer("Quiz").Resolve<QuizData>().StateRX.Value
                == InteractionState.Playing, 3000), "the quiz did not start");
            Frames(10);
            var data = SceneContainer("Quiz").Resolve<QuizData>();
            // The correct answer index picks the matching answer's image, so the tap is always
            // right.
            Tap(SceneContainer("Quiz").Resolve<QuizView>().Answers[data.CorrectAnswer].Image);
        }

        private static string Screen(OnboardingView view) =>
            view.GridLayoutGroupGO.transform.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.name).LastOrDefault();
        [Fact]
        public void ClassroomProgressIsKeptPerProgrammeInTheLearnersDrive()
        {
            // A programme of its own, so that its progress file in the stand-in Drive is this test's.
            var programme = new Programme { Id = "b8" + Guid.NewGuid().ToString("N"), Label = "Math" };
            // The postfix is set from the id after creation, so progress is stored under this
            // test's own id.
            programme.UserProgressDataPostfix = programme.Id;
            var library = Project.Resolve<ProgrammeLibrary>();
            library.AddProgrammes(programme);
            library.SetCurrentProgramme(programme);
            // Classroom mode makes the progress provider use the Drive store instead of the local
            // one.
            Project.Resolve<GameContextController>().SetGameContextMode(GameContextMode.Classroom);
            // The pupil signed in with Google, with the profile the classroom onboarding left in Drive.
            var google = Project.Resolve<GoogleDataService>();
            // The test server issues the access token for a pupil account, and the Google data
            // service is initialised with it.
            google.Initialize(new OAuthTokenData(new AccessTokenResponse
                { accessToken = Server.Google.IssueAccessToken("pupil.one@school.test"), expiresIn = 3599 }));
            var profile = new UserProfileData();
            profile.PlayerName.Value = "Pia";
            // The profile is saved to Drive first, as classroom onboarding leaves it; its guid is
            // the user id used below.
            Await(google.SaveCurrentUserDataProfile(profile));
            try
            {
                var id = profile.PlayerGuid.Value;
                var progress = Project.Resolve<ProgressProvider>();
                var store = Await(progress.GetProgressForProgramme(programme));
                Assert.IsType<ClassroomProgrammeProgressProvider>(store);
                Assert.False(Await(store.HasProgressForUser(id)));

                var pupilProgress = Await(progress.GetUserProgressForProgramme(programme.Id, id));
                pupilProgress.PlayerGrade.Value = 3;
                // Both the flag for remote save and the true argument are set, and the progress
                // file then appears in Drive with content.
                pupilProgress.FlaggedForRemoteSave = true;
                Await(progress.SetUserProgressForProgramme(programme.Id, id, pupilProgress, true));
                Assert.True(RunUntil(() => Server.Google.Files().Any(f => f.Name == "_" + programme.Id + "_progressData.json" && f.Content.Length > 0)));

                // After Reset the grade of 3 is read back from Drive.
                Await(progress.Reset());
                Assert.Equal(3, Await(progress.GetUserProgressForProgramme(programme.Id, id)).PlayerGrade.Value);
            }
            finally
            {
                // The progress file and the profile are removed even when an assertion fails, so
                // they do not remain in the server's Drive for later tests.
                Await(google.RemoveUserProgressData(programme.Id));
                Await(google.DeleteUserDataProfile());
            }
        }
    }
}
