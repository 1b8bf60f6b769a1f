/*
 * Draws a vertical multiplication layout as columns cloned from a prefab, one per entry in
 * data.EquationColumns. It updates their selection, typed input and feedback as the caller moves
 * through them by index. On moving on, a carry digit from a column with more than one answer slot
 * is animated into the next column's carry view before the selection changes.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15020
{
    public class MG15020InteractionView : BaseInteractionView
    {
        [SerializeField] private VerticalEquationMultipleColumn columnPrefab;
        [SerializeField] private TMPro.TMP_Text equationLabel;
        [SerializeField] private RectTransform line;
        private float columnWidth = 145f;
        private List<VerticalEquationMultipleColumn> columns;

        public UniTask Init(MG15020InteractionData data)
        {
            columns = new List<VerticalEquationMultipleColumn>();

            for (int i = 0; i < data.EquationColumns.Count; i++)
            {
                VerticalEquationMultipleColumn createdColumn = Instantiate(columnPrefab, columnPrefab.transform.parent);
                // Each column is given the full data together with its own index.
                createdColumn.Init(data, i, i == data.EquationColumns.Count - 1, i == 0);
                columns.Add(createdColumn);
            }

            // Line width follows the digit count of the objective plus one: 3 digits give 145 × 4
            // = 580.
            line.sizeDelta = new Vector2(columnWidth * (MathHelper.GetDigitsInNumber(data.Objective).Count + 1) , line.sizeDelta.y);

            columnPrefab.gameObject.SetActive(false);

            // The label always shows the multiply sign.
            equationLabel.text = MathHelper.GetOperatorInTextForm(EquationOperator.multiply);
            equationLabel.transform.SetAsLastSibling();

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
                    int slotCount = columns[currentColumn].AnswerSlotGroup.transform.childCount;
                    // A correct answer flashes the last answer slot; a wrong one flashes the whole
                    // slot group.
                    button = columns[currentColumn].AnswerSlotGroup.transform.GetChild(slotCount - 1).GetComponent<ButtonPosNegFeedback>();
                }
                else
                {
                    button = columns[currentColumn].AnswerSlotGroup.GetComponent<ButtonPosNegFeedback>();
                }
                
                button.ShowFeedback(isCorrect, false);
            }
        }

        public async void GoToNextColumn(int nextColumn)
        {
            // More than one answer slot in the previous column is taken as a carry, and slot 0
            // holds the digit that is animated.
            bool hasCarryOver = columns[nextColumn - 1].AnswerSlotGroup.Slots.Length > 1;
            if (hasCarryOver)
            {
                // The selection change waits for the carry animation to finish.
                await columns[nextColumn - 1].AnswerSlotGroup.Slots[0].GetComponent<AnimatedCarryOver>().Animate(columns[nextColumn].CarryOverView.transform.position);
            }
            // The second flag is true only when leaving column 0.
            columns[nextColumn - 1].ToggleSelected(false, nextColumn == 1);
            columns[nextColumn].ToggleSelected(true, false, hasCarryOver);
        }

        public void CompleteFinalColumn(int finalColumnIndex)
        {
            // Every column is deselected, whatever index is passed.
            for (int i = 0; i < columns.Count; i++)
            {
                columns[i].ToggleSelected(false);
            }
        }

        public List<SingleDigitAnswerSlot> GetAllAnswerSlots()
        {
            List<SingleDigitAnswerSlot> allAnswerSlots = new List<SingleDigitAnswerSlot>();

            foreach (VerticalEquationMultipleColumn column in columns)
            {
                // Takes the last slot of each column, reversed so the list starts at the last
                // column.
                allAnswerSlots.Add(column.AnswerSlotGroup.Slots[column.AnswerSlotGroup.Slots.Length - 1]);
            }

            allAnswerSlots.Reverse();
            return allAnswerSlots;
        }
    }
}
