/*
 * Draws the MG15010 exercise as a row of column objects cloned from a prefab, one per mini
 * equation, and drives their selection, answer feedback and borrowing animations. The controller
 * calls Init once, then GoToColumn, ShowFeedback and PlayBorrowAnimation with its current column
 * index. Borrow clicks flow back through BorrowButtonClickedRx. The columns list is indexed
 * exactly like data.MiniEquations, so one index addresses both.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15010
{
    public class MG15010InteractionView : BaseInteractionView
    {
        [SerializeField] private VerticalEquationSingleColumn columnPrefab;
        [SerializeField] private TMPro.TMP_Text equationLabel;
        [SerializeField] private RectTransform line;
        /// <summary>
        /// Emits the index of the giving column when its borrow button is clicked.
        /// </summary>
        public ISubject<int> BorrowButtonClickedRx { get; } = new Subject<int>();
        /// <summary>
        /// Width per column, in UI units, used only to size the line.
        /// </summary>
        private float columnWidth = 145f;
        private List<VerticalEquationSingleColumn> columns;

        public UniTask Init(MG15010InteractionData data, int columnIndexToBorrowFrom)
        {
            columns = new List<VerticalEquationSingleColumn>();

            for (int i = 0; i < data.MiniEquations.Count; i++)
            {
                // Clones share the prefab's parent, so they sit in the same container.
                VerticalEquationSingleColumn createdColumn = Instantiate(columnPrefab, columnPrefab.transform.parent);
                createdColumn.Init(data.MiniEquations[i], i == data.MiniEquations.Count - 1, i == 0);
                columns.Add(createdColumn);
            }

            // Adds one extra column of width: 3 columns give 145 × 4 = 580.
            line.sizeDelta = new Vector2(columnWidth * (data.MiniEquations.Count + 1) , line.sizeDelta.y);

            // The prefab is hidden only after all clones are made, so the clones keep the active
            // state they copied.
            columnPrefab.gameObject.SetActive(false);

            // Moving the label to last sibling places it after the cloned columns in its parent.
            equationLabel.transform.SetAsLastSibling();

            GoToColumn(0, columnIndexToBorrowFrom);

            return UniTask.CompletedTask;
        }

        public void UpdateAnswerViewWithUserInput(string userInput, int currentColumn)
        {
            columns[currentColumn].UpdateAnswerViewWithUserInput(userInput);
        }

        public void ShowFeedback(bool isCorrect, int currentColumn)
        {
            // Indexes outside the column list are ignored.
            if (columns.Count - 1 >= currentColumn)
            {
                ButtonPosNegFeedback button;
                if (isCorrect)
                {
                    // A correct answer flashes the last answer slot; a wrong one flashes the whole
                    // slot group.
                    int slotCount = columns[currentColumn].AnswerSlotGroup.transform.childCount;
                    button = columns[currentColumn].AnswerSlotGroup.transform.GetChild(slotCount - 1)
                        .GetComponent<ButtonPosNegFeedback>();
                }
                else
                {
                    button = columns[currentColumn].AnswerSlotGroup.GetComponent<ButtonPosNegFeedback>();
                }

                button.ShowFeedback(isCorrect, false);
            }
        }

        public async UniTask PlayBorrowAnimation(int currentColumn, int lastColumnIndexToBorrowFrom)
        {
            // A 300 ms pause comes before the giver's button is hidden and the animation starts.
            await UniTask.Delay(300);
            columns[lastColumnIndexToBorrowFrom].ToggleBorrowButton(false);

            // Walks from the column next to the giver down to the receiver. For current 0 and
            // giver 2, it animates toward column 1, lets column 1 take its borrowed amount, then
            // animates toward column 0 with the final flag set.
            for (int i = lastColumnIndexToBorrowFrom - 1; i >= currentColumn; i--)
            {
                await columns[lastColumnIndexToBorrowFrom].AnimateBorrowingAsGiver(columns[i].transform.position.x, i == currentColumn);
                if (i != currentColumn)
                {
                    columns[i].BorrowAmount();
                }
            }

            // The receiver animation runs last, after every step toward it.
            await columns[currentColumn].AnimateBorrowingAsReceiver();
        }

        public void GoToColumn(int columnIndex, int columnIndexToBorrowFrom = -1)
        {
            // Column 0 has no earlier column to deselect.
            if (columnIndex > 0)
            {
                columns[columnIndex - 1].ToggleSelected(false, false);
            }

            columns[columnIndex].ToggleSelected(true, false);

            // A borrow source hides the answer area until the borrow is made and shows the button
            // on the giver.
            if (columnIndexToBorrowFrom != -1)
            {
                columns[columnIndex].HideAnswerAreaAndShrinkColumn();
                columns[columnIndexToBorrowFrom].ToggleBorrowButton(true);

                // First() limits the subscription to one click, so each prompt sends one index.
                columns[columnIndexToBorrowFrom].BorrowButton
                    .OnClickAsObservable()
                    .First()
                    .Subscribe(x =>
                    {
                        BorrowButtonClickedRx.OnNext(columnIndexToBorrowFrom);
                    }).AddTo(this);
            }
        }

        public void CompleteFinalColumn(int finalColumnIndex)
        {
            columns[finalColumnIndex].ToggleSelected(false, false);
        }

        public List<SingleDigitAnswerSlot> GetAllAnswerSlots()
        {
            List<SingleDigitAnswerSlot> allAnswerSlots = new List<SingleDigitAnswerSlot>();

            foreach (VerticalEquationSingleColumn column in columns)
            {
                // Takes the last slot of each column; after Reverse the list starts at the last
                // column.
                allAnswerSlots.Add(column.AnswerSlotGroup.Slots[column.AnswerSlotGroup.Slots.Length - 1]);
            }

            allAnswerSlots.Reverse();
            return allAnswerSlots;
        }
    }
}
