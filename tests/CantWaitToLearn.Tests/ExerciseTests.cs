/*
 * Sets up a signed-in learner by writing grade, building, lesson, exercise and interaction JSON
 * into the math programme's content cache. It then starts exercises the way the game does: through
 * the gameworld and the lessons page, or through the launch command factories. The tests play
 * interactions by clicking buttons, tapping answers, dragging and pressing keypad digits. They
 * assert on interaction state, lives and mistakes, the queued score, and the learner's saved
 * progress. Every test calls SignIn first and writes its exercise afterwards, before launching it.
 * Interaction data and views are resolved from the container of the scene that shows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Controller;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.View;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.View;
using MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.NumberInput;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace CantWaitToLearn.Tests
{
    /// <summary>E1-E12: exercises launched as the game launches them, with their interactions played.</summary>
    public class ExerciseTests : GameTest
    {
        /// <summary>
        /// Expression-bodied, so every use calls ServerProgramme again rather than holding one
        /// instance.
        /// </summary>
        private static Programme math => ServerProgramme("ua-uk-math");

        /// <summary>The "content" library in the programme's content cache, where the content download unpacks it.</summary>
        private string Content => Path.Combine(RemoteContentService.GetContentExtractedPath(math), "content");

        /// <summary>A signed-in learner whose programme content is loaded, as start-up and login leave them.</summary>
        private void SignIn()
        {
            // Every exercise shows the guide and fruit rewards, and may ask for interaction items.
            FetchDemoPackages(math);
            // Interaction images and sounds, videos, the guide's voice.
            foreach (var library in new[] { "interaction-media", "videos", "audio" })
                Directory.CreateDirectory(Path.Combine(RemoteContentService.GetContentExtractedPath(math), library));
            // Four collection files, each an empty JSON array, all go into the "imagecollection"
            // folder.
            foreach (var collection in new[] { "imagecollection", "gradebackgroundscollection", "exercisescollection", "majorupgradescollection" })
                WriteContent("imagecollection", collection, "[]");
            // The learner's grade: one building, one lesson holding exercise "ex1" and assessment "as1"; its gameworld's backgrounds.
            WriteContent("grades", "grade-g1", "{\"GradeId\":\"grade-g1\",\"BuildingReferences\":[\"b1\"]}");
            // Four background layers and five foreground pieces, each given only by its Location
            // name.
            WriteContent("backgrounds", "backgrounds-grade-g1", "{\"GradeId\":\"grade-g1\",\"Backgrounds\":[{\"Location\":\"Sky\"},{\"Location\":\"Backgrounds\"},{\"Location\":\"Clouds\"}," +
                "{\"Location\":\"Foregrounds\"}],\"Foregrounds\":[{\"Location\":\"ExtendedForegroundStart\"},{\"Location\":\"ExtendedForegroundEnd\"},{\"Location\":\"RoadStart\"},{\"Location\":\"RoadMid\"},{\"Location\":\"RoadEnd\"}]}");
            // Building b1 lists lesson-1, the lesson that the lessons page shows once the learner
            // enters the building.
            WriteContent("buildings", "b1", "{\"BuildingId\":\"b1\",\"LessonReferences\":[\"lesson-1\"]}");
            // One major upgrade for b1, and it has no minor upgrades.
            WriteContent("upgrades", "upgrades-b1", "{\"BuildingId\":\"b1\",\"MajorUpgradeReferences\":[\"b1-major-1\"]}");
            WriteContent("upgrades/majorupgrades", "b1-major-1", "{\"MajorUpgradeId\":\"b1-major-1\",\"MinorUpgradeReferences\":[]}");
            WriteContent("lessons", "lesson-1", "{\"LessonId\":\"lesson-1\",\"LessonType\":\"Lesson\",\"Configuration\":[{\"ExerciseId\":\"ex1\"},{\"ExerciseId\":\"as1\"}]}");
            // Signing in comes last, after the grade, building and lesson files are on disk.
            SignInLearner(math);
        }

        /// <summary>Writes content/{folder}/{id}.json as the content download leaves it.</summary>
        private void WriteContent(string folder, string id, string json) => WriteContent(math, folder, id, json);

        /// <summary>An ordered exercise of the given interactions, each written as content/interactions/{id}.json
        /// with its InteractionType, id and 3 lives added to the given fields.</summary>
        private void WriteExercise(string exerciseId, params (string id, string type, string fields)[] interactions)
        {
            // For ("s1", "SampleInteraction", "\"Question\":\"1+1\"") this writes
            // {"InteractionType":"SampleInteraction","InteractionId":"s1","TotalLives":3,"Question":"1+1"}.
            // An empty fields string adds no trailing comma.
            foreach (var (id, type, fields) in interactions)
                WriteContent("interactions", id, "{\"InteractionType\":\"" + type + "\",\"InteractionId\":\"" + id +
                    "\",\"TotalLives\":3" + (fields == "" ? "" : "," + fields) + "}");
            // Interactions are listed in argument order, so for s1 and s2 the array is
            // [{"InteractionId":"s1"},{"InteractionId":"s2"}]. Name repeats the id. Writing the
            // same exerciseId again replaces the file.
            WriteContent("exercises", exerciseId, "{\"ExerciseType\":\"OrderedExercise\",\"ExerciseId\":\"" + exerciseId +
                "\",\"Name\":\"" + exerciseId + "\",\"Interactions\":[" +
                string.Join(",", interactions.Select(i => "{\"InteractionId\":\"" + i.id + "\"}")) + "]}");
        }

        /// <summary>From the gameworld the learner reaches, enters the building and taps exercise "ex1".</summary>
        private static void Launch(string scene)
        {
            // Loads the math gameworld and enters its building, which opens the lessons page that
            // TapExercise searches.
            EnterBuilding(LoadGameworld("GameworldMath"));
            TapExercise(scene);
        }

        /// <summary>Taps exercise "ex1" on the lessons page; runs frames until its first interaction plays.</summary>
        private static void TapExercise(string scene)
        {
            // Assigned inside the RunUntil lambda, so the button found on the last poll is the one
            // tapped.
            GameButton button = null;
            Assert.True(RunUntil(() => (button = UnityEngine.Object.FindObjectsOfType<GameButton>().FirstOrDefault(b => b.exerciseId == "ex1")) != null));
            Frames(60);
            Tap(button);
            // Both the Exercise scene and the interaction's own scene must be loaded; the failure
            // message names the interaction scene.
            Assert.True(RunUntil(() => IsLoaded("Exercise") && IsLoaded(scene)), scene + " did not load");
            // Input is sent only once the first interaction reports Playing.
            Assert.True(RunUntil(() => Data<BaseInteractionData>(scene).StateRX.Value == InteractionState.Playing));
            Frames(5);
        }

        /// <summary>Runs frames until the exercise has ended and the lessons page is back.</summary>
        private static void WaitForLessonsPage() =>
            Assert.True(RunUntil(() => IsLoaded("GamesPerBuilding") && !IsLoaded("Exercise"), 20000), "exercise did not end");

        /// <summary>
        /// Reads an instance field, public or not, by name through reflection, which lets tests
        /// reach view members such as "canvas" or "confirmExitModal". A name that matches no field
        /// makes GetField return null, so the call throws. A field of another type fails the cast.
        /// </summary>
        private static T Field<T>(object target, string name) => (T)target.GetType()
            .GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);

        /// <summary>
        /// Resolves the interaction data bound in the named scene's container; passing
        /// BaseInteractionData reads the fields common to every interaction.
        /// </summary>
        private static T Data<T>(string scene) where T : BaseInteractionData => SceneContainer(scene).Resolve<T>();

        /// <summary>Runs frames until the scene's interaction with this id is playing.</summary>
        private static void WaitForPlaying(string scene, string interactionId) =>
            Assert.True(RunUntil(() => IsLoaded(scene) && Data<BaseInteractionData>(scene).InteractionId == interactionId
                && Data<BaseInteractionData>(scene).StateRX.Value == InteractionState.Playing), interactionId + " did not start");

        /// <summary>
        /// Two interactions: a right answer on s1; then on s2 a wrong answer followed by a right
        /// one.
        /// </summary>
        [Fact]
        public void ExerciseOfTwoInteractionsEndsPassedWithStarsAndProgressSaved()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", "\"Question\":\"1+1\""), ("s2", "SampleInteraction", "\"Question\":\"2+2\""));
            Launch("SampleInteraction");

            Click("SampleInteraction", "CorrectButton");
            // s1 ends on its right answer, and the exercise moves on to s2.
            WaitForPlaying("SampleInteraction", "s2");
            Click("SampleInteraction", "IncorrectButton");
            // The same 70-frame pause follows every wrong answer in these tests before the next
            // input.
            Frames(70);
            Click("SampleInteraction", "CorrectButton");
            WaitForLessonsPage();

            // The fruit the progression system rolled at the start comes back with the score, which the lessons page plays and saves.
            var queued = Project.Resolve<IScoreService>().QueuedMinigameProgression;
            // Exactly one progression entry is queued, and it belongs to ex1.
            Assert.Equal("ex1", queued.Single().ExerciseId);
            var fruit = Assert.Single(queued.Single().RewardId);
            // The rolled fruit id only has to start with a known RewardId; it does not have to
            // equal one.
            Assert.Contains(Project.Resolve<MelvoRio.CantWaitToLearn.Helper.RewardProvider>().RewardEntryCollection, entry => fruit.StartsWith(entry.RewardId));
            // The queue is read again on each poll and must empty within the bound of 1200.
            Assert.True(RunUntil(() => queued.Count == 0, 1200));
            var users = Project.Resolve<IUserService>();
            // One mistake on s2 still leaves the stored star count for ex1 at 3.
            Assert.Equal(3, users.Progress.Stars["ex1"]);
            Assert.True(users.Progress.GetExerciseProgress("ex1").IsCompleted);
        }

        [Fact]
        public void LeavingAnExerciseSavesWhereItStoppedAndTheNextLaunchResumesThere()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""), ("s2", "SampleInteraction", ""));
            Launch("SampleInteraction");
            Click("SampleInteraction", "CorrectButton");
            WaitForPlaying("SampleInteraction", "s2");

            // The back button sits in the Exercise scene, not in the interaction's scene.
            Click("Exercise", "BackButton");
            WaitForLessonsPage();
            // currentInteraction counts from zero: s1 finished is 0 done, so 1 points at s2, the
            // interaction the relaunch below must open.
            Assert.Equal(1, Project.Resolve<IUserService>().Progress.GetExerciseProgress("ex1").currentInteraction);
            Assert.False(Project.Resolve<IUserService>().Progress.GetExerciseProgress("ex1").IsCompleted);

            // The lessons page is still open, so the exercise is tapped again without reloading
            // the gameworld.
            TapExercise("SampleInteraction");
            Assert.Equal("s2", Data<BaseInteractionData>("SampleInteraction").InteractionId);
        }

        [Fact]
        public void DemoExercisePassedCompletesItsExerciseLessonAndGrade()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""));
            // Launches ex1 in building b1 in Demo mode without the lessons page. AsTask turns the
            // wait into a Task, so the test can poll IsCompleted and then read Result.
            var result = Project.Resolve<ExerciseLaunchCommand.Factory>().Create("ex1", "b1", null, null).ExecuteAndWait(ExerciseMode.Demo).AsTask();
            WaitForPlaying("SampleInteraction", "s1");
            Frames(5);
            // Demo mode is visible through the DemoExerciseController placed in the loaded scenes.
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<DemoExerciseController>());
            Click("SampleInteraction", "CorrectButton");
            Assert.True(RunUntil(() => result.IsCompleted, 20000), "exercise did not end");

            Assert.Equal(ExerciseResult.SuccessState.Passed, result.Result.SuccessStatus);
            // Ten more frames pass before progress is read.
            Frames(10);
            var progress = Project.Resolve<IUserService>().Progress.GetExerciseProgress("ex1");
            Assert.True(progress.IsCompleted);
            // lesson-1 also lists as1, yet passing ex1 in demo mode is expected to complete the
            // lesson and its grade.
            Assert.True(progress.LessonProgress.IsCompleted);
            Assert.True(progress.LessonProgress.BuildingProgress.GradeProgress.IsCompleted);
        }

        [Fact]
        public void PracticeAfterAFailedAssessmentPlaysItsCompetencyAndOffersTheAssessmentAgain()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""));
            // Replaces the exercise file from WriteExercise with one that names competency
            // "count"; the interaction file s1 stays as written.
            WriteContent("exercises", "ex1", "{\"ExerciseType\":\"OrderedExercise\",\"ExerciseId\":\"ex1\",\"Name\":\"ex1\"," +
                "\"Competencies\":[\"count\"],\"Interactions\":[{\"InteractionId\":\"s1\"}]}");
            // What a failed assessment leaves: its competency mistakes, the learner in the building.
            var users = Project.Resolve<IUserService>();
            // The recorded mistake names the same competency, "count", that ex1 declares, which
            // ties the practice run for as1 to ex1.
            users.AddAssessmentMistake("as1", "count");
            // Practice is launched for the building stored here.
            users.Progress.PlayerCurrentBuilding.Value = "b1";

            // The returned wait is not kept; the test follows the scenes instead.
            Project.Resolve<PracticeModeLaunchCommand.Factory>().Create("as1").ExecuteAndWait();
            Assert.True(RunUntil(() => IsLoaded("Exercise") && IsLoaded("SampleInteraction")), "practice did not start");
            // Practice plays the single interaction s1 three times. Each round resolves the data
            // again and waits for Completed, so the next round sees a fresh play.
            for (int i = 0; i < 3; i++)
            {
                Assert.True(RunUntil(() => IsLoaded("SampleInteraction") && Data<BaseInteractionData>("SampleInteraction").StateRX.Value == InteractionState.Playing));
                var data = Data<BaseInteractionData>("SampleInteraction");
                Assert.Equal("s1", data.InteractionId);
                Frames(5);
                Click("SampleInteraction", "CorrectButton");
                Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Completed));
            }

            // The assessment button belongs to the exercise view in the Exercise scene.
            var assessment = SceneContainer("Exercise").Resolve<MelvoRio.CantWaitToLearn.Exercise.View.ExerciseView>().AssessmentButton;
            Assert.True(RunUntil(() => assessment.gameObject.activeSelf, 20000), "assessment was not offered");
            // Practice stores no stars under the "practice-mode-as1" key.
            Assert.False(users.Progress.Stars.ContainsKey("practice-mode-as1"));
        }

        [Fact]
        public void PracticeForAnAssessmentWithoutRecordedMistakesGoesBackToTheLessonsPage()
        {
            SignIn();
            Project.Resolve<IUserService>().Progress.PlayerCurrentBuilding.Value = "b1";

            // With no mistake recorded for as1, practice ends without loading the Exercise scene.
            var practice = Project.Resolve<PracticeModeLaunchCommand.Factory>().Create("as1").ExecuteAndWait();
            Assert.True(RunUntil(() => IsLoaded("GamesPerBuilding")), "the lessons page was not shown");
            Assert.False(IsLoaded("Exercise"));
            // The caller's wait ends too, with a failed run.
            Assert.Equal(ExerciseResult.SuccessState.Failed, Await(practice).SuccessStatus);
        }

        [Fact]
        public void WrongAnswersTakeALifeEachAndTheLastLifeFailsTheInteraction()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", "\"Question\":\"1+1\""), ("s2", "SampleInteraction", ""));
            Launch("SampleInteraction");
            var data = Data<BaseInteractionData>("SampleInteraction");
            // The attempt system lives in the interaction's scene container and starts from the
            // TotalLives of 3 written by WriteExercise.
            var attempts = SceneContainer("SampleInteraction").Resolve<AttemptSystemController>();
            Assert.Equal(3, attempts.CurrentLivesRX.Value);

            // Traced: i=1 leaves lives 2 and mistakes 1; i=2 leaves 1 and 2; i=3 leaves 0 and 3.
            for (int i = 1; i <= 3; i++)
            {
                Click("SampleInteraction", "IncorrectButton");
                Assert.Equal(3 - i, attempts.CurrentLivesRX.Value);
                Assert.Equal(i, attempts.CurrentMistakesRX.Value);
                Frames(70);
            }

            // The last life's icon animation ends the interaction, which shows the answer and then fails.
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Fail), "interaction did not fail");
            Assert.False(data.IsSuccess);
            Assert.Equal(3, data.MistakesMade);
            // A failed interaction does not end the exercise; it moves on to s2.
            WaitForPlaying("SampleInteraction", "s2");
        }

        [Fact]
        public void InAnAssessmentAWrongAnswerEndsTheInteractionAsAFailure()
        {
            SignIn();
            // The exercise is written under the assessment's id, as1, which matches the lesson's
            // second entry.
            WriteExercise("as1", ("s1", "SampleInteraction", ""), ("s2", "SampleInteraction", ""));
            // A Lesson with LessonType "Assessment" passed as the last Create argument switches
            // the run to assessment rules.
            var assessment = new MelvoRio.CantWaitToLearn.Grades.Lesson { LessonId = "lesson-1", LessonType = "Assessment" };
            var result = Project.Resolve<ExerciseLaunchCommand.Factory>().Create("as1", "b1", null, assessment).ExecuteAndWait();
            WaitForPlaying("SampleInteraction", "s1");
            var data = Data<BaseInteractionData>("SampleInteraction");
            Frames(5);

            // One wrong answer while three lives remain is enough to end the interaction.
            Click("SampleInteraction", "IncorrectButton");
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success || data.StateRX.Value == InteractionState.Fail), "interaction did not end");
            // The loop above stops on either end state; this line then requires Fail.
            Assert.Equal(InteractionState.Fail, data.StateRX.Value);
            Assert.False(data.IsSuccess);
            Assert.Equal(1, data.MistakesMade);

            // The mistake cost the assessment its only fruit; answering the next question still ends it.
            WaitForPlaying("SampleInteraction", "s2");
            Frames(5);
            Click("SampleInteraction", "CorrectButton");
            // The run still ends with CompletionState Complete even though s1 failed.
            Assert.Equal(ExerciseResult.CompletionState.Complete, Await(result).CompletionStatus);
            // No exception may be logged during the whole assessment run.
            Assert.Empty(LoggedExceptions);
        }

        // E3: the scene's settings button opens the exercise's settings: sound and music toggle, leaving is confirmed first.
        [Fact]
        public void SettingsMenuTogglesSoundAndMusicAndAsksBeforeLeaving()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""));
            Launch("SampleInteraction");
            // The modal comes from the Exercise scene container, while the controller that raises
            // OnExitExercise is found among the loaded objects.
            var settings = SceneContainer("Exercise").Resolve<ExerciseSettingsModal>();
            var audio = Project.Resolve<AudioController>();
            var left = false;
            // The flag records that leaving went through the controller's exit stream.
            UnityEngine.Object.FindObjectOfType<ExerciseSettingsController>().OnExitExercise.Subscribe(_ => left = true);

            Click("Exercise", "SettingsButton");
            // The modal counts as open when its private canvas is enabled.
            Assert.True(Field<Canvas>(settings, "canvas").enabled);
            // A single invoke on each button is expected to leave that channel muted.
            settings.SfxButton.onClick.Invoke();
            settings.MusicButton.onClick.Invoke();
            Assert.True(audio.SfxVolume.IsMuted.Value);
            Assert.True(audio.BackgroundMusicVolume.IsMuted.Value);

            // Leaving only asks first; the exit runs through the confirm button of the nested
            // confirmExitModal, found by field name on both objects.
            settings.LeaveExerciseButton.onClick.Invoke();
            Field<Button>(Field<ConfirmActionModal>(settings, "confirmExitModal"), "confirmButton").onClick.Invoke();
            Assert.True(left);
            // Confirming the exit also closes the settings canvas.
            Assert.False(Field<Canvas>(settings, "canvas").enabled);
        }

        [Fact]
        public void InteractionLaunchFailsWithConfigNotFoundForAMissingFileOrAnUnknownType()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""));
            // "odd" has a file but an unknown InteractionType. "missing" has no file at all, and
            // both must give the same exception type.
            WriteContent("interactions", "odd", "{\"InteractionType\":\"NoSuchGame\",\"InteractionId\":\"odd\"}");
            Launch("SampleInteraction");
            // The launch factory is resolved from the Exercise scene, where ex1 is already running
            // s1.
            var factory = SceneContainer("Exercise").Resolve<InteractionLaunchCommand.Factory>();

            foreach (var id in new[] { "missing", "odd" })
            {
                Exception error = null;
                // The assertion follows at once, with no frames run, so the failure has to reach
                // Catch during Execute.
                factory.Create(id, false, 0, false).Execute().Catch(e => error = e);
                Assert.IsType<InteractionConfigNotFoundException>(error);
            }
        }

        [Fact]
        public void QuizCountsAWrongAnswerThenSucceedsOnTheRightOne()
        {
            SignIn();
            // CorrectAnswer is a zero-based index, so 1 selects "4", the second of the three
            // answers.
            WriteExercise("ex1", ("q1", "Quiz", "\"Variant\":\"Textual\",\"Question\":\"2+2?\",\"CorrectAnswer\":1," +
                "\"Answers\":[{\"Text\":\"3\"},{\"Text\":\"4\"},{\"Text\":\"5\"}]"));
            Launch("Quiz");
            var data = Data<QuizData>("Quiz");
            var answers = SceneContainer("Quiz").Resolve<QuizView>().Answers;
            Assert.Equal(3, answers.Count);

            // The first answer whose index differs from CorrectAnswer is index 0, "3".
            Tap(answers.First(a => answers.IndexOf(a) != data.CorrectAnswer).Image);
            Assert.True(RunUntil(() => SceneContainer("Quiz").Resolve<AttemptSystemController>().CurrentMistakesRX.Value == 1));
            Frames(70);
            // answers[1] is "4", the right answer.
            Tap(answers[data.CorrectAnswer].Image);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void HotspotCountsAWrongSpotThenSucceedsOnTheRightOne()
        {
            SignIn();
            WriteExercise("ex1", ("h1", "Hotspot", TwoSpots));
            Launch("Hotspot");
            PlaySpots("Hotspot", SceneContainer("Hotspot").Resolve<HotspotView>().Answers);
        }

        /// <summary>
        /// Two spots, image hashes "a" and "b"; only the second, "b", is correct.
        /// </summary>
        private const string TwoSpots = "\"Answers\":[{\"AnswerImage\":{\"hash\":\"a\",\"ext\":\".png\"},\"IsCorrectAnswer\":false}," +
            "{\"AnswerImage\":{\"hash\":\"b\",\"ext\":\".png\"},\"IsCorrectAnswer\":true}]";

        /// <summary>Taps the wrong spot (a mistake), then the right one (success).</summary>
        private static void PlaySpots(string scene, List<Answer> answers)
        {
            var data = Data<BaseInteractionData>(scene);
            // The mistake count is checked right after the tap, with no frames run, so the wrong
            // tap must count straight away.
            Tap(answers.First(a => !a.AnswerData.IsCorrectAnswer));
            Assert.Equal(1, SceneContainer(scene).Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(70);
            Tap(answers.First(a => a.AnswerData.IsCorrectAnswer));
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void HotspotWithAudioCueShowsTheCueAndCountsAWrongSpotThenSucceeds()
        {
            SignIn();
            // Adds an AudioCue object to the same two spots. The interaction type
            // "HotspotWithAudioCue" is shown by the scene named "HotspotAudioCue".
            WriteExercise("ex1", ("h1", "HotspotWithAudioCue", TwoSpots + ",\"AudioCue\":{\"Audio\":{\"hash\":\"cue\",\"ext\":\".ogg\"}}"));
            Launch("HotspotAudioCue");
            // The cue's sound button must be active before any spot is tapped.
            Assert.True(Field<SoundButton>(SceneContainer("HotspotAudioCue").Resolve<HotspotAudioCueView>(), "soundButton").gameObject.activeSelf);
            PlaySpots("HotspotAudioCue", SceneContainer("HotspotAudioCue").Resolve<HotspotAudioCueView>().Answers);
        }

        [Fact]
        public void DragAndDropCountsADropOnTheWrongSlotThenSucceedsOnTheRightOne()
        {
            SignIn();
            // Two slots, at (100,100) and (500,100); one answer at (300,300) whose AllowedSlots
            // holds only index 0.
            WriteExercise("ex1", ("d1", "DragAndDrop", "\"AnswerSize\":{\"x\":50,\"y\":50}," +
                "\"Slots\":[{\"SlotSize\":{\"x\":80,\"y\":80},\"SlotPosition\":{\"x\":100,\"y\":100}}," +
                "{\"SlotSize\":{\"x\":80,\"y\":80},\"SlotPosition\":{\"x\":500,\"y\":100}}]," +
                "\"Answers\":[{\"AnswerPosition\":{\"x\":300,\"y\":300},\"AllowedSlots\":[{\"Index\":0}]}]"));
            Launch("DragAndDrop");
            var data = Data<BaseInteractionData>("DragAndDrop");
            var answer = SceneContainer("DragAndDrop").Resolve<DragAndDropView>().Answers.Single();

            // Dropping at (500,100), the position of slot 1, which the answer may not use, is the
            // mistake.
            Drag(answer, new Vector2(300, 300), new Vector2(500, 100));
            Assert.Equal(1, SceneContainer("DragAndDrop").Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(70);
            // Dropping at (100,100), slot 0's position, succeeds.
            Drag(answer, new Vector2(300, 300), new Vector2(100, 100));
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        /// <summary>Presses on the answer, moves the pointer and lets go, a frame each.</summary>
        private static void Drag(Component answer, Vector2 from, Vector2 to)
        {
            // The press happens at the answer's start position before any pointer event is sent.
            Input.mousePosition = from;
            Input.Press(KeyCode.Mouse0);
            // Sends pointer-down straight to the answer's GameObject with a new PointerEventData
            // for the current EventSystem, without a raycast.
            ExecuteEvents.Execute(answer.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            Frames(1);
            Input.mousePosition = to;
            // One frame at the target position before release, so the move is seen before the
            // drop.
            Frames(1);
            Input.Release(KeyCode.Mouse0);
            // Two frames after release for the drop to be handled before the caller asserts.
            Frames(2);
        }

        [Fact]
        public void NumberInputCountsAWrongNumberThenSucceedsOnTheRightOne()
        {
            SignIn();
            // One input slot whose Objective is 7.
            WriteExercise("ex1", ("n1", "NumberInput", "\"InputSlots\":[{\"Objective\":7,\"FontSize\":40}]"));
            Launch("NumberInput");
            var data = Data<NumberInputData>("NumberInput");
            // The test uses digitButtons as indexed by digit: index 3 enters a wrong number and
            // index 7 the objective.
            var digits = Field<Button[]>(SceneContainer("NumberInput").Resolve<KeypadView>(), "digitButtons");

            Tap(digits[3]);
            Assert.Equal(1, SceneContainer("NumberInput").Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(70);
            Tap(digits[7]);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void VideoWatchedToTheEndPassesTheExerciseAndClosingItQuits()
        {
            SignIn();
            // A one-byte file named from the video's hash and extension, "v1.mp4", in the videos
            // library.
            File.WriteAllBytes(Path.Combine(RemoteContentService.GetContentExtractedPath(math), "videos", "v1.mp4"), new byte[] { 0 });
            WriteExercise("ex1", ("v1", "WatchVideoInteraction", "\"video\":{\"hash\":\"v1\",\"ext\":\".mp4\"}"));

            // Videos play from the downloaded content, not streamed.
            Project.Resolve<DownloadModeModel>().DownloadMode = DownloadMode.Offline;

            // A tap on a long video shows the player's back button, which closes it.
            var length = MediaPlayer.DefaultDuration;
            // The player's default duration is saved above and set to 600 for the first launch,
            // then restored before the second.
            MediaPlayer.DefaultDuration = 600;
            Launch("WatchVideoInteraction");
            var player = SceneContainer("WatchVideoInteraction").Resolve<WatchVideoInteractionView>().VideoPlayer;
            Assert.True(RunUntil(() => player.gameObject.activeSelf), "video did not start");
            Frames(60);
            // Tapping the playing video is what brings up the back button.
            Tap(player);
            Assert.True(RunUntil(() => player.backButton.gameObject.activeInHierarchy));
            Tap(player.backButton);
            WaitForLessonsPage();
            // Quitting the video stores no stars for ex1.
            Assert.False(Project.Resolve<IUserService>().Progress.Stars.ContainsKey("ex1"));

            MediaPlayer.DefaultDuration = length;
            // With the default duration the relaunched video runs to its end without input, and
            // the exercise ends by itself.
            TapExercise("WatchVideoInteraction");
            var data = Data<BaseInteractionData>("WatchVideoInteraction");
            WaitForLessonsPage();
            Assert.True(data.IsSuccess);
            // Completion is polled, within a bound of 1200, after the lessons page returns.
            Assert.True(RunUntil(() => Project.Resolve<IUserService>().Progress.GetExerciseProgress("ex1").IsCompleted, 1200));
            // Nothing of the exercise ticks on once its scene has unloaded.
            Frames(30);
            Assert.Empty(LoggedExceptions);
        }

        /// <summary>Clicks the button the interaction's view holds under the given object name.</summary>
        private static void Click(string scene, string name)
        {
            // Matches on the scene name, the GameObject name and active-in-hierarchy; First throws
            // if no button matches. Invoking onClick calls its listeners directly and skips the
            // raycast and the button's interactable state.
            var button = UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.gameObject.scene.name == scene && b.name == name && b.gameObject.activeInHierarchy);
            button.onClick.Invoke();
        }
    }
}
