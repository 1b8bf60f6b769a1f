using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MelvoRio.CantWaitToLearn.Accounts;
using MelvoRio.CantWaitToLearn.Celebration;
using MelvoRio.CantWaitToLearn.Character;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.Generic;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Overworld;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Events;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.View;
using MelvoRio.CantWaitToLearn.PlaySession.Controller;
using MelvoRio.CantWaitToLearn.PlaySession.Events;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.Upgrades;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Syvovo.Events;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace CantWaitToLearn.Tests
{
    /// <summary>D. The world: grades, score, play sessions, upgrades, celebration, cutscenes, gameworlds.</summary>
    public class WorldTests : GameTest
    {
        private Programme programme;
        private string programmeId = "ua-uk-math";

        /// <summary>What start-up does first: the remote config gives the programme list.</summary>
        private Programme Programmes() => programme = ServerProgramme(programmeId);

        /// <summary>
        /// Grade 1 of the programme as the download leaves it in the "content" library: two buildings,
        /// the first with a lesson, an assessment, one major upgrade (character, animal, minor upgrade);
        /// the demo grade, the guide and the reward fruit as start-up fetches them; then any more files given.
        /// </summary>
        private void WriteGradeContent(params (string Path, string Json)[] more)
        {
            FetchDemoPackages(Programmes());
            var content = Path.Combine(RemoteContentService.GetContentExtractedPath(programme), "content");
            void Write(string path, string json)
            {
                var file = Path.Combine(content, path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, json);
            }
            Write("grades/grade-g1.json", "{\"GradeId\":\"grade-g1\",\"BuildingReferences\":[\"math-g1-building-1\",\"math-g1-building-2\"]}");
            Write("buildings/math-g1-building-1.json", "{\"BuildingId\":\"math-g1-building-1\",\"LessonReferences\":[\"math-g1-b1-lesson-1\",\"math-g1-b1-lesson-2\"]}");
            Write("buildings/math-g1-building-2.json", "{\"BuildingId\":\"math-g1-building-2\",\"LessonReferences\":[\"math-g1-b2-lesson-1\"]}");
            Write("lessons/math-g1-b1-lesson-1.json", "{\"LessonId\":\"math-g1-b1-lesson-1\",\"LessonType\":\"Lesson\",\"Configuration\":[{\"ExerciseId\":\"math-g1-ex-1\"},{\"ExerciseId\":\"math-g1-ex-2\",\"IsOptional\":true}]}");
            Write("lessons/math-g1-b1-lesson-2.json", "{\"LessonId\":\"math-g1-b1-lesson-2\",\"LessonType\":\"Assessment\",\"Configuration\":[{\"ExerciseId\":\"math-g1-ex-3\"}]}");
            Write("upgrades/upgrades-math-g1-building-1.json", "{\"BuildingId\":\"math-g1-building-1\",\"MajorUpgradeReferences\":[\"math-g1-b1-major-1\",\"math-g1-b1-major-2\"]}");
            Write("upgrades/majorupgrades/math-g1-b1-major-1.json", "{\"MajorUpgradeId\":\"math-g1-b1-major-1\",\"CharacterId\":\"character-1\",\"AnimalId\":\"animal-1\",\"MinorUpgradeReferences\":[\"math-g1-b1-minor-1\"]}");
            Write("upgrades/majorupgrades/math-g1-b1-major-2.json", "{\"MajorUpgradeId\":\"math-g1-b1-major-2\",\"MinorUpgradeReferences\":[]}");
            Write("upgrades/minorupgrades/math-g1-b1-minor-1.json", "{\"MinorUpgradeId\":\"math-g1-b1-minor-1\",\"Label\":\"Swing\"}");
            Write("upgrades/characters/character-1.json", "{\"CharacterId\":\"character-1\",\"MajorUpgradeId\":\"math-g1-b1-major-1\",\"Position\":[0,0,0],\"Rotation\":[0,0,0]}");
            Write("upgrades/animals/animal-1.json", "{\"CharacterId\":\"animal-1\",\"Position\":[0,0,0],\"Rotation\":[0,0,0]}");
            Write("imagecollection/gradebackgroundscollection.json", "[]");
            Write("imagecollection/characterscollection.json", "[]");
            Write("imagecollection/minorupgradescollection.json", "[]");
            // A major upgrade's card is its picture, from the content's image collection.
            Write("imagecollection/majorupgradescollection.json", "[{\"MajorUpgradeId\":\"math-g1-b1-major-1\",\"ImageReference\":{\"hash\":\"stage-1\",\"ext\":\".png\"}}]");
            Write("imagecollection/exercisescollection.json", "[]");
            Write("backgrounds/backgrounds-grade-g1.json", "{\"GradeId\":\"grade-g1\",\"Backgrounds\":[{\"Location\":\"Sky\",\"ImageReference\":\"sky\"}," +
                "{\"Location\":\"Backgrounds\",\"ImageReference\":\"hills\"},{\"Location\":\"Clouds\",\"ImageReference\":\"clouds\"},{\"Location\":\"Foregrounds\",\"ImageReference\":\"grass\"}]," +
                "\"Foregrounds\":[{\"Location\":\"ExtendedForegroundStart\"},{\"Location\":\"ExtendedForegroundEnd\"},{\"Location\":\"RoadStart\"},{\"Location\":\"RoadMid\"},{\"Location\":\"RoadEnd\"}]}");
            Write("exercises/math-g1-ex-1.json", "{\"ExerciseType\":\"OrderedExercise\",\"ExerciseId\":\"math-g1-ex-1\",\"Interactions\":[{},{},{},{},{}]}");
            File.WriteAllBytes(Path.Combine(RemoteContentService.GetContentExtractedPath(programme), "images", "stage-1.png"), new byte[] { 1, 2, 3 });
            Directory.CreateDirectory(Path.Combine(RemoteContentService.GetContentExtractedPath(programme), "audio"));
            foreach (var (path, json) in more)
                Write(path, json);
            Project.Resolve<IRemoteContentService>().LoadProgrammeContent(programme);
        }

        /// <summary>What start-up and the profile picker do: programme list, users loaded, a learner in grade 1 logged in.</summary>
        private Guid LogInLearner(params (string Path, string Json)[] more)
        {
            WriteGradeContent(more);
            return SignInLearner(programme);
        }

        // D6
        [Fact]
        public void GradeContentIsBuiltIntoLinkedGradesBuildingsLessonsAndUpgrades()
        {
            WriteGradeContent();
            var grades = Project.Resolve<IGradeDataProvider>();

            var grade = grades.Grades.Single(g => g.GradeId == "grade-g1");
            Assert.Equal("grade-g0", grades.DemoGrade.GradeId);
            Assert.Equal(new[] { "math-g1-building-1", "math-g1-building-2" }, grade.Buildings.Select(b => b.BuildingId));
            var first = grades.BuildingsById["math-g1-building-1"];
            Assert.Same(grade.Buildings[1], first.NextBuilding);
            Assert.Same(grade, first.Grade);

            // Lessons chain across the buildings of a grade; a missing lesson marks its building incomplete.
            var lesson = grades.LessonsByLessonId["math-g1-b1-lesson-1"];
            Assert.Same(grades.LessonsByLessonId["math-g1-b1-lesson-2"], lesson.NextLesson);
            Assert.True(lesson.NextLesson.IsAssessment);
            Assert.Same(lesson, grades.LessonByExerciseId("math-g1-ex-2"));
            Assert.True(first.ContentComplete);
            Assert.False(grades.BuildingsById["math-g1-building-2"].ContentComplete);

            var major = first.MajorUpgrades[0];
            Assert.Equal(2, first.MajorUpgrades.Count);
            Assert.Equal("Swing", major.MinorUpgrades.Single().Label);
            Assert.Same(major, major.MinorUpgrades[0].MajorUpgrade);
            Assert.Equal("character-1", major.Character.CharacterId);
            Assert.Equal("animal-1", major.Animal.CharacterId);
        }

        // D9
        [Fact]
        public void ScoreGivesPointsAndStarsAndKeepsTheBestStars()
        {
            LogInLearner();
            var score = Project.Resolve<IScoreService>();
            var users = Project.Resolve<IUserService>();
            Await(users.SetPlayerCurrentBuilding("math-g1-building-1"));

            // Five interactions, one mistake: 3 stars; two mistakes: 2 stars. An assessment with two mistakes: 1.
            Assert.Equal(400, score.UpdateMinigameProgression("math-g1-ex-1", "math-g1-building-1", null, 5, 0, false).Score);
            Assert.Equal(2, score.UpdateMinigameProgression("math-g1-ex-1", "math-g1-building-1", null, 5, 2, false).Stars);
            Assert.Equal(1, score.UpdateMinigameProgression("math-g1-ex-1", "math-g1-building-1", null, 5, 2, true).Stars);
            Assert.Equal(3, score.QueuedMinigameProgression.Count);

            score.UpdateStars("math-g1-ex-1", 2);
            score.UpdateStars("math-g1-ex-1", 1);
            Assert.Equal(2, score.GetStarsWonInExercise("math-g1-ex-1"));
            score.UpdateStars("math-g1-ex-1", 1, true);
            Assert.Equal(1, score.GetStarsWonInExercise("math-g1-ex-1"));

            // The current stage runs to the first unfinished assessment; optional exercises give no points.
            var stage = score.GetCurrentStageLessons();
            Assert.Equal(new[] { "math-g1-b1-lesson-1", "math-g1-b1-lesson-2" }, stage.Select(l => l.LessonId));
            Assert.Equal(400, score.GetTotalPointsCurrentStage(stage));
        }

        // D10
        [Fact]
        public void PlaySessionStartsIsKeptOverAPauseAndEndsWithItsDuration()
        {
            LogInLearner();
            var events = Project.Resolve<IEventDispatcher>();
            var sessions = Project.Resolve<PlaySessionController>();
            Await(sessions.Initialize());
            PlaySessionEndedEvent ended = null;
            events.AddEventListener<PlaySessionEndedEvent>(e => ended = e);

            var profile = Project.Resolve<IUserService>().Profile;
            events.DispatchEvent(new StartPlaySessionEvent { At = DateTime.Now.AddMinutes(-5), UserProfileData = profile, ProgrammeId = "ua-uk-math" });
            Assert.True(sessions.PlaySessionInProgress);
            Assert.Equal(profile.PlayerGuid.Value, sessions.CurrentPlaySession.PlayerGuid);

            // Going to the background keeps the session where a killed app finds it on the next start.
            Application.SimulatePause(true);
            Assert.True(PlayerPrefs.HasKey("QueuedEndedPlaySession"));
            Application.SimulatePause(false);

            events.DispatchEvent(new EndPlaySessionEvent { At = DateTime.Now });
            Assert.False(sessions.PlaySessionInProgress);
            Assert.Equal("ua-uk-math", ended.PlaySessionModel.ProgrammeId);
            Assert.True(ended.PlaySessionModel.Duration >= TimeSpan.FromMinutes(4));

            // A session left by a killed app is sent on the next start, once.
            ended = null;
            Await(sessions.DispatchPersistedEvents());
            Assert.NotNull(ended);
            Assert.False(PlayerPrefs.HasKey("QueuedEndedPlaySession"));
        }

        // D10
        [Fact]
        public void PlaySessionRestoredOnRegainingFocusIsNotSentAgainOnTheNextStart()
        {
            LogInLearner();
            var events = Project.Resolve<IEventDispatcher>();
            var sessions = Project.Resolve<PlaySessionController>();
            Await(sessions.Initialize());
            var ended = new System.Collections.Generic.List<PlaySessionEndedEvent>();
            events.AddEventListener<PlaySessionEndedEvent>(e => ended.Add(e));

            events.DispatchEvent(new StartPlaySessionEvent { At = DateTime.Now, UserProfileData = Project.Resolve<IUserService>().Profile, ProgrammeId = "ua-uk-math" });
            Application.SimulateFocus(false);
            Application.SimulateFocus(true);
            Assert.True(sessions.PlaySessionInProgress);
            events.DispatchEvent(new EndPlaySessionEvent { At = DateTime.Now });

            Await(sessions.DispatchPersistedEvents());
            Assert.Single(ended);
        }

        // D7
        [Fact]
        public void UpgradeInfoLinksUpgradesToProgressAndGivesTheCurrentAndNextOnes()
        {
            LogInLearner();
            Await(Project.Resolve<IUserService>().SetPlayerCurrentBuilding("math-g1-building-1"));
            var upgrades = Project.Resolve<UpgradeInfoProvider>();

            upgrades.ConnectUpgradesConfigWithProgress();
            Assert.Equal("math-g1-b1-major-1", upgrades.GetCurrentMajorUpgrade().MajorUpgradeId);
            Assert.Equal("math-g1-b1-major-2", upgrades.GetNextMajorUpgrade().MajorUpgradeId);
            Assert.Equal("math-g1-b1-minor-1", upgrades.GetLockedMinorUpgradesForCurrentBuildingStage().Single().MinorUpgradeId);
            Assert.Equal("math-g1-b1-major-1", upgrades.GetMajorUpgradeFromMinorUpgradeId("math-g1-b1-minor-1").MajorUpgradeId);
            Assert.Equal("math-g1-b1-major-1", upgrades.GetCharacterIntroduction(1, 0).MajorUpgradeId);
            Assert.Null(upgrades.GetCharacterIntroduction(1, 1));
        }

        // D12
        [Fact]
        public void EndOfYearCelebrationShowsTheLearnersDiplomaAndClosesOnTheButton()
        {
            LogInLearner();
            var closed = 0;
            Project.Resolve<IEventDispatcher>().AddEventListener<CelebrationClosedEvent>(_ => closed++);
            // The learner has completed the grade: the gameworld awards the diploma, whose button opens the celebration.
            Project.Resolve<IUserService>().Progress.Grades["grade-g1"].IsCompleted = true;
            LoadGameworld(programme.Gameworld);
            var diploma = SceneContainer(programme.Gameworld).Resolve<MelvoRio.CantWaitToLearn.HUD.HUDView>().DiplomaButton;
            Assert.True(RunUntil(() => diploma.gameObject.activeInHierarchy, 600));
            Tap(diploma);
            Assert.True(RunUntil(() => IsLoaded("Celebration"), 600));
            Frames(3);
            Assert.Equal("Mia", GameObject.Find("PlayerNameTextField").GetComponent<TMP_Text>().text);
            Assert.Matches("^" + programme.Label + " .* 1$", GameObject.Find("ProgrammeAndGradeTextField").GetComponent<TMP_Text>().text);

            Field<Button>(UnityEngine.Object.FindObjectOfType<CelebrationView>(), "closeButton").onClick.Invoke();
            Assert.True(RunUntil(() => !IsLoaded("Celebration"), 60));
            Assert.Equal(1, closed);
        }

        // D5
        [Fact]
        public void GradeSelectionIsCancelledAtTheDownloadOrConfirmedWithTheLearnerEnrolled()
        {
            var id = LogInLearner();
            var reading = Project.Resolve<ProgrammeLibrary>().GetProgrammeById("ua-uk-reading");
            var refresh = Project.Resolve<IRemoteContentService>().RefreshRemoteContentStatus(reading);
            Assert.True(RunUntil(() => refresh.IsCompleted, 600));
            var selection = Project.Resolve<GradeSelectionView>();
            var downloads = Project.Resolve<DownloadableContentView>();

            // In the gameworld the learner switches to reading, where they are not enrolled: the caregiver passes the
            // lock and picks grade 1, whose content is not on the device, so its download is offered.
            void Choose(Func<DownloadableContentView, Button> atDownload)
            {
                LoadGameworld(programme.Gameworld);
                PassGameworldLock(programme.Gameworld, hud => hud.SwitchProgrammeButton);
                Assert.True(RunUntil(() => selection.gameObject.activeInHierarchy, 600));
                Frames(1);
                var grades = selection.GetComponentsInChildren<ProgrammeGradeSelectionView>().Single(g => g.ProgrammeContentStatus.Programme == reading);
                Tap(Field<Toggle>(grades.GradeToggles.First(t => t.ChunkStatus.Chunk.GradeId == "grade-g1"), "toggle"));
                Tap(Field<ButtonView>(selection, "confirmButton").Button);
                Assert.True(RunUntil(() => downloads.DownloadConfirmationPanel.activeInHierarchy, 600));
                Frames(1);
                Tap(atDownload(downloads));
                Assert.True(RunUntil(() => !selection.gameObject.activeInHierarchy && !downloads.DownloadConfirmationPanel.activeInHierarchy, 600));
            }

            Choose(view => view.CancelButton);
            var progress = Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(reading));
            Assert.False(Await(progress.HasProgressForUser(id)));

            Choose(view => view.StartDownloadButton);
            Assert.True(RunUntil(() => Project.Resolve<ProgrammeLibrary>().CurrentProgramme == reading, 30000));
            Assert.Equal(1, Await(progress.GetCurrentUserGradeIndex(id)));
            Assert.False(Project.Resolve<IRemoteContentService>().GradeNeedsDownload(reading, "grade-g1"));
        }

        private static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
                if (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo field)
                    return (T)field.GetValue(owner);
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        // D4
        [Fact]
        public void CaregiverDashboardShowsTheLearnerAndChangesGradeOnlyWhenItsContentIsDownloaded()
        {
            // Start-up starts tracking before Mia logs in, so her play session runs.
            Await(Project.Resolve<PlaySessionController>().Initialize());
            var mia = LogInLearner();
            var id = NewLearner(programme, "Ben");
            var refresh = Project.Resolve<IRemoteContentService>().RefreshRemoteContentStatus(programme);
            Assert.True(RunUntil(() => refresh.IsCompleted, 600));
            // From Mia's gameworld the caregiver opens the menu behind the lock, picks Ben and edits his account: his dashboard opens.
            LoadGameworld(programme.Gameworld);
            PassGameworldLock(programme.Gameworld, hud => hud.CaregiverButton);
            AccountButton account = null;
            Assert.True(RunUntil(() => (account = UnityEngine.Object.FindObjectsOfType<AccountButton>().FirstOrDefault(b => b.Guid == id)) != null, 600));
            // Mia stays logged in until a tile is tapped.
            Frames(30);
            var users = Project.Resolve<IUserService>();
            Assert.Equal(mia, users.Profile.PlayerGuid.Value);
            Tap(Field<Toggle>(account, "selectUserToggle"));
            Assert.True(RunUntil(() => users.Profile.PlayerGuid.Value == id, 600));
            Tap(Field<Button>(account, "editButton"));
            var view = SceneContainer("CaregiverMenu").Resolve<UserDashboardView>();
            var downloads = Project.Resolve<DownloadableContentView>();
            var progress = Await(Project.Resolve<ProgressProvider>().GetProgressForProgramme(programme));

            Assert.True(RunUntil(() => Field<TMP_Text>(view, "nameText").text == "Ben", 600));
            Assert.Equal("0h 0m", Field<TMP_Text>(view, "timePlayedText").text);
            // The dashboard sets itself up in the frame after it shows, as a caregiver could not tap before.
            Frames(1);

            // Grade 2's content is not on the device: cancelling its download keeps grade 1.
            Assert.True(Project.Resolve<IRemoteContentService>().GradeNeedsDownload(programme, "grade-g2"));
            Tap(view.GradeButtons[1]);
            Assert.True(RunUntil(() => downloads.DownloadConfirmationPanel.activeInHierarchy, 600));
            downloads.CancelButton.onClick.Invoke();
            Frames(30);
            Assert.Equal(1, Await(progress.GetCurrentUserGradeIndex(id)));

            Tap(view.GradeButtons[1]);
            Assert.True(RunUntil(() => downloads.DownloadConfirmationPanel.activeInHierarchy, 600));
            Frames(1);
            downloads.StartDownloadButton.onClick.Invoke();
            Assert.True(RunUntil(() => Await(progress.GetCurrentUserGradeIndex(id)) == 2));
            // Mia keeps her own progress and grade.
            Assert.Equal(1, Await(progress.GetCurrentUserGradeIndex(mia)));
            Assert.Empty(LoggedExceptions);
        }

        // D13: nothing in the game binds the provider yet, so the test makes it through the project container.
        [Fact]
        public void CharacterProfilesAreReadFromTheContentByTheirId()
        {
            WriteGradeContent();
            var characters = Path.Combine(RemoteContentService.GetContentExtractedPath(programme), "content", "characters");
            Directory.CreateDirectory(characters);
            File.WriteAllText(Path.Combine(characters, "teacher.json"), "{\"CharacterId\":\"teacher\",\"CharacterName\":\"Ms Lee\"}");
            var profiles = Project.Instantiate<CharacterProfileProvider>();

            Assert.Equal("Ms Lee", profiles.GetCharacterProfile("teacher").CharacterName);
            Assert.Null(profiles.GetCharacterProfile("nobody"));
        }

        /// <summary>Mia has opened her first building and played its first lesson's exercise, as its end leaves her
        /// progress: the stage's points earn a minor upgrade, the gameworld's gift for it.</summary>
        private MelvoRio.CantWaitToLearn.User.Models.BuildingProgress PlayFirstLesson()
        {
            var users = Project.Resolve<IUserService>();
            Await(users.SetUserOnboardedId("cutscene-onboarding-002"));
            var building = users.Progress.Grades["grade-g1"].Buildings["math-g1-building-1"];
            building.IsLocked = building.IsUnlockable = false;
            building.Lessons["math-g1-b1-lesson-1"].Games["math-g1-ex-1"].CurrentProgress = 400;
            return building;
        }

        /// <summary>A finger goes down on the scene's page swiper, moves past its threshold and on to <paramref name="to"/>, and lifts.</summary>
        private static void Swipe(Zenject.DiContainer scene, float from, float to)
        {
            var swiper = ((Component)scene.Resolve<IPageSwiper>()).gameObject;
            var finger = new PointerEventData(EventSystem.current) { pressPosition = new Vector2(from, 300), position = new Vector2(from + Math.Sign(to - from) * 30, 300) };
            Input.Press(KeyCode.Mouse0);
            Frames(1);
            ExecuteEvents.Execute(swiper, finger, ExecuteEvents.dragHandler);
            finger.position = new Vector2(to, 300);
            ExecuteEvents.Execute(swiper, finger, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(swiper, finger, ExecuteEvents.endDragHandler);
            Input.Release(KeyCode.Mouse0);
        }

        /// <summary>The gift shows in the gameworld's showcase and is tapped open.</summary>
        private static void OpenGift(Zenject.DiContainer scene)
        {
            var showcase = scene.Resolve<RewardShowcaseView>().transform;
            Transform gift = null;
            Assert.True(RunUntil(() => (gift = showcase.Find("rewardIconShow")) != null && gift.GetComponent<Button>().interactable, 600), "no gift to open");
            Tap(gift);
        }

        /// <summary>The minor gift's options show; the first, once it takes taps, is tapped. Gives its name.</summary>
        private static string ChooseMinorUpgrade(Zenject.DiContainer scene)
        {
            var options = scene.Resolve<MinorUpgradeOptionsView>().transform;
            Button option = null;
            Assert.True(RunUntil(() => options.gameObject.activeInHierarchy && options.childCount > 0
                && (option = options.GetChild(0).GetComponent<Button>()).interactable, 1200), "no options shown");
            var name = option.name;
            Tap(option);
            return name;
        }

        // D2, D8
        [Fact]
        public void MathGameworldEntersTheTappedBuildingWhoseLessonsPageLaunchesTheTappedExercise()
        {
            LogInLearner();
            var building = PlayFirstLesson();
            var world = LoadGameworld(programme.Gameworld);
            var users = Project.Resolve<IUserService>();
            // With no current building the first unlocked one (or the first) becomes current; one segment per building.
            Assert.Equal("math-g1-building-1", users.Progress.PlayerCurrentBuilding.Value);
            Assert.Equal(new[] { "math-g1-building-1", "math-g1-building-2" }, world.SegmentViews.Select(s => s.Id));

            // The lesson's gift opens to the stage's minor upgrades; the one tapped goes to its place in the building and
            // is saved, and shows there when Mia comes back to the gameworld.
            var scene = SceneContainer(programme.Gameworld);
            OpenGift(scene);
            Assert.Equal("math-g1-b1-minor-1", ChooseMinorUpgrade(scene));
            GameObject Place(GameworldView gameworld) => ((MelvoRio.CantWaitToLearn.Gameworld.Math.GameworldBuildingView)gameworld.SegmentViews[0]).minorUpgradesInBuilding[0];
            Assert.True(RunUntil(() => Place(world).activeSelf && !building.MinorUpgrades["math-g1-b1-minor-1"].IsLocked), "the upgrade was not placed");
            world = LoadGameworld(programme.Gameworld);
            Assert.Equal("math-g1-b1-minor-1", Place(world).name);
            Assert.True(Place(world).activeSelf);

            EnterBuilding(world);
            Frames(30);
            var lessons = SceneContainer("GamesPerBuilding");
            var lessonsPage = lessons.Resolve<IGamesPerBuildingView>();
            var buttons = lessonsPage.GetAllGameButtons();
            Assert.Equal(new[] { "math-g1-ex-1", "math-g1-ex-2", "math-g1-ex-3" }, buttons.Select(b => b.exerciseId));
            // The first building has no earlier assessment to pass: all its lessons are open.
            Assert.All(buttons, b => Assert.False(b.IsLocked()));

            // A swipe left turns to the assessment's page, and a dot to its own page; each time the content comes to rest
            // on the page it moved to. The first dot brings back the first lesson, whose exercise is launched.
            var swiper = lessons.Resolve<IPageSwiper>();
            var content = Field<RectTransform>(lessonsPage, "content");
            var dots = Field<RectTransform>(lessonsPage, "dotContent");
            bool ShowsPage(int page) => swiper.CurrentPage == page && Math.Abs(content.localPosition.x + content.GetChild(page).localPosition.x) < 1;
            Swipe(lessons, 1300, 300);
            Assert.True(RunUntil(() => ShowsPage(1), 600), "the swipe did not show the assessment's page");
            foreach (var page in new[] { 0, 1, 0 })
            {
                Tap(dots.GetChild(page));
                Assert.True(RunUntil(() => ShowsPage(page), 600), "dot " + page + " did not show its page");
            }

            Tap(buttons[0]);
            Assert.True(RunUntil(() => IsLoaded("Exercise"), 600));
        }

        // D3
        [Fact]
        public void ReadingGameworldShowsTheGradesBuildingsAndEntersOne()
        {
            programmeId = "ua-uk-reading";
            LogInLearner();
            var building = PlayFirstLesson();
            var world = LoadGameworld(programme.Gameworld);
            Assert.IsType<MelvoRio.CantWaitToLearn.Gameworld.Reading.GameworldReadingController>(UnityEngine.Object.FindObjectOfType<GameworldController>());
            Assert.Equal(new[] { "math-g1-building-1", "math-g1-building-2" }, world.SegmentViews.Select(s => s.Id));

            // The lesson's gift opens to the stage's minor upgrades as cards; the one tapped goes to its stage's stack and
            // is saved.
            var scene = SceneContainer(programme.Gameworld);
            OpenGift(scene);
            Assert.Equal("math-g1-b1-minor-1", ChooseMinorUpgrade(scene));
            var stack = scene.Resolve<CardRewardView>().Stacks[0];
            Assert.True(RunUntil(() => stack.ContainsCard("math-g1-b1-minor-1") && !building.MinorUpgrades["math-g1-b1-minor-1"].IsLocked), "the card was not given");
            EnterBuilding(world);
            Assert.Empty(LoggedExceptions);
        }

        /// <summary>A cutscene of the grade's content: its type and pages, each told by the teacher.</summary>
        private void WriteCutscene(string type, params string[] pages)
        {
            WriteGradeContent();
            var cutscenes = Path.Combine(RemoteContentService.GetContentExtractedPath(programme), "content", "cutscenes");
            Directory.CreateDirectory(cutscenes);
            File.WriteAllText(Path.Combine(cutscenes, "cutscene-test.json"), "{\"Type\":\"" + type + "\",\"CutsceneId\":\"cutscene-test\",\"Pages\":["
                + string.Join(",", pages.Select(page => "{\"Character\":{\"CharacterId\":\"teacher\",\"CharacterName\":\"Ms Lee\"}," + page + "}")) + "]}");
        }

        // D11
        [Fact]
        public void OnboardingCutsceneShowsItsPagesAndReportsStartAndCompletion()
        {
            WriteCutscene("Onboarding", "\"SpeechText\":\"Hello {0}\",\"ActionText\":\"Tap\"");
            var view = Project.Resolve<NarrativeCutsceneView>();
            var page = Field<OnboardingCutscenePageView>(view, "onboardingPage");

            var events = new System.Collections.Generic.List<OnboardingEventState>();
            Project.Resolve<IEventDispatcher>().AddEventListener<OnboardingEvent>(e => events.Add(e.State));
            var completed = false;
            Project.Resolve<IEventDispatcher>().DispatchEvent(new CutsceneEvent("cutscene-test", () => completed = true));
            Assert.True(view.Canvas.enabled);
            Assert.True(RunUntil(() => page.State == PageState.Visible, 600));
            Assert.Equal("Ms Lee", Field<TMP_Text>(page, "heroNameText").text);

            // A tap on the shade hides the last page, fades out and completes.
            Tap(view.Shade);
            Assert.True(RunUntil(() => completed, 600));
            Assert.False(view.Canvas.enabled);
            Assert.Equal(new[] { OnboardingEventState.Started, OnboardingEventState.Completed }, events);

            // A cutscene missing from the content is skipped as completed.
            completed = false;
            Project.Resolve<IEventDispatcher>().DispatchEvent(new CutsceneEvent("cutscene-missing", () => completed = true));
            Assert.True(completed);
        }

        // D11: a default cutscene shows each page on its teacher's side of the screen.
        [Fact]
        public void DefaultCutsceneIsTappedThroughItsPagesToCompletionOrCancelledByTheBackButton()
        {
            var sides = new[] { "Left", "Right", "Left" };
            WriteCutscene("Default", sides.Select(side => "\"CharacterPosition\":\"" + side + "\",\"SpeechText\":\"Look, " + side + "\"").ToArray());
            var view = Project.Resolve<NarrativeCutsceneView>();
            var events = Project.Resolve<IEventDispatcher>();
            bool completed = false, cancelled = false;

            // Each page, once shown, is tapped away; after the last the cutscene completes.
            events.DispatchEvent(new CutsceneEvent("cutscene-test", () => completed = true, () => cancelled = true));
            foreach (var side in sides)
            {
                var page = Field<BaseCutscenePageView>(view, "page" + side);
                Assert.True(RunUntil(() => view.CurrentPage == page && page.State == PageState.Visible, 600), "no page on the " + side);
                Assert.Equal("Look, " + side, Field<TMP_Text>(page, "speechText").text);
                Tap(view.Shade);
            }
            Assert.True(RunUntil(() => completed, 600));
            Assert.False(cancelled);
            Assert.False(view.Canvas.enabled);

            // Played again, the back button cancels it.
            completed = false;
            events.DispatchEvent(new CutsceneEvent("cutscene-test", () => completed = true, () => cancelled = true));
            Assert.True(RunUntil(() => view.CurrentPage.State == PageState.Visible, 600));
            Tap(view.BackButton);
            Assert.True(RunUntil(() => cancelled, 600));
            Assert.False(completed);
            Assert.False(view.Canvas.enabled);
        }

        // D11: the back button tapped while the first cutscene fades in, before any page shows, cancels it.
        [Fact]
        public void CutsceneIsCancelledByTheBackButtonBeforeItsFirstPageShows()
        {
            WriteCutscene("Default", "\"CharacterPosition\":\"Left\",\"SpeechText\":\"Look\"");
            var view = Project.Resolve<NarrativeCutsceneView>();
            bool completed = false, cancelled = false;
            Project.Resolve<IEventDispatcher>().DispatchEvent(new CutsceneEvent("cutscene-test", () => completed = true, () => cancelled = true));
            Tap(view.BackButton);
            Assert.True(RunUntil(() => cancelled, 600));
            Assert.False(completed);
            Assert.False(view.Canvas.enabled);
        }

        private static void SetField(object owner, string name, object value)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
                if (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) is FieldInfo field)
                {
                    field.SetValue(owner, value);
                    return;
                }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        // D1: the overworld's provider makes an empty config (nothing in the game loads one), so the test gives the map its neighborhoods through it.
        [Fact]
        public void OverworldMapShowsTheConfiguredNeighborhoodsLocksByDependencyAndEntersAnUnlockedOne()
        {
            LogInLearner();
            NeighborhoodConfig Neighborhood(string id, params string[] dependsOn) => new NeighborhoodConfig
            {
                NeighborhoodId = id, OverworldZone = new OverworldZoneReference { ZoneId = id }, OverworldCharacter = new CharacterProfile { CharacterId = "character-1" },
                LayoutType = new NeighborhoodLayoutReference { LayoutId = "town" },
                DependsOnNeighborhoods = dependsOn.Select(d => new NeighborhoodReference { NeighborhoodId = d }).ToList(),
            };
            var park = Neighborhood("park");
            park.ExerciseLocations.Add(new ExerciseLocationConfig { AssignedPoiId = "poi-1", AssignedExercise = new ExerciseReference { ExerciseId = "math-g1-ex-1" } });
            Project.Resolve<OverworldConfigProvider>().GetConfig().Neighborhoods.AddRange(new[] { park, Neighborhood("harbour", "park") });
            // Scene data: the map's zones (a button and a border each) in its scroll content, the installer's asset lists, a layout prefab.
            var buttons = new System.Collections.Generic.Dictionary<string, NeighborhoodButtonView>();
            UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> built = (scene, _) =>
            {
                if (scene.name != "GameworldMath") return;
                var map = SceneContainer("GameworldMath").Resolve<OverworldMapView>();
                var scroll = Field<ScrollRect>(map, "mapScroll");
                scroll.viewport = (RectTransform)scroll.transform;
                scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
                scroll.content.SetParent(scroll.viewport, false);
                var zoneType = typeof(OverworldMapView).GetNestedType("NeighborhoodZone", BindingFlags.NonPublic);
                var zones = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(zoneType));
                foreach (var id in new[] { "park", "harbour" })
                {
                    var buttonObject = new GameObject(id, typeof(RectTransform));
                    buttonObject.SetActive(false);
                    buttons[id] = buttonObject.AddComponent<NeighborhoodButtonView>();
                    Placeholders.Fill(buttons[id]);
                    buttonObject.transform.SetParent(scroll.content, false);
                    buttonObject.SetActive(true);
                    var zone = Activator.CreateInstance(zoneType);
                    zoneType.GetField("zoneId").SetValue(zone, id);
                    zoneType.GetField("button").SetValue(zone, buttons[id]);
                    zoneType.GetField("border").SetValue(zone, new GameObject("Border").AddComponent<NeighborhoodBorderView>());
                    zones.Add(zone);
                }
                SetField(map, "neighborhoodZones", zones);
                var installer = UnityEngine.Object.FindObjectOfType<OverworldInstaller>(true);
                Field<OverworldMapAssetsConfig>(installer, "overworldMapAssetsConfig").mapAssets = new System.Collections.Generic.List<OverworldMapAssetsConfig.OverworldMapAssets>();
                var layout = new GameObject("TownLayout");
                layout.SetActive(false);
                var layoutView = layout.AddComponent<NeighborhoodLayoutView>();
                SetField(layoutView, "layoutType", "town");
                SetField(layoutView, "movementBoundsMesh", layout.AddComponent<MeshRenderer>());
                var assets = Field<NeighborhoodAssetsConfig>(installer, "neighborhoodAssetsConfig");
                SetField(assets, "layouts", new System.Collections.Generic.List<NeighborhoodLayoutView> { layoutView });
                SetField(assets, "situations", new System.Collections.Generic.List<SituationView>());
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += built;
            LoadGameworld(programme.Gameworld);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= built;
            var state = SceneContainer("GameworldMath").Resolve<OverworldNavigationState>();
            var map = SceneContainer("GameworldMath").Resolve<OverworldMapView>();

            // No stars yet: the park is open and new (0 of 3 stars); the harbour waits for the park to be completed.
            Assert.True(map.gameObject.activeSelf);
            Assert.Equal("park", buttons["park"].NeighborhoodId);
            Assert.True(Field<GameObject>(buttons["park"], "newIcon").activeSelf);
            Assert.Equal("0/3", buttons["park"].StarsCountText.text);
            Assert.True(Field<GameObject>(buttons["harbour"], "lockedState").activeSelf);

            // A locked neighborhood is not entered; an unlocked one is, and the map gives way to it.
            buttons["harbour"].Button.onClick.Invoke();
            Frames(5);
            Assert.Null(state.CurrentNeighborhood.Value);
            buttons["park"].Button.onClick.Invoke();
            Assert.True(RunUntil(() => state.CurrentViewState.Value == OverworldNavigationState.ViewState.Neighborhood && state.IsInputUnlocked.Value, 600));
            Assert.Equal("park", state.CurrentNeighborhood.Value);
            Assert.False(map.gameObject.activeSelf);
            Assert.True(SceneContainer("GameworldMath").Resolve<NeighborhoodView>().gameObject.activeSelf);
        }

        // D14
        [Fact]
        public void MajorUpgradeGiftOpensToItsCardInAStackThatOpensAndClosesOnTap()
        {
            LogInLearner();
            // The building's assessment is passed and the next building can be opened: the building's next stage is earned.
            var buildings = Project.Resolve<IUserService>().Progress.Grades["grade-g1"].Buildings;
            buildings["math-g1-building-1"].Lessons["math-g1-b1-lesson-2"].Games["math-g1-ex-3"].IsCompleted = true;
            buildings["math-g1-building-2"].IsUnlockable = true;
            LoadGameworld(programme.Gameworld);
            var scene = SceneContainer("GameworldMath");
            var controller = scene.Resolve<CardRewardController>();
            var view = scene.Resolve<CardRewardView>();

            // The stage's gift shows; tapped, it opens to the upgrade, and a tap on that takes the first stage's picture to
            // a stack and gives the next stage.
            OpenGift(scene);
            var upgrade = scene.Resolve<MajorUpgradeMathView>().UpgradeButton;
            Assert.True(RunUntil(() => upgrade.transform.localScale.x < 1, 600), "the gift did not open to the upgrade popping in");
            Tap(upgrade);
            Assert.True(RunUntil(() => !buildings["math-g1-building-1"].MajorUpgrades["math-g1-b1-major-2"].IsLocked, 1200), "the next stage was not given");

            var stack = view.Stacks.Single();
            Assert.Equal("math-g1-b1-major-1", stack.Cards.Single().data.name);
            Assert.NotNull(Field<Image>(stack.Cards[0], "image").sprite);
            int opened = 0, closed = 0;
            controller.OnOpenedStack.Subscribe(_ => opened++);
            controller.OnClosedStack.Subscribe(_ => closed++);

            // Tapping the stack spreads its cards out; the cancel button gathers them back.
            Tap(stack);
            Assert.True(RunUntil(() => view.CancelCardsButton.gameObject.activeSelf, 600));
            Assert.Equal(1, opened);
            Assert.Same(view.cards, stack.Cards[0].transform.parent);
            Tap(view.CancelCardsButton);
            Assert.True(RunUntil(() => !view.CancelCardsButton.gameObject.activeSelf, 600));
            Assert.Equal(1, closed);
            Assert.Same(stack.transform, stack.Cards[0].transform.parent);
            Assert.Empty(LoggedExceptions);
        }

        // D14: a gameworld that loads on the next building, which has no card yet, is swiped back to the farm: the
        // farm's stack, filled from the pool on the page change, opens once on a tap and closes.
        [Fact]
        public void FarmStackOpensAndClosesOnTapAfterSwipingBackFromTheNextBuilding()
        {
            // The next building has one stage, so no card.
            LogInLearner(("upgrades/upgrades-math-g1-building-2.json", "{\"BuildingId\":\"math-g1-building-2\",\"MajorUpgradeReferences\":[\"math-g1-b2-major-1\"]}"),
                ("upgrades/majorupgrades/math-g1-b2-major-1.json", "{\"MajorUpgradeId\":\"math-g1-b2-major-1\",\"MinorUpgradeReferences\":[]}"));
            var users = Project.Resolve<IUserService>();
            var buildings = users.Progress.Grades["grade-g1"].Buildings;
            buildings["math-g1-building-1"].MajorUpgrades["math-g1-b1-major-2"].IsLocked = false;
            buildings["math-g1-building-2"].IsLocked = false;
            Await(users.SetPlayerCurrentBuilding("math-g1-building-2"));
            LoadGameworld(programme.Gameworld);
            var scene = SceneContainer("GameworldMath");
            var controller = scene.Resolve<CardRewardController>();
            var view = scene.Resolve<CardRewardView>();
            Assert.Empty(view.Stacks);

            // The learner swipes right, back to the farm.
            Swipe(scene, 500, 1500);
            Assert.True(RunUntil(() => view.Stacks.Count == 1, 600), "the farm's stack did not show");
            var stack = view.Stacks[0];
            Assert.Equal("math-g1-b1-major-1", stack.Cards.Single().data.name);
            int opened = 0;
            controller.OnOpenedStack.Subscribe(_ => opened++);

            Tap(stack);
            Assert.True(RunUntil(() => view.CancelCardsButton.gameObject.activeSelf, 600), "the farm's stack did not open");
            Assert.Equal(1, opened);
            Tap(view.CancelCardsButton);
            Assert.True(RunUntil(() => !view.CancelCardsButton.gameObject.activeSelf, 600));
            Assert.Same(stack.transform, stack.Cards[0].transform.parent);
            Assert.Empty(LoggedExceptions);
        }

        // D14: the fruit an exercise won waits in the score queue until the lessons page shows it in its collection and sends it to the exercise.
        [Fact]
        public void FruitWonInAnExerciseShowsInTheLessonsPageCollectionAndGoesToItsExercise()
        {
            LogInLearner();
            File.WriteAllBytes(Path.Combine(RemoteContentService.GetContentExtractedPath(programme), "images", "apple.png"), new byte[] { 1, 2, 3 });
            var users = Project.Resolve<IUserService>();
            var score = Project.Resolve<IScoreService>();
            Await(users.SetPlayerCurrentBuilding("math-g1-building-1"));
            // What the exercise's end leaves: an apple rolled for it and its result queued with the apple.
            var apple = Await(Project.Resolve<MelvoRio.CantWaitToLearn.Helper.RewardProvider>().GetRandomEntry("apple"));
            score.UpdateMinigameProgression("math-g1-ex-1", "math-g1-building-1", new[] { apple.InternalId }, 5, 0, false);
            GameObject shown = null;
            EnterBuilding(LoadGameworld(programme.Gameworld));
            var grid = Field<GameObject>(SceneContainer("GamesPerBuilding").Resolve<MelvoRio.CantWaitToLearn.Rewards.RewardsCollectionsSystemView>(), "Grid").transform;
            Assert.True(RunUntil(() => (shown = Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).gameObject)
                .FirstOrDefault(go => go.activeSelf && go.GetComponent<Image>().sprite != null)) != null, 600));

            // After the intro the apple flies to its exercise, and the exercise's result is saved.
            Assert.True(RunUntil(() => score.QueuedMinigameProgression.Count == 0, 1200));
            Assert.False(shown.activeSelf);
            var exercise = users.Progress.Grades["grade-g1"].Buildings["math-g1-building-1"].Lessons["math-g1-b1-lesson-1"].Games["math-g1-ex-1"];
            Assert.True(exercise.IsCompleted);
        }
    }
}
