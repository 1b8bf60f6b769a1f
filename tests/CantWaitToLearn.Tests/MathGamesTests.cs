using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise;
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
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CantWaitToLearn.Tests
{
    /// <summary>F1-F12: math mini-games launched in an exercise as a building launches them, and played.</summary>
    public class MathGamesTests : GameTest
    {
        private readonly Programme math = new Programme
        {
            Id = "ua-uk-math", Label = "Math", UserProgressDataPostfix = "ua-uk-math",
            Fonts = new List<FontReference>(), Colors = new List<ColorReference>(), DefaultFont = new FontReference(),
        };

        /// <summary>Signs a learner in, writes the game's content file and an exercise of it, launches the exercise
        /// and runs frames until the game's scene plays; gives the game's data.</summary>
        private T Launch<T>(string scene, string type, string fields) where T : BaseInteractionData
        {
            // The "content" library as the programme's download leaves it extracted.
            var content = Path.Combine(Application.persistentDataPath, math.Id, "content", "content");
            Directory.CreateDirectory(Path.Combine(content, "interactions"));
            Directory.CreateDirectory(Path.Combine(content, "exercises"));
            Directory.CreateDirectory(Path.Combine(content, "imagecollection"));
            Directory.CreateDirectory(Path.Combine(content, "entries", "instructions"));
            File.WriteAllText(Path.Combine(content, "imagecollection", "rewardscollection.json"), "[{\"RewardId\":\"banana\"}]");
            File.WriteAllText(Path.Combine(content, "imagecollection", "imagecollection.json"),
                "[{\"InteractionItemId\":\"apple\",\"ImageReference\":{\"hash\":\"apple\",\"ext\":\".png\"}}]");
            var images = Path.Combine(Application.persistentDataPath, math.Id, "content", "images");
            Directory.CreateDirectory(images);
            File.WriteAllBytes(Path.Combine(images, "apple.png"), System.Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            File.WriteAllText(Path.Combine(content, "interactions", "game.json"),
                "{\"InteractionType\":\"" + type + "\",\"InteractionId\":\"game\",\"TotalLives\":3," + fields + "}");
            File.WriteAllText(Path.Combine(content, "exercises", "ex.json"),
                "{\"ExerciseType\":\"OrderedExercise\",\"ExerciseId\":\"ex\",\"Name\":\"ex\",\"Interactions\":[{\"InteractionId\":\"game\"}]}");

            SignInLearner(math);

            Project.Resolve<ExerciseLaunchCommand.Factory>().Create("ex", "b1", null, null).ExecuteAndWait().Forget();
            Assert.True(RunUntil(() => IsLoaded("Exercise") && IsLoaded(scene)), scene + " did not load");
            var data = SceneContainer(scene).Resolve<T>();
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Playing));
            Frames(10);
            return data;
        }

        private static void Press(Component target) =>
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        private static void Click(int answer) => Press(Object.FindObjectsOfType<NumberAnswerButton>()
            .First(b => b.gameObject.activeInHierarchy && b.Answer == answer).GetComponentInChildren<Button>());

        private static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        /// <summary>A wrong button counts a mistake; the right one then ends the round in success.</summary>
        private void Play(string scene, int objective, List<int> answers, BaseInteractionData data)
        {
            Assert.Equal(3, answers.Distinct().Count());
            Assert.Contains(objective, answers);
            Assert.True(RunUntil(() => Object.FindObjectsOfType<NumberAnswerButton>().Count(b => b.gameObject.activeInHierarchy) == 3, 600), "no answer buttons");
            Click(answers.First(a => a != objective));
            Assert.Equal(1, SceneContainer(scene).Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(120);
            Click(objective);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        /// <summary>Runs setup once the scene is built, before its objects start (scene data the editor would hold).</summary>
        private static void OnLoaded(string scene, System.Action setup)
        {
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> handler = null;
            handler = (loaded, mode) =>
            {
                if (loaded.name != scene) return;
                SceneManager.sceneLoaded -= handler;
                setup();
            };
            SceneManager.sceneLoaded += handler;
        }

        /// <summary>The answer slots' object: a UI grid with an image that shows the answer's feedback; its slot
        /// prefab an image with feedback that can fly as a carried digit.</summary>
        private static void AnswerSlotsLayout(SingleDigitAnswerSlotGroup group)
        {
            group.gameObject.AddComponent<RectTransform>();
            group.gameObject.AddComponent<GridLayoutGroup>();
            group.gameObject.AddComponent<ButtonPosNegFeedback>();
            group.gameObject.AddComponent<Image>();
            var slot = Field<SingleDigitAnswerSlot>(group, "slotPrefab").gameObject;
            slot.AddComponent<Image>();
            slot.AddComponent<ButtonPosNegFeedback>();
            slot.AddComponent<AnimatedCarryOver>();
        }

        /// <summary>Types the number on the keypad and submits it.</summary>
        private static void Type(string scene, int number)
        {
            var keypad = SceneContainer(scene).Resolve<KeypadView>();
            Assert.True(RunUntil(() => keypad.gameObject.activeSelf, 600), "the keypad is not shown");
            var digits = Field<Button[]>(keypad, "digitButtons");
            foreach (var digit in number.ToString())
                Press(digits[digit - '0']);
            Press(keypad.SubmitButton);
        }

        /// <summary>A wrong typed answer counts a mistake; the right one then ends the round in success.</summary>
        private void PlayKeypad(string scene, int objective, BaseInteractionData data)
        {
            Type(scene, objective + 1);
            Assert.Equal(1, SceneContainer(scene).Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(120);
            Type(scene, objective);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void MG1000aCountingTheItemsPicksTheirNumber()
        {
            var data = Launch<MG1000aInteractionData>("MG1000a", "MG1000aInteraction",
                "\"AnswerCount\":3,\"MinValue\":1,\"MaxValue\":9,\"AvailableItemAssets\":[\"apple\"]");
            Assert.Equal("apple", data.ItemAssetName);
            Play("MG1000a", data.Objective, data.Answers, data);
        }

        [Fact]
        public void MG1000bTappingTheGroupWithTheSpokenNumberOfItemsSucceeds()
        {
            // Three answer grids, each a button holding an item image template.
            OnLoaded("MG1000b", () =>
            {
                var view = SceneContainer("MG1000b").Resolve<MG1000bInteractionView>();
                SetField(view, "answerGrids", Enumerable.Range(0, 3).Select(i =>
                {
                    var grid = new GameObject("Grid" + i, typeof(RectTransform), typeof(GridLayoutGroup), typeof(Image), typeof(Button), typeof(ButtonPosNegFeedback));
                    grid.transform.SetParent(view.transform, false);
                    new GameObject("Item", typeof(RectTransform), typeof(Image)).transform.SetParent(grid.transform, false);
                    return grid.GetComponent<GridLayoutGroup>();
                }).ToArray());
            });
            var data = Launch<MG1000bInteractionData>("MG1000b", "MG1000bInteraction",
                "\"AnswerCount\":3,\"MinValue\":1,\"MaxValue\":9,\"AvailableItemAssets\":[\"apple\"]");
            Assert.Equal(3, data.Answers.Distinct().Count());
            var grids = Field<GridLayoutGroup[]>(SceneContainer("MG1000b").Resolve<MG1000bInteractionView>(), "answerGrids");
            // Each group shows as many items as its number (besides the hidden template).
            Assert.True(RunUntil(() => grids[2].gameObject.activeSelf && grids[2].transform.childCount == data.Answers[2] + 1, 600));

            Press(grids[data.Answers.FindIndex(a => a != data.Objective)].GetComponent<Button>());
            Assert.Equal(1, SceneContainer("MG1000b").Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(120);
            Press(grids[data.Answers.IndexOf(data.Objective)].GetComponent<Button>());
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void MG1000cTappingTheSpokenNumberSucceeds()
        {
            var data = Launch<MG1000cInteractionData>("MG1000c", "MG1000cInteraction", "\"AnswerCount\":3,\"MinValue\":1,\"MaxValue\":9");
            Play("MG1000c", data.Objective, data.Answers, data);
        }

        /// <summary>Types each column's answer from the units up, a wrong one first, until the sum is done.</summary>
        private void PlayColumns(string scene, VerticalEquationInteractionData data, System.Func<List<int>, int> columnAnswer)
        {
            Type(scene, columnAnswer(data.EquationColumns[0]) + 1);
            Assert.Equal(1, SceneContainer(scene).Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            foreach (var column in data.EquationColumns)
            {
                Frames(120);
                Type(scene, columnAnswer(column));
            }
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void MG15000AddingColumnByColumnWithCarrySucceeds()
        {
            OnLoaded("MG15000", () => AnswerSlotsLayout(Field<VerticalEquationSingleColumn>(
                SceneContainer("MG15000").Resolve<MG15000InteractionView>(), "columnPrefab").AnswerSlotGroup));
            var data = Launch<MG15000InteractionData>("MG15000", "MG15000Interaction",
                "\"MinValue\":0,\"MaxValue\":99,\"Equations\":[{\"FirstOperand\":58,\"OperatorSymbol\":\"+\",\"SecondOperand\":7}]");
            Assert.Equal(65, data.Objective);
            Assert.Equal(new[] { 2, 1 }, data.NumberOfAnswerDigitsPerColumn);
            PlayColumns("MG15000", data, column => column[0] + column[1] + (column.Count > 2 ? 1 : 0));
        }

        [Fact]
        public void MG15010SubtractingWithABorrowSucceeds()
        {
            OnLoaded("MG15010", () =>
            {
                var column = Field<VerticalEquationSingleColumn>(SceneContainer("MG15010").Resolve<MG15010InteractionView>(), "columnPrefab");
                column.gameObject.AddComponent<RectTransform>();
                AnswerSlotsLayout(column.AnswerSlotGroup);
            });
            var data = Launch<MG15010InteractionData>("MG15010", "MG15010Interaction",
                "\"MinValue\":0,\"MaxValue\":99,\"Equations\":[{\"FirstOperand\":52,\"OperatorSymbol\":\"-\",\"SecondOperand\":7}]");
            Assert.Equal(45, data.Objective);
            Assert.Equal(10, data.MiniEquations[0].BorrowedAmountAsReceiver);

            // The units need a ten borrowed from the tens before the keypad is shown.
            var columns = Field<List<VerticalEquationSingleColumn>>(SceneContainer("MG15010").Resolve<MG15010InteractionView>(), "columns");
            columns[1].BorrowButton.onClick.Invoke();
            Type("MG15010", 6);
            Assert.Equal(1, SceneContainer("MG15010").Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(120);
            Type("MG15010", 5);
            Frames(120);
            Type("MG15010", 4);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void MG15020MultiplyingColumnByColumnWithCarrySucceeds()
        {
            OnLoaded("MG15020", () =>
            {
                var column = Field<VerticalEquationMultipleColumn>(SceneContainer("MG15020").Resolve<MG15020InteractionView>(), "columnPrefab");
                column.gameObject.AddComponent<RectTransform>();
                AnswerSlotsLayout(column.AnswerSlotGroup);
            });
            var data = Launch<MG15020InteractionData>("MG15020", "MG15020Interaction",
                "\"MinValue\":0,\"MaxValue\":99,\"Equations\":[{\"FirstOperand\":47,\"OperatorSymbol\":\"x\",\"SecondOperand\":3}]");
            Assert.Equal(141, data.Objective);
            Assert.Equal(new[] { 2, 2 }, data.NumberOfAnswerDigitsPerColumn);
            PlayColumns("MG15020", data, column => column[0] * column[1] + (column.Count > 2 ? column[2] : 0));
        }

        [Fact]
        public void MG15030MultiplyingByATwoDigitNumberThenAddingTheRowsSucceeds()
        {
            OnLoaded("MG15030", () =>
            {
                var view = SceneContainer("MG15030").Resolve<MG15030InteractionView>();
                // One holder per section: first multiplication, second multiplication, addition.
                SetField(view, "columnHolders", Enumerable.Range(0, 3).Select(i =>
                {
                    var holder = new GameObject("Section" + i, typeof(RectTransform));
                    holder.transform.SetParent(view.transform, false);
                    return holder.transform;
                }).ToList());
                var column = Field<VerticalEquationMultipleColumn>(view, "columnPrefab");
                column.gameObject.AddComponent<RectTransform>();
                AnswerSlotsLayout(column.AnswerSlotGroup);
                // The second row's placeholder digit shows a text.
                Field<GameObject>(column, "multipleDigit").AddComponent<TextMeshProUGUI>();
            });
            var data = Launch<MG15030InteractionData>("MG15030", "MG15030Interaction",
                "\"MinValue\":0,\"MaxValue\":99,\"Equations\":[{\"FirstOperand\":12,\"OperatorSymbol\":\"x\",\"SecondOperand\":13}]");
            Assert.Equal(156, data.Objective);

            // 12 x 3 = 36 and 12 x 1 (the tens), column by column, then 36 + 120 = 156.
            var answers = new[] { 6, 3, 2, 1, 6, 5, 1 };
            Assert.Equal(answers.Length, data.EquationColumns.Count);
            Type("MG15030", 7);
            Assert.Equal(1, SceneContainer("MG15030").Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            foreach (var answer in answers)
            {
                Frames(120);
                Type("MG15030", answer);
            }
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Fact]
        public void MG16000AddingTwoGroupsOfItemsPicksTheirSum()
        {
            var data = Launch<MG16000InteractionData>("MG16000", "MG16000Interaction",
                "\"AnswerCount\":3,\"MinValue\":1,\"MaxValue\":9,\"AvailableItemAssets\":[\"apple\"]");
            Assert.Equal(data.EquationNumbers[0] + data.EquationNumbers[1], data.Objective);
            Play("MG16000", data.Objective, data.Answers, data);
        }

        [Fact]
        public void MG1000cThreeWrongTapsUseUpTheLivesAndFailTheRound()
        {
            var data = Launch<MG1000cInteractionData>("MG1000c", "MG1000cInteraction", "\"AnswerCount\":3,\"MinValue\":1,\"MaxValue\":9");
            Assert.True(RunUntil(() => Object.FindObjectsOfType<NumberAnswerButton>().Count(b => b.gameObject.activeInHierarchy) == 3, 600));
            for (var i = 0; i < 3; i++)
            {
                Click(data.Answers.First(a => a != data.Objective));
                Frames(120);
            }
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Fail));
            Assert.False(data.IsSuccess);
            Assert.Equal(3, data.MistakesMade);
        }

        [Theory]
        [InlineData("MG11000Interaction", "+")]
        [InlineData("MG11010Interaction", "-")]
        [InlineData("MG11040Interaction", "x")]
        [InlineData("MG11050Interaction", "/")]
        public void MG11000SeriesTypingTheEquationsAnswerSucceeds(string type, string symbol)
        {
            OnLoaded("MG11000Series", () => AnswerSlotsLayout(SceneContainer("MG11000Series").Resolve<EquationsInteractionView>().AnswerSlotGroup));
            var data = Launch<EquationsInteractionData>("MG11000Series", type, "\"MinValue\":1,\"MaxValue\":9");
            var a = data.EquationNumbers[0];
            var b = data.EquationNumbers[1];
            Assert.Equal(symbol == "+" ? a + b : symbol == "-" ? a - b : symbol == "x" ? a * b : a / b, data.Objective);
            PlayKeypad("MG11000Series", data.Objective, data);
        }

        /// <summary>The cell template sits in the board's grid layout on the scene's canvas.</summary>
        private static void InARowBoard() => OnLoaded("MG22000Series", () =>
        {
            var view = SceneContainer("MG22000Series").Resolve<InARowInteractionView>();
            var grid = new GameObject("Grid", typeof(RectTransform), typeof(Canvas), typeof(GridLayoutGroup));
            grid.transform.SetParent(view.transform, false);
            var cell = Object.Instantiate(Field<EquationsGridCellView>(view, "equationsGridCellPrefab"), grid.transform);
            cell.gameObject.AddComponent<ButtonPosNegFeedback>();
            SetField(view, "equationsGridCellPrefab", cell);
        });

        [Fact]
        public void MG22000BoardWithNoLineLeftToWinIsDealtAgain()
        {
            InARowBoard();
            var data = Launch<InARowInteractionData>("MG22000Series", "MG22000Interaction",
                "\"ColumnCount\":3,\"MinValue\":1,\"MaxValue\":40,\"TotalLives\":10");
            var view = SceneContainer("MG22000Series").Resolve<InARowInteractionView>();
            Assert.True(RunUntil(() => view.GetgridCellViews() != null, 600));
            var first = view.GetgridCellViews();
            // Wrong answers, the centre and corners first, until every row, column and diagonal holds one.
            var order = new[] { 4, 0, 8, 2, 6, 1, 3, 5, 7 };
            for (var i = 0; i < 9 && view.GetgridCellViews() == first; i++)
            {
                var (row, column) = order.Select(n => (n / 3, n % 3)).First(rc =>
                    data.GridCells[rc.Item1][rc.Item2].State == EquationsGridCellState.None &&
                    (int)data.GridCells[rc.Item1][rc.Item2].Equation.GetAnswer() != data.Objective);
                Field<Button>(first[row][column], "button").onClick.Invoke();
                Frames(120);
            }
            Assert.InRange(SceneContainer("MG22000Series").Resolve<AttemptSystemController>().CurrentMistakesRX.Value, 3, 9);
            Assert.True(RunUntil(() => view.GetgridCellViews() != first, 600), "the board was not dealt again");
            Assert.All(data.GridCells.SelectMany(row => row), cell => Assert.Equal(EquationsGridCellState.None, cell.State));
            Assert.Equal(InteractionState.Playing, data.StateRX.Value);
        }

        [Theory]
        [InlineData("MG22000Interaction")]
        [InlineData("MG22010Interaction")]
        [InlineData("MG22020Interaction")]
        [InlineData("MG22030Interaction")]
        public void MG22000SeriesALineOfRightAnswersWins(string type)
        {
            InARowBoard();
            var data = Launch<InARowInteractionData>("MG22000Series", type, "\"ColumnCount\":3,\"MinValue\":1,\"MaxValue\":9");
            var cells = SceneContainer("MG22000Series").Resolve<InARowInteractionView>().GetgridCellViews();
            Assert.Equal(3, data.GridCells.Length);

            void ClickCell(bool right)
            {
                var (row, column) = Enumerable.Range(0, 9).Select(i => (i / 3, i % 3)).First(rc =>
                    data.GridCells[rc.Item1][rc.Item2].State == EquationsGridCellState.None &&
                    ((int)data.GridCells[rc.Item1][rc.Item2].Equation.GetAnswer() == data.Objective) == right);
                Field<Button>(cells[row][column], "button").onClick.Invoke();
                Frames(120);
            }

            // The board is blocked after a wrong answer for a moment, and for good once a line is won.
            var blocker = SceneContainer("Exercise").Resolve<ExerciseInteractionBlockView>();
            ClickCell(false);
            Assert.Equal(1, SceneContainer("MG22000Series").Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            for (var i = 0; i < 8 && !blocker.gameObject.activeSelf; i++)
                ClickCell(true);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        /// <summary>The word problem's scene: a canvas with the source and destination slots (UI grids with a counter
        /// bubble) far apart; the draggable item prefab a UI image that can be dragged; the answer slots.</summary>
        private static void WordProblemScene(MonoBehaviour view)
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            canvas.transform.SetParent(view.transform, false);
            var slots = new[] { new Vector2(-500, -300), new Vector2(500, 300) }.Select(position =>
            {
                var slot = new GameObject("Slot", typeof(RectTransform), typeof(Image)).AddComponent<MultipleDragAndDropSlot>();
                slot.transform.SetParent(canvas.transform, false);
                slot.transform.position = position;
                ((RectTransform)slot.transform).sizeDelta = new Vector2(300, 300);
                // The slot's background (with its counter icon) and its character, animated between the phases,
                // then its counter bubble.
                var background = new GameObject("Background", typeof(RectTransform));
                background.transform.SetParent(slot.transform, false);
                new GameObject("Icon", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(background.transform, false);
                new GameObject("Character", typeof(RectTransform)).transform.SetParent(slot.transform, false);
                var bubble = new GameObject("Bubble", typeof(RectTransform));
                bubble.transform.SetParent(slot.transform, false);
                var count = new GameObject("Count", typeof(RectTransform), typeof(TextMeshProUGUI));
                count.transform.SetParent(bubble.transform, false);
                SetField(slot, "bubbleText", count.GetComponent<TMP_Text>());
                Placeholders.Fill(slot);
                slot.gameObject.AddComponent<ButtonPosNegFeedback>();
                return slot;
            }).ToList();
            SetField(view, "slots", slots);
            var phaseOne = Field<AnimatedPhaseOneSubview>(view, "phaseOneSubview");
            SetField(phaseOne, "sourceSlot", slots[0].transform);
            SetField(phaseOne, "destinationSlot", slots[1].transform);
            // Awake reads the slots' children, which the scene holds before it wakes.
            typeof(AnimatedPhaseOneSubview).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(phaseOne, null);
            var item = Field<DragAndDropAnswer>(view, "draggablePrefab").gameObject;
            item.AddComponent<RectTransform>();
            item.AddComponent<Image>();
            item.AddComponent<DraggableComponent>();
            AnswerSlotsLayout(Field<SingleDigitAnswerSlotGroup>(view, "answerSlotGroup"));
        }

        /// <summary>Drags the item with the mouse and drops it at the given screen point.</summary>
        private static void Drag(DragAndDropAnswer item, Vector2 to)
        {
            Input.mousePosition = to;
            Input.Press(KeyCode.Mouse0);
            item.GetComponent<DraggableComponent>().OnPointerDown();
            Frames(3);
            Input.Release(KeyCode.Mouse0);
            Frames(3);
        }

        /// <summary>Phase one: submitting the items as first laid out is wrong; with the second number of items
        /// dragged to the right slot it is right. Phase two: the equation's answer is typed.</summary>
        private void PlayWordProblem(string scene, WordProblemInteractionData data, List<DragAndDropAnswer> items,
            List<MultipleDragAndDropSlot> slots, Button submit)
        {
            // The game is set up once its keypad (for phase two) is placed.
            Assert.True(RunUntil(() => SceneContainer(scene).Resolve<KeypadView>().gameObject.activeSelf, 600));
            submit.onClick.Invoke();
            Assert.Equal(1, SceneContainer(scene).Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(120);
            for (var i = 0; i < data.EquationNumbers[1]; i++)
                Drag(items.First(item => item.AddedToSlotIndex == 0), slots[1].transform.position);
            submit.onClick.Invoke();
            Frames(240);
            Type(scene, data.Objective);
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Success));
            Assert.Equal(1, data.MistakesMade);
        }

        [Theory]
        [InlineData("MG3000Interaction", "[2,1]", 3)]
        [InlineData("MG3010Interaction", "[3,1]", 2)]
        public void MG3000SeriesWordProblemIsShownWithItemsThenTyped(string type, string numbers, int objective)
        {
            OnLoaded("MG3000Series", () => WordProblemScene(SceneContainer("MG3000Series").Resolve<WordProblemInteractionView>()));
            var data = Launch<WordProblemInteractionData>("MG3000Series", type,
                "\"AvailableItemAssets\":[\"apple\"],\"EquationNumbers\":" + numbers);
            Assert.Equal(objective, data.Objective);
            var view = SceneContainer("MG3000Series").Resolve<WordProblemInteractionView>();
            PlayWordProblem("MG3000Series", data, view.Draggables, view.Slots, Field<Button>(view, "submitButton"));
        }

        [Fact]
        public void MG3020SharingItemsIntoGroupsThenTypingTheQuotient()
        {
            OnLoaded("MG3020", () => WordProblemScene(SceneContainer("MG3020").Resolve<MG3020InteractionView>()));
            var data = Launch<WordProblemInteractionData>("MG3020", "MG3020Interaction",
                "\"MinValue\":1,\"MaxValue\":12,\"AvailableItemAssets\":[\"apple\"]");
            Assert.Equal(data.EquationNumbers[0] / data.EquationNumbers[1], data.Objective);
            var view = SceneContainer("MG3020").Resolve<MG3020InteractionView>();
            PlayWordProblem("MG3020", data, view.Draggables, view.Slots, Field<Button>(view, "submitButton"));
        }
    }
}
