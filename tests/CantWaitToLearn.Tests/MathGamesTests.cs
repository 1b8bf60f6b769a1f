using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.MG1000a;
using MelvoRio.CantWaitToLearn.Interactions.MG1000b;
using MelvoRio.CantWaitToLearn.Interactions.MG1000c;
using MelvoRio.CantWaitToLearn.Interactions.MG11000;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;
using MelvoRio.CantWaitToLearn.Interactions.MG15010;
using MelvoRio.CantWaitToLearn.Interactions.MG15020;
using MelvoRio.CantWaitToLearn.Interactions.MG15030;
using MelvoRio.CantWaitToLearn.Interactions.MG16000;
using MelvoRio.CantWaitToLearn.Interactions.MG22000;
using MelvoRio.CantWaitToLearn.Interactions.MG3000;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Services;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace CantWaitToLearn.Tests
{
    /// <summary>F1-F12: math mini-games launched in an exercise as a building launches them, and played by taps.</summary>
    public class MathGamesTests : GameTest
    {
        private static Programme math => ServerProgramme("ua-uk-math");

        /// <summary>Signs a learner in, writes the game's content as the download leaves it (an exercise of two rounds
        /// of the game) and launches the exercise as a building does; gives its result to come.</summary>
        private Task<ExerciseResult> Launch(string type, string fields)
        {
            void Write(string folder, string id, string json) => WriteContent(math, folder, id, json);
            FetchDemoPackages(math);
            Write("imagecollection", "imagecollection", "[{\"InteractionItemId\":\"apple\",\"ImageReference\":{\"hash\":\"apple\",\"ext\":\".png\"}}]");
            Directory.CreateDirectory(Path.Combine(RemoteContentService.GetContentExtractedPath(math), "content", "entries", "instructions"));
            // The learner's grade: one building, one lesson holding the exercise.
            Write("grades", "grade-g1", "{\"GradeId\":\"grade-g1\",\"BuildingReferences\":[\"b1\"]}");
            Write("buildings", "b1", "{\"BuildingId\":\"b1\",\"LessonReferences\":[\"lesson-1\"]}");
            Write("lessons", "lesson-1", "{\"LessonId\":\"lesson-1\",\"LessonType\":\"Lesson\",\"Configuration\":[{\"ExerciseId\":\"ex\"}]}");
            foreach (var id in new[] { "r1", "r2" })
                Write("interactions", id, "{\"InteractionType\":\"" + type + "\",\"InteractionId\":\"" + id + "\",\"TotalLives\":3," + fields + "}");
            Write("exercises", "ex", "{\"ExerciseType\":\"OrderedExercise\",\"ExerciseId\":\"ex\",\"Name\":\"ex\"," +
                "\"Interactions\":[{\"InteractionId\":\"r1\"},{\"InteractionId\":\"r2\"}]}");
            SignInLearner(math);
            return Project.Resolve<ExerciseLaunchCommand.Factory>().Create("ex", "b1", null, null).ExecuteAndWait().AsTask();
        }

        /// <summary>The round's game data once its scene plays it.</summary>
        private static T Round<T>(string scene, string id) where T : BaseInteractionData
        {
            Assert.True(RunUntil(() => IsLoaded(scene) && SceneContainer(scene).Resolve<BaseInteractionData>() is var data
                && data.InteractionId == id && data.StateRX.Value == InteractionState.Playing), id + " did not start");
            Frames(10);
            return SceneContainer(scene).Resolve<T>();
        }

        /// <summary>Launches the game's exercise and plays its two rounds: in the first a wrong answer costs a life and
        /// counts a mistake, then the right one succeeds; in the second three wrong answers use up the lives and fail
        /// it. The exercise then ends and hands its result back, its stars saved.</summary>
        private void PlayTwoRounds<T>(string scene, string type, string fields, Action<T> wrong, Action<T> right) where T : BaseInteractionData
        {
            var result = Launch(type, fields);
            var data = Round<T>(scene, "r1");
            var attempts = SceneContainer(scene).Resolve<AttemptSystemController>();
            wrong(data);
            Assert.Equal(1, attempts.CurrentMistakesRX.Value);
            Assert.Equal(2, attempts.CurrentLivesRX.Value);
            Frames(120);
            right(data);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Completed), "round 1 did not end");
            Assert.True(data.IsSuccess);
            Assert.Equal(1, data.MistakesMade);

            data = Round<T>(scene, "r2");
            for (var i = 0; i < 3; i++)
            {
                wrong(data);
                Frames(120);
            }
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Completed), "round 2 did not end");
            Assert.False(data.IsSuccess);
            Assert.Equal(3, data.MistakesMade);

            Assert.True(RunUntil(() => result.IsCompleted, 20000), "the exercise did not end");
            Assert.Equal(ExerciseResult.CompletionState.Complete, result.Result.CompletionStatus);
            Assert.Equal(ExerciseResult.SuccessState.Passed, result.Result.SuccessStatus);
            Assert.True(Project.Resolve<IUserService>().Progress.Stars.ContainsKey("ex"));
        }

        /// <summary>What is on screen, in the scene (or in any).</summary>
        private static IEnumerable<T> Shown<T>(string scene = null) where T : Component =>
            Object.FindObjectsOfType<T>().Where(c => (scene == null || c.gameObject.scene.name == scene) && c.gameObject.activeInHierarchy);

        /// <summary>Games answered by tapping one of the number buttons (the round's three, none left of another).</summary>
        private void PlayButtons<T>(string scene, string type, string fields, Func<T, int> objective) where T : BaseInteractionData
        {
            void Answer(T data, bool right)
            {
                Assert.True(RunUntil(() => Shown<NumberAnswerButton>().Count() == 3), "no answer buttons");
                Tap(Shown<NumberAnswerButton>().First(b => (b.Answer == objective(data)) == right).GetComponentInChildren<Button>());
            }
            PlayTwoRounds<T>(scene, type, fields, data => Answer(data, false), data => Answer(data, true));
        }

        private const string Items = "\"AnswerCount\":3,\"MinValue\":1,\"MaxValue\":9,\"AvailableItemAssets\":[\"apple\"]";

        [Fact]
        public void MG1000aCountingTheItemsPicksTheirNumber() =>
            PlayButtons<MG1000aInteractionData>("MG1000a", "MG1000aInteraction", Items, data => data.Objective);

        [Fact]
        public void MG1000cTappingTheSpokenNumberSucceeds() =>
            PlayButtons<MG1000cInteractionData>("MG1000c", "MG1000cInteraction", "\"AnswerCount\":3,\"MinValue\":1,\"MaxValue\":9", data => data.Objective);

        [Fact]
        public void MG16000AddingTwoGroupsOfItemsPicksTheirSum() =>
            PlayButtons<MG16000InteractionData>("MG16000", "MG16000Interaction", Items, data => data.EquationNumbers[0] + data.EquationNumbers[1]);

        [Fact]
        public void MG1000bTappingTheGroupWithTheSpokenNumberOfItemsSucceeds()
        {
            // Each group shows as many pictures (clones of its template) as its number.
            void Answer(MG1000bInteractionData data, bool right)
            {
                Assert.True(RunUntil(() => Shown<Button>("MG1000b").Count(b => b.GetComponent<GridLayoutGroup>()) == 3), "no answer groups");
                Tap(Shown<Button>("MG1000b").First(b => b.GetComponent<GridLayoutGroup>() &&
                    (b.transform.Cast<Transform>().Count(t => t.name.EndsWith("(Clone)")) == data.Objective) == right));
            }
            PlayTwoRounds<MG1000bInteractionData>("MG1000b", "MG1000bInteraction", Items, data => Answer(data, false), data => Answer(data, true));
        }

        /// <summary>Types the number on the scene's keypad and submits it.</summary>
        private static void Type(string scene, int number)
        {
            var keypad = SceneContainer(scene).Resolve<KeypadView>();
            Assert.True(RunUntil(() => keypad.gameObject.activeSelf), "the keypad is not shown");
            foreach (var digit in number.ToString())
                Tap(keypad.GetComponentsInChildren<Button>().First(b => b.name == "Digit" + digit));
            Tap(keypad.SubmitButton);
        }

        [Theory]
        [InlineData("MG11000Interaction", "+")]
        [InlineData("MG11010Interaction", "-")]
        [InlineData("MG11040Interaction", "x")]
        [InlineData("MG11050Interaction", "/")]
        public void MG11000SeriesTypingTheEquationsAnswerSucceeds(string type, string symbol) =>
            PlayTwoRounds<EquationsInteractionData>("MG11000Series", type, "\"MinValue\":1,\"MaxValue\":9",
                data => Type("MG11000Series", data.Objective + 1), data =>
                {
                    var (a, b) = (data.EquationNumbers[0], data.EquationNumbers[1]);
                    Assert.Equal(symbol == "+" ? a + b : symbol == "-" ? a - b : symbol == "x" ? a * b : a / b, data.Objective);
                    Type("MG11000Series", data.Objective);
                });

        /// <summary>Vertical sums: each column's answer typed from the units up; a wrong first column is a mistake, and
        /// its sound plays.</summary>
        private void PlayColumns<T>(string scene, string equation, int objective, int[] answers, Action borrow = null) where T : VerticalEquationInteractionData =>
            PlayTwoRounds<T>(scene, scene + "Interaction", "\"MinValue\":0,\"MaxValue\":99,\"Equations\":[" + equation + "]",
                data =>
                {
                    borrow?.Invoke();
                    Type(scene, answers[0] + 1);
                    Assert.Contains(Project.Resolve<AudioController>().GetComponents<AudioSource>(), sound => sound.clip?.name == "IncorrectFeedback" && sound.isPlaying);
                }, data =>
                {
                    Assert.Equal(objective, data.Objective);
                    foreach (var answer in answers)
                    {
                        Type(scene, answer);
                        Frames(120);
                    }
                });

        [Fact]
        public void MG15000AddingColumnByColumnWithCarrySucceeds() =>
            PlayColumns<MG15000InteractionData>("MG15000", "{\"FirstOperand\":58,\"OperatorSymbol\":\"+\",\"SecondOperand\":7}", 65, new[] { 15, 6 });

        [Fact]
        public void MG15010SubtractingWithABorrowSucceeds() =>
            // The units need a ten borrowed from the tens (a tap on its borrow button) before the keypad is shown.
            PlayColumns<MG15010InteractionData>("MG15010", "{\"FirstOperand\":52,\"OperatorSymbol\":\"-\",\"SecondOperand\":7}", 45, new[] { 5, 4 },
                () => Shown<VerticalEquationSingleColumn>("MG15010").Select(c => c.BorrowButton)
                    .FirstOrDefault(b => b.gameObject.activeInHierarchy)?.onClick.Invoke());

        [Fact]
        public void MG15020MultiplyingColumnByColumnWithCarrySucceeds() =>
            PlayColumns<MG15020InteractionData>("MG15020", "{\"FirstOperand\":47,\"OperatorSymbol\":\"x\",\"SecondOperand\":3}", 141, new[] { 21, 14 });

        [Fact]
        public void MG15030MultiplyingByATwoDigitNumberThenAddingTheRowsSucceeds() =>
            // 12 x 3 = 36 and 12 x 1 (the tens), column by column, then 36 + 120 = 156.
            PlayColumns<MG15030InteractionData>("MG15030", "{\"FirstOperand\":12,\"OperatorSymbol\":\"x\",\"SecondOperand\":13}", 156, new[] { 6, 3, 2, 1, 6, 5, 1 });

        /// <summary>Taps a free cell of the board whose equation does (or does not) give the objective.</summary>
        private static void TapCell(InARowInteractionData data, bool right, params int[] order)
        {
            var cells = SceneContainer("MG22000Series").Resolve<InARowInteractionView>().GetgridCellViews();
            var (row, column) = (order.Length > 0 ? order : Enumerable.Range(0, 9).ToArray()).Select(n => (n / 3, n % 3)).First(rc =>
                data.GridCells[rc.Item1][rc.Item2].State == EquationsGridCellState.None &&
                ((int)data.GridCells[rc.Item1][rc.Item2].Equation.GetAnswer() == data.Objective) == right);
            cells[row][column].GetComponentInChildren<Button>().onClick.Invoke();
            Frames(120);
        }

        [Theory]
        [InlineData("MG22000Interaction")]
        [InlineData("MG22010Interaction")]
        [InlineData("MG22020Interaction")]
        [InlineData("MG22030Interaction")]
        public void MG22000SeriesALineOfRightAnswersWins(string type) =>
            // The board is blocked for good once a line is won. Operands up to 40 give boards of varied answers (with 1-9,
            // most quotients are 1), so a free cell that misses the objective is there to tap wrong.
            PlayTwoRounds<InARowInteractionData>("MG22000Series", type, "\"ColumnCount\":3,\"MinValue\":1,\"MaxValue\":40",
                data => TapCell(data, false), data =>
                {
                    var blocker = SceneContainer("Exercise").Resolve<ExerciseInteractionBlockView>();
                    for (var i = 0; i < 8 && !blocker.gameObject.activeSelf; i++)
                        TapCell(data, true);
                });

        [Fact]
        public void MG22000BoardWithNoLineLeftToWinIsDealtAgain()
        {
            Launch("MG22000Interaction", "\"ColumnCount\":3,\"MinValue\":1,\"MaxValue\":40,\"TotalLives\":10");
            var data = Round<InARowInteractionData>("MG22000Series", "r1");
            var view = SceneContainer("MG22000Series").Resolve<InARowInteractionView>();
            var first = view.GetgridCellViews();
            // Wrong answers, the centre and corners first, until every row, column and diagonal holds one.
            for (var i = 0; i < 9 && view.GetgridCellViews() == first; i++)
                TapCell(data, false, 4, 0, 8, 2, 6, 1, 3, 5, 7);
            Assert.InRange(SceneContainer("MG22000Series").Resolve<AttemptSystemController>().CurrentMistakesRX.Value, 3, 9);
            Assert.True(RunUntil(() => view.GetgridCellViews() != first, 600), "the board was not dealt again");
            Assert.All(data.GridCells.SelectMany(row => row), cell => Assert.Equal(EquationsGridCellState.None, cell.State));
            Assert.Equal(InteractionState.Playing, data.StateRX.Value);
        }

        /// <summary>Presses on the item, moves the pointer to the point and lets go.</summary>
        private static void Drag(DragAndDropAnswer item, Vector2 to)
        {
            Input.mousePosition = item.transform.position;
            Input.Press(KeyCode.Mouse0);
            ExecuteEvents.Execute(item.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            Frames(1);
            Input.mousePosition = to;
            Frames(2);
            Input.Release(KeyCode.Mouse0);
            Frames(3);
        }

        /// <summary>Word problems. Phase one: submitting the items as first laid out is wrong; with the second number of
        /// items dragged from the first slot to the second it is right. Phase two: the equation's answer is typed. Nothing
        /// throws as the rounds' items go.</summary>
        private void PlayWordProblem(string scene, string type, string fields, Func<int, int, int> objective)
        {
            var thrown = new List<string>();
            Application.logMessageReceived += (message, stack, logType) => { if (logType == LogType.Exception && stack.Contains("OnDestroy")) thrown.Add(message); };
            PlayTwoRounds<WordProblemInteractionData>(scene, type, fields, data =>
            {
                RunUntil(() => SceneContainer(scene).Resolve<KeypadView>().gameObject.activeSelf);
                Shown<Button>(scene).First(b => b.name == "SubmitButton").onClick.Invoke();
            }, data =>
            {
                Assert.Equal(objective(data.EquationNumbers[0], data.EquationNumbers[1]), data.Objective);
                var slots = Shown<MultipleDragAndDropSlot>(scene).OrderBy(s => s.Index).ToList();
                for (var i = 0; i < data.EquationNumbers[1]; i++)
                    Drag(Shown<DragAndDropAnswer>(scene).First(item => item.AddedToSlotIndex == 0), slots[1].transform.position);
                Shown<Button>(scene).First(b => b.name == "SubmitButton").onClick.Invoke();
                Frames(240);
                Type(scene, data.Objective);
            });
            Assert.Empty(thrown);
        }

        [Theory]
        [InlineData("MG3000Interaction", "[2,1]", 3)]
        [InlineData("MG3010Interaction", "[3,1]", 2)]
        public void MG3000SeriesWordProblemIsShownWithItemsThenTyped(string type, string numbers, int objective) =>
            PlayWordProblem("MG3000Series", type, "\"AvailableItemAssets\":[\"apple\"],\"EquationNumbers\":" + numbers, (a, b) => objective);

        [Fact]
        public void MG3020SharingItemsIntoGroupsThenTypingTheQuotient() =>
            PlayWordProblem("MG3020", "MG3020Interaction", "\"MinValue\":1,\"MaxValue\":12,\"AvailableItemAssets\":[\"apple\"]", (a, b) => a / b);
    }
}
