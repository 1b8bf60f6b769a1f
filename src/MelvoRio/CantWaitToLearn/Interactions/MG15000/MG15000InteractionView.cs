/*
 * Builds one VerticalEquationSingleColumn per equation column from a hidden template and steps the
 * user through them. Init must run first because it creates the column list that every other
 * method indexes. Column 0 starts selected and the last column is treated as the leftmost.
 * GoToNextColumn moves selection one column on, first flying any carried digit across, and
 * GetAllAnswerSlots collects each column's final slot.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    public class MG15000InteractionView : BaseInteractionView
    {
        [SerializeField] private VerticalEquationSingleColumn columnPrefab;
        [SerializeField] private TMP_Text equationLabel;

        [SerializeField] private RectTransform line;
        private float columnWidth = 145;

        private List<VerticalEquationSingleColumn> columns;

        public UniTask Init(MG15000InteractionData data)
        {
            columns = new List<VerticalEquationSingleColumn>();

            for (int i = 0; i < data.EquationColumns.Count; i++)
            {
                // Clones are placed beside the template under its parent. The template is hidden
                // afterwards so it never shows as an extra column.
                VerticalEquationSingleColumn column = Instantiate(columnPrefab, columnPrefab.transform.parent);
                column.Init(data, i, i == data.EquationColumns.Count - 1, i == 0);
                columns.Add(column);
            }

            // The line spans one column more than there are: with 3 columns it is 145 * 4 = 580
            // wide.
            line.sizeDelta = new Vector2(columnWidth * (data.EquationColumns.Count + 1), line.sizeDelta.y);
            columnPrefab.gameObject.SetActive(false);
            // Moving the label to the end keeps it after all newly added columns in sibling order.
            equationLabel.transform.SetAsLastSibling();

            return UniTask.CompletedTask;
        }

        public void UpdateAnswerViewWithUserInput(string userInput, int currentColumn)
        {
            columns[currentColumn].UpdateAnswerViewWithUserInput(userInput);
        }

        public void ShowFeedback(bool isCorrect, int currentColumn)
        {
            // Indexes past the last column are ignored, so feedback requested after the final
            // column does nothing.
            if (columns.Count - 1 >= currentColumn)
            {
                // A correct answer flashes the last slot of the column's group; a wrong one
                // flashes the whole group.
                var feedback = isCorrect ? columns[currentColumn].AnswerSlotGroup
                    .transform.GetChild(columns[currentColumn].AnswerSlotGroup.transform.childCount - 1)
                    .GetComponent<ButtonPosNegFeedback>() : columns[currentColumn].AnswerSlotGroup.GetComponent<ButtonPosNegFeedback>();
                feedback.ShowFeedback(isCorrect);
            }
        }

        /// <summary>
        /// Being async void, it returns to its caller at the first await, and the selection switch
        /// runs only after the carry animation finishes.
        /// </summary>
        public async void GoToNextColumn(int nextColumn)
        {
            // A previous column with more than one answer slot produced a carry. Its first slot
            // holds the carried digit, which flies to the next column's carry-over view.
            var hasCarryOver = columns[nextColumn - 1].AnswerSlotGroup.Slots.Length > 1;
            if (hasCarryOver)
            {
                await columns[nextColumn - 1].AnswerSlotGroup.Slots[0].GetComponent<AnimatedCarryOver>().Animate(columns[nextColumn].CarryOverView.transform.position);
            }
            columns[nextColumn - 1].ToggleSelected(false);
            columns[nextColumn].ToggleSelected(true, hasCarryOver);
        }

        public void CompleteFinalColumn(int finalColumnIndex)
        {
            columns[finalColumnIndex].ToggleSelected(false);
        }

        /// <summary>
        /// Gets the last answer slot of every column, in reverse column order.
        /// </summary>
        /// <returns>The answer slots.</returns>
        public List<SingleDigitAnswerSlot> GetAllAnswerSlots()
        {
            //load a list of answer slots in the reverse order
            var answerSlots = new List<SingleDigitAnswerSlot>();
            foreach (var column in columns)
            {
                answerSlots.Add(column.AnswerSlotGroup.Slots[column.AnswerSlotGroup.Slots.Length - 1]);
            }
            answerSlots.Reverse();
            return answerSlots;
        }
    }
}
