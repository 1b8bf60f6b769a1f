using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Controller;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.View;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.View;
using MelvoRio.CantWaitToLearn.Interactions.SampleInteraction;
using MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.NumberInput;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Rewards;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Video;
using MelvoRio.CantWaitToLearn.Video.Events;
using Syvovo.Events;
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
        private readonly Programme math = new Programme
        {
            Id = "ua-uk-math", Label = "Math", UserProgressDataPostfix = "ua-uk-math",
            Fonts = new List<FontReference>(), DefaultFont = new FontReference(), Colors = new List<ColorReference>(),
        };

        /// <summary>The "content" library in the programme's content cache, where the content download unpacks it.</summary>
        private string Content => Path.Combine(RemoteContentService.GetContentExtractedPath(math), "content");

        /// <summary>A signed-in learner whose programme content is loaded, as start-up and login leave them.</summary>
        private void SignIn()
        {
            // Every exercise shows fruit rewards and may ask for interaction items.
            WriteContent("imagecollection", "rewardscollection", "[{\"RewardId\":\"apple\",\"ImageReference\":{\"hash\":\"apple\",\"ext\":\".png\"}}]");
            var images = Path.Combine(RemoteContentService.GetContentExtractedPath(math), "images");
            Directory.CreateDirectory(images);
            File.WriteAllBytes(Path.Combine(images, "apple.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            // Interaction images and sounds, videos.
            Directory.CreateDirectory(Path.Combine(RemoteContentService.GetContentExtractedPath(math), "interaction-media"));
            Directory.CreateDirectory(Path.Combine(RemoteContentService.GetContentExtractedPath(math), "videos"));
            WriteContent("imagecollection", "imagecollection", "[]");
            // The learner's grade: one building, one lesson holding exercise "ex1" and assessment "as1".
            WriteContent("grades", "grade-g1", "{\"GradeId\":\"grade-g1\",\"BuildingReferences\":[\"b1\"]}");
            WriteContent("buildings", "b1", "{\"BuildingId\":\"b1\",\"LessonReferences\":[\"lesson-1\"]}");
            WriteContent("lessons", "lesson-1", "{\"LessonId\":\"lesson-1\",\"LessonType\":\"Lesson\",\"Configuration\":[{\"ExerciseId\":\"ex1\"},{\"ExerciseId\":\"as1\"}]}");
            SignInLearner(math);
        }

        /// <summary>Writes content/{folder}/{id}.json as the content download leaves it.</summary>
        private void WriteContent(string folder, string id, string json)
        {
            Directory.CreateDirectory(Path.Combine(Content, folder));
            File.WriteAllText(Path.Combine(Content, folder, id + ".json"), json);
        }

        /// <summary>An ordered exercise of the given interactions, each written as content/interactions/{id}.json
        /// with its InteractionType, id and 3 lives added to the given fields.</summary>
        private void WriteExercise(string exerciseId, params (string id, string type, string fields)[] interactions)
        {
            foreach (var (id, type, fields) in interactions)
                WriteContent("interactions", id, "{\"InteractionType\":\"" + type + "\",\"InteractionId\":\"" + id +
                    "\",\"TotalLives\":3" + (fields == "" ? "" : "," + fields) + "}");
            WriteContent("exercises", exerciseId, "{\"ExerciseType\":\"OrderedExercise\",\"ExerciseId\":\"" + exerciseId +
                "\",\"Name\":\"" + exerciseId + "\",\"Interactions\":[" +
                string.Join(",", interactions.Select(i => "{\"InteractionId\":\"" + i.id + "\"}")) + "]}");
        }

        /// <summary>Launches the exercise as a building does; runs frames until the first interaction plays.</summary>
        private UniTask<ExerciseResult> Launch(string exerciseId, string scene, ExerciseMode mode = ExerciseMode.Default)
        {
            var result = Project.Resolve<ExerciseLaunchCommand.Factory>().Create(exerciseId, "b1", null, null).ExecuteAndWait(mode);
            Assert.True(RunUntil(() => IsLoaded("Exercise") && IsLoaded(scene)), scene + " did not load");
            Assert.True(RunUntil(() => Data<BaseInteractionData>(scene).StateRX.Value == InteractionState.Playing));
            Frames(5);
            return result;
        }

        /// <summary>Sets scene data of an interaction scene once it is built and before its objects start (the
        /// controllers build their views in Start).</summary>
        private static void WhenLoaded(string scene, Action setUp) =>
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (loaded, mode) =>
            {
                if (loaded.name == scene)
                    setUp();
            };

        /// <summary>Gives a prefab that the scene's view holds the components the real prefab has.</summary>
        private static void WhenLoaded<TView>(string scene, string prefabField, params Type[] components) where TView : Component =>
            WhenLoaded(scene, () =>
            {
                var prefab = Field<Component>(UnityEngine.Object.FindObjectOfType<TView>(true), prefabField).gameObject;
                foreach (var type in components)
                    if (prefab.GetComponent(type) == null)
                        prefab.AddComponent(type);
            });

        /// <summary>A pointer click on the object, as the event system sends it.</summary>
        private static void PointerClick(Component target) => ExecuteEvents.Execute(target.gameObject,
            new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        private static T Field<T>(object target, string name) => (T)FieldInfo(target, name).GetValue(target);

        private static System.Reflection.FieldInfo FieldInfo(object target, string name) => target.GetType()
            .GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        private static T Data<T>(string scene) where T : BaseInteractionData => SceneContainer(scene).Resolve<T>();

        /// <summary>Runs frames until the scene's interaction with this id is playing.</summary>
        private static void WaitForPlaying(string scene, string interactionId) =>
            Assert.True(RunUntil(() => IsLoaded(scene) && Data<BaseInteractionData>(scene).InteractionId == interactionId
                && Data<BaseInteractionData>(scene).StateRX.Value == InteractionState.Playing), interactionId + " did not start");

        [Fact]
        public void ExerciseOfTwoInteractionsEndsPassedWithStarsAndProgressSaved()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", "\"Question\":\"1+1\""), ("s2", "SampleInteraction", "\"Question\":\"2+2\""));
            var result = Launch("ex1", "SampleInteraction").AsTask();

            Click("SampleInteraction", "CorrectButton");
            WaitForPlaying("SampleInteraction", "s2");
            Click("SampleInteraction", "IncorrectButton");
            Frames(70);
            Click("SampleInteraction", "CorrectButton");
            Assert.True(RunUntil(() => result.IsCompleted, 20000), "exercise did not end");

            Assert.Equal(ExerciseResult.CompletionState.Complete, result.Result.CompletionStatus);
            Assert.Equal(ExerciseResult.SuccessState.Passed, result.Result.SuccessStatus);
            Assert.False(IsLoaded("SampleInteraction"));
            var users = Project.Resolve<IUserService>();
            Assert.Equal(3, users.Progress.Stars["ex1"]);
            // The fruit the progression system rolled at the start is handed to the score.
            var score = Project.Resolve<IScoreService>().QueuedMinigameProgression.Single();
            Assert.Equal("ex1", score.ExerciseId);
            Assert.StartsWith("apple", Assert.Single(score.RewardId));
        }

        [Fact]
        public void LeavingAnExerciseSavesWhereItStoppedAndTheNextLaunchResumesThere()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""), ("s2", "SampleInteraction", ""));
            var left = Launch("ex1", "SampleInteraction").AsTask();
            Click("SampleInteraction", "CorrectButton");
            WaitForPlaying("SampleInteraction", "s2");

            Click("Exercise", "BackButton");
            Assert.True(RunUntil(() => left.IsCompleted, 20000), "exercise did not close");
            Assert.Equal(ExerciseResult.CompletionState.Incomplete, left.Result.CompletionStatus);
            Assert.Equal(1, Project.Resolve<IUserService>().Progress.GetExerciseProgress("ex1").currentInteraction);

            Launch("ex1", "SampleInteraction");
            Assert.Equal("s2", Data<BaseInteractionData>("SampleInteraction").InteractionId);
        }

        [Fact]
        public void DemoExercisePassedCompletesItsExerciseLessonAndGrade()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""));
            var result = Launch("ex1", "SampleInteraction", ExerciseMode.Demo).AsTask();
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<DemoExerciseController>());
            Click("SampleInteraction", "CorrectButton");
            Assert.True(RunUntil(() => result.IsCompleted, 20000), "exercise did not end");

            Assert.Equal(ExerciseResult.SuccessState.Passed, result.Result.SuccessStatus);
            Frames(10);
            var progress = Project.Resolve<IUserService>().Progress.GetExerciseProgress("ex1");
            Assert.True(progress.IsCompleted);
            Assert.True(progress.LessonProgress.IsCompleted);
            Assert.True(progress.LessonProgress.BuildingProgress.GradeProgress.IsCompleted);
        }

        [Fact]
        public void PracticeAfterAFailedAssessmentPlaysItsCompetencyAndOffersTheAssessmentAgain()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""));
            WriteContent("exercises", "ex1", "{\"ExerciseType\":\"OrderedExercise\",\"ExerciseId\":\"ex1\",\"Name\":\"ex1\"," +
                "\"Competencies\":[\"count\"],\"Interactions\":[{\"InteractionId\":\"s1\"}]}");
            // What a failed assessment leaves: its competency mistakes, the learner in the building.
            var users = Project.Resolve<IUserService>();
            users.AddAssessmentMistake("as1", "count");
            users.Progress.PlayerCurrentBuilding.Value = "b1";

            Project.Resolve<PracticeModeLaunchCommand.Factory>().Create("as1").ExecuteAndWait();
            Assert.True(RunUntil(() => IsLoaded("Exercise") && IsLoaded("SampleInteraction")), "practice did not start");
            for (int i = 0; i < 3; i++)
            {
                Assert.True(RunUntil(() => IsLoaded("SampleInteraction") && Data<BaseInteractionData>("SampleInteraction").StateRX.Value == InteractionState.Playing));
                var data = Data<BaseInteractionData>("SampleInteraction");
                Assert.Equal("s1", data.InteractionId);
                Frames(5);
                Click("SampleInteraction", "CorrectButton");
                Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Completed));
            }

            var assessment = SceneContainer("Exercise").Resolve<MelvoRio.CantWaitToLearn.Exercise.View.ExerciseView>().AssessmentButton;
            Assert.True(RunUntil(() => assessment.gameObject.activeSelf, 20000), "assessment was not offered");
            Assert.False(users.Progress.Stars.ContainsKey("practice-mode-as1"));
        }

        [Fact]
        public void WrongAnswersTakeALifeEachAndTheLastLifeFailsTheInteraction()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", "\"Question\":\"1+1\""), ("s2", "SampleInteraction", ""));
            Launch("ex1", "SampleInteraction");
            var data = Data<BaseInteractionData>("SampleInteraction");
            var attempts = SceneContainer("SampleInteraction").Resolve<AttemptSystemController>();
            Assert.Equal(3, attempts.CurrentLivesRX.Value);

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
            WaitForPlaying("SampleInteraction", "s2");
        }

        [Fact]
        public void InteractionLaunchFailsWithConfigNotFoundForAMissingFileOrAnUnknownType()
        {
            SignIn();
            WriteExercise("ex1", ("s1", "SampleInteraction", ""));
            WriteContent("interactions", "odd", "{\"InteractionType\":\"NoSuchGame\",\"InteractionId\":\"odd\"}");
            Launch("ex1", "SampleInteraction");
            var factory = SceneContainer("Exercise").Resolve<InteractionLaunchCommand.Factory>();

            foreach (var id in new[] { "missing", "odd" })
            {
                Exception error = null;
                factory.Create(id, false, 0, false).Execute().Catch(e => error = e);
                Assert.IsType<InteractionConfigNotFoundException>(error);
            }
        }

        [Fact]
        public void QuizCountsAWrongAnswerThenSucceedsOnTheRightOne()
        {
            SignIn();
            WhenLoaded<QuizView>("Quiz", "answerPrefabVariantC", typeof(RectTransform), typeof(Image));
            WriteExercise("ex1", ("q1", "Quiz", "\"Variant\":\"Textual\",\"Question\":\"2+2?\",\"CorrectAnswer\":1," +
                "\"Answers\":[{\"Text\":\"3\"},{\"Text\":\"4\"},{\"Text\":\"5\"}]"));
            Launch("ex1", "Quiz");
            var data = Data<QuizData>("Quiz");
            var answers = SceneContainer("Quiz").Resolve<QuizView>().Answers;
            Assert.Equal(3, answers.Count);

            PointerClick(answers.First(a => answers.IndexOf(a) != data.CorrectAnswer).Image);
            Assert.True(RunUntil(() => SceneContainer("Quiz").Resolve<AttemptSystemController>().CurrentMistakesRX.Value == 1));
            Frames(70);
            PointerClick(answers[data.CorrectAnswer].Image);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void HotspotCountsAWrongSpotThenSucceedsOnTheRightOne()
        {
            SignIn();
            WhenLoaded<HotspotView>("Hotspot", "answerPrefab", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ButtonPosNegFeedback));
            WriteExercise("ex1", ("h1", "Hotspot", TwoSpots));
            Launch("ex1", "Hotspot");
            PlaySpots("Hotspot", SceneContainer("Hotspot").Resolve<HotspotView>().Answers);
        }

        private const string TwoSpots = "\"Answers\":[{\"AnswerImage\":{\"hash\":\"a\",\"ext\":\".png\"},\"IsCorrectAnswer\":false}," +
            "{\"AnswerImage\":{\"hash\":\"b\",\"ext\":\".png\"},\"IsCorrectAnswer\":true}]";

        /// <summary>Taps the wrong spot (a mistake), then the right one (success).</summary>
        private static void PlaySpots(string scene, List<Answer> answers)
        {
            var data = Data<BaseInteractionData>(scene);
            PointerClick(answers.First(a => !a.AnswerData.IsCorrectAnswer));
            Assert.Equal(1, SceneContainer(scene).Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(70);
            PointerClick(answers.First(a => a.AnswerData.IsCorrectAnswer));
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void HotspotWithAudioCueShowsTheCueAndCountsAWrongSpotThenSucceeds()
        {
            SignIn();
            WhenLoaded<HotspotAudioCueView>("HotspotAudioCue", "answerPrefab", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ButtonPosNegFeedback));
            WriteExercise("ex1", ("h1", "HotspotWithAudioCue", TwoSpots + ",\"AudioCue\":{\"Audio\":{\"hash\":\"cue\",\"ext\":\".ogg\"}}"));
            Launch("ex1", "HotspotAudioCue");
            Assert.True(Field<SoundButton>(SceneContainer("HotspotAudioCue").Resolve<HotspotAudioCueView>(), "soundButton").gameObject.activeSelf);
            PlaySpots("HotspotAudioCue", SceneContainer("HotspotAudioCue").Resolve<HotspotAudioCueView>().Answers);
        }

        [Fact]
        public void DragAndDropCountsADropOnTheWrongSlotThenSucceedsOnTheRightOne()
        {
            SignIn();
            WhenLoaded<DragAndDropView>("DragAndDrop", "answerPrefab", typeof(RectTransform), typeof(Image), typeof(DraggableComponent));
            WhenLoaded<DragAndDropView>("DragAndDrop", "slotPrefab", typeof(RectTransform), typeof(Image), typeof(ButtonPosNegFeedback));
            WhenLoaded<DragAndDropView>("DragAndDrop", "backgroundConcealerPrefab", typeof(DragAndDropBackgroundConcealer));
            // The view sits on a screen-space canvas.
            WhenLoaded("DragAndDrop", () => UnityEngine.Object.FindObjectOfType<DragAndDropView>(true).gameObject.AddComponent<Canvas>());
            WriteExercise("ex1", ("d1", "DragAndDrop", "\"AnswerSize\":{\"x\":50,\"y\":50}," +
                "\"Slots\":[{\"SlotSize\":{\"x\":80,\"y\":80},\"SlotPosition\":{\"x\":100,\"y\":100}}," +
                "{\"SlotSize\":{\"x\":80,\"y\":80},\"SlotPosition\":{\"x\":500,\"y\":100}}]," +
                "\"Answers\":[{\"AnswerPosition\":{\"x\":300,\"y\":300},\"AllowedSlots\":[{\"Index\":0}]}]"));
            Launch("ex1", "DragAndDrop");
            var data = Data<BaseInteractionData>("DragAndDrop");
            var answer = SceneContainer("DragAndDrop").Resolve<DragAndDropView>().Answers.Single();

            Drag(answer, new Vector2(300, 300), new Vector2(500, 100));
            Assert.Equal(1, SceneContainer("DragAndDrop").Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(70);
            Drag(answer, new Vector2(300, 300), new Vector2(100, 100));
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        /// <summary>Presses on the answer, moves the pointer and lets go, a frame each.</summary>
        private static void Drag(Component answer, Vector2 from, Vector2 to)
        {
            Input.mousePosition = from;
            Input.Press(KeyCode.Mouse0);
            ExecuteEvents.Execute(answer.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            Frames(1);
            Input.mousePosition = to;
            Frames(1);
            Input.Release(KeyCode.Mouse0);
            Frames(2);
        }

        [Fact]
        public void NumberInputCountsAWrongNumberThenSucceedsOnTheRightOne()
        {
            SignIn();
            WhenLoaded<NumberInputView>("NumberInput", "slotPrefab", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ButtonPosNegFeedback));
            // The keypad's ten digit buttons, as the scene lists them.
            var digits = new Button[10];
            WhenLoaded("NumberInput", () =>
            {
                for (int i = 0; i < 10; i++)
                    digits[i] = new GameObject("Digit" + i, typeof(RectTransform)).AddComponent<Button>();
                FieldInfo(UnityEngine.Object.FindObjectOfType<KeypadView>(true), "digitButtons").SetValue(UnityEngine.Object.FindObjectOfType<KeypadView>(true), digits);
            });
            WriteExercise("ex1", ("n1", "NumberInput", "\"InputSlots\":[{\"Objective\":7,\"FontSize\":40}]"));
            Launch("ex1", "NumberInput");
            var data = Data<NumberInputData>("NumberInput");

            PointerClick(digits[3]);
            Assert.Equal(1, SceneContainer("NumberInput").Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(70);
            PointerClick(digits[7]);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void VideoWatchedToTheEndPassesTheExerciseAndClosingItQuits()
        {
            SignIn();
            File.WriteAllBytes(Path.Combine(RemoteContentService.GetContentExtractedPath(math), "videos", "v1.mp4"), new byte[] { 0 });
            WriteExercise("ex1", ("v1", "WatchVideoInteraction", "\"video\":{\"hash\":\"v1\",\"ext\":\".mp4\"}"));

            // Videos play from the downloaded content, not streamed.
            Project.Resolve<DownloadModeModel>().DownloadMode = DownloadMode.Offline;
            WhenLoaded<VideoPlayerView>("WatchVideoInteraction", "backButton", typeof(CanvasGroup));

            // The player's back button (shown while the video stalls) asks to close a long video.
            var length = MediaPlayer.DefaultDuration;
            MediaPlayer.DefaultDuration = 600;
            var quit = Launch("ex1", "WatchVideoInteraction").AsTask();
            var player = SceneContainer("WatchVideoInteraction").Resolve<WatchVideoInteractionView>().VideoPlayer;
            Assert.True(RunUntil(() => player.gameObject.activeSelf), "video did not start");
            Frames(60);
            Project.Resolve<IEventDispatcher>().DispatchEvent(new VideoCloseRequestedEvent());
            Assert.True(RunUntil(() => quit.IsCompleted, 20000), "exercise did not close");
            Assert.Equal(ExerciseResult.CompletionState.Incomplete, quit.Result.CompletionStatus);
            Assert.False(Project.Resolve<IUserService>().Progress.Stars.ContainsKey("ex1"));

            MediaPlayer.DefaultDuration = length;
            var watched = Launch("ex1", "WatchVideoInteraction").AsTask();
            var data = Data<BaseInteractionData>("WatchVideoInteraction");
            Assert.True(RunUntil(() => watched.IsCompleted, 20000), "exercise did not end");
            Assert.True(data.IsSuccess);
            Assert.Equal(ExerciseResult.SuccessState.Passed, watched.Result.SuccessStatus);
        }

        /// <summary>Clicks the button the interaction's view holds under the given object name.</summary>
        private static void Click(string scene, string name)
        {
            var button = UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.gameObject.scene.name == scene && b.name == name && b.gameObject.activeInHierarchy);
            button.onClick.Invoke();
        }
    }
}
