/*
 * Lays out and animates the long multiplication columns the controller generated. Init clones one
 * column object per entry of data.EquationColumns into its section's holder, sizes the two rule
 * lines, colours digits by place and leaves only the first multiplication holder visible. The
 * controller then moves the selection with GoToNextColumn within a section, and with
 * EnableSecondMultiplyView and EnableAdditionView at section starts. Both section-start methods
 * use the boundary indices Init stores. CompleteFinalColumn and GetAllAnswerSlots serve the end of
 * the exercise.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15030
{
    /// <summary>
    /// Represents the view that is custom for this interaction.
    /// </summary>
    public class MG15030InteractionView : BaseInteractionView
    {
        [SerializeField]
        private List<Transform> columnHolders = new List<Transform>();

        [SerializeField]
        private VerticalEquationMultipleColumn columnPrefab;

        [SerializeField]
        private TMP_Text multiplyLabel;
        
        [SerializeField]
        private TMP_Text additionLabel;

        [SerializeField]
        private RectTransform multiplyLine;
        
        [SerializeField]
        private RectTransform additionLine;


        private List<VerticalEquationMultipleColumn> columns;

        private float columnWidth = 130f;
        /// <summary>
        /// First column of the second multiplication row, equal to FirstRowDigitCount.
        /// </summary>
        private int secondMultiplyColumnIndex;
        /// <summary>
        /// First addition column, FirstRowDigitCount × SecondRowDigitCount.
        /// </summary>
        private int additionColumnIndex;

        public UniTask Init(MG15030InteractionData data)
        {
            secondMultiplyColumnIndex = data.FirstRowDigitCount;
            additionColumnIndex = data.FirstRowDigitCount * data.SecondRowDigitCount;
            columns = new List<VerticalEquationMultipleColumn>();

            for (int i = 0; i < data.EquationColumns.Count; i++)
            {
                EquationSection section = GetSectionByColumnIndex(data, i);
                // columnHolders is indexed by the section's integer value, so the list's order in
                // the inspector must follow EquationSection. Each column is told whether it is the
                // last and the first overall.
                var column = Instantiate(columnPrefab, columnHolders[(int)section]);
                column.Init(data, i, i == data.EquationColumns.Count - 1,  i == 0, section);
                columns.Add(column);
            }

            // Both lines span the answer's digit count plus two column widths; Objective 1035
            // gives 130 × 6 = 780 units.
            multiplyLine.sizeDelta = new Vector2((columnWidth * (MathHelper.GetDigitsInNumber(data.Objective).Count + 2)), multiplyLine.sizeDelta.y);
            additionLine.sizeDelta = new Vector2((columnWidth * (MathHelper.GetDigitsInNumber(data.Objective).Count + 2)), additionLine.sizeDelta.y);

            // Hidden only after cloning, so this change is not carried into the clones.
            columnPrefab.gameObject.SetActive(false);
            multiplyLabel.text = MathHelper.GetOperatorInTextForm(EquationOperator.multiply);
            // Moved to last sibling so each label follows the columns in its parent's order.
            multiplyLabel.transform.SetAsLastSibling();
            
            additionLabel.text = MathHelper.GetOperatorInTextForm(EquationOperator.plus);
            additionLabel.transform.SetAsLastSibling();
            
            // Holder 0 stays visible; holders 1 and 2 remain hidden until the controller reaches
            // their sections.
            for (int i = 1; i < columnHolders.Count; i++)
            {
                columnHolders[i].gameObject.SetActive(false);
            }
            //assign colors
            UpdateNumericalColors();
            additionLine.gameObject.SetActive(false);
            
            return UniTask.CompletedTask;
        }

        public void UpdateAnswerViewWithUserInput(string userInput, int currentColumn)
        {
            columns[currentColumn].UpdateAnswerViewWithUserInput(userInput);
        }

        private void UpdateNumericalColors()
        {
            for (int i = 0; i < columns.Count; i++)
            {
                if (i < additionColumnIndex)
                {
                    // Place per column: with F = 2, first-row columns 0 and 1 get 0 and 1, and
                    // second-row columns 2 and 3 get 1 and 2, shifted one place; every later row
                    // also shifts by one.
                    int index = i % secondMultiplyColumnIndex;
                    if (i >= secondMultiplyColumnIndex)
                    {
                        index += 1;
                    }
                    columns[i].UpdateColorByNumericalQuantity((ColorHelper.NumericalQuantity)index);
                }
                else
                {
                    // Addition columns count place from 0 at additionColumnIndex, capped at the
                    // number of EquationSection values; with three values, the fifth addition
                    // column gets 3.
                    columns[i].UpdateColorByNumericalQuantity((ColorHelper.NumericalQuantity)Mathf.Min(i - additionColumnIndex,(Enum.GetValues(typeof(EquationSection)).Length)));
                }
            }
        }

        /// <summary>
        /// Displays visual feedback based on the player interaction.
        /// </summary>
        /// <param name="isCorrect">If player gave a correct answer.</param>
        public void ShowFeedback(bool isCorrect, int currentColumn)
        {
            // Out-of-range columns are ignored. A correct answer flashes the group's last child
            // and a wrong one flashes the group itself; a missing component is skipped.
            if (columns.Count - 1 >= currentColumn)
            {
                ButtonPosNegFeedback currentFeedbackButton;
                if (isCorrect)
                {
                    var childCount = columns[currentColumn].AnswerSlotGroup.transform.childCount;
                    currentFeedbackButton = columns[currentColumn].AnswerSlotGroup.transform.GetChild(childCount - 1).GetComponent<ButtonPosNegFeedback>();
                }
                else
                {
                    currentFeedbackButton = columns[currentColumn].AnswerSlotGroup.GetComponent<ButtonPosNegFeedback>();
                }
                
                currentFeedbackButton?.ShowFeedback(isCorrect);
            }
        }

        public async void GoToNextColumn(int nextColumn, EquationSection section, bool ignoreCarryOver)
        {
            // The previous column carries over when its answer has more than one slot, unless the
            // caller says to ignore it. Its first slot is animated to this column's carry view
            // before the selection moves.
            bool hasCarryOver = columns[nextColumn - 1].AnswerSlotGroup.Slots.Length > 1 && !ignoreCarryOver;
            if (hasCarryOver)
            {
                // Being async void, this returns to the controller at this await, so the keypad is
                // cleared and resized while the animation plays, and the selection changes only
                // afterwards.
                await columns[nextColumn - 1].AnswerSlotGroup.Slots[0].GetComponent<AnimatedCarryOver>().Animate(columns[nextColumn].CarryOverView.transform.position);
                
            }
            switch (section)
            {
                // section is that of the column just answered; each case passes its own test for
                // the second ToggleSelected argument: column 0 in the first row, column
                // secondMultiplyColumnIndex + 1 in the second.
                case EquationSection.FirstMultiplication:
                    columns[nextColumn - 1].ToggleSelected(false, nextColumn - 1 == 0);
                    columns[nextColumn].ToggleSelected(true, false, hasCarryOver);
                    break;
                case EquationSection.SecondMultiplication:
                    columns[nextColumn - 1].ToggleSelected(false, nextColumn - 1 == (secondMultiplyColumnIndex + 1));
                    columns[nextColumn].ToggleSelected(true, nextColumn == secondMultiplyColumnIndex + 1, hasCarryOver);
                    break;
                case EquationSection.Addition:
                default:
                    columns[nextColumn - 1].ToggleSelected(false);
                    columns[nextColumn].ToggleSelected(true, true, hasCarryOver);
                    break;
            }
        }

        public void CompleteFinalColumn(int finalColumnIndex)
        {
            // Deselects every column.
            for (int i = 0; i < columns.Count; i++)
            {
                columns[i].ToggleSelected(false);
            }
        }

        public void EnableSecondMultiplyView()
        {
            // Deselects the whole first row. Column secondMultiplyColumnIndex + 1 is indexed
            // directly, so it must exist.
            for (int i = 0; i < secondMultiplyColumnIndex; i++)
            {
                columns[i].ToggleSelected(false);
            }
            columns[secondMultiplyColumnIndex-1].ToggleSelected(false);
            columns[secondMultiplyColumnIndex].ToggleSelected(true, false, false, false);
            columns[secondMultiplyColumnIndex+1].ToggleSelected(false, true, false, false);
            columnHolders[1].gameObject.SetActive(true);
        }

        public void EnableAdditionView()
        {
            // Deselects every multiplication column and hides its answer area, then selects the
            // first addition column. Holder 0 stays on while holder 1 is switched off.
            for (int i = 0; i < (additionColumnIndex); i++)
            {
                columns[i].ToggleSelected(false);
                columns[i].HideAnswerArea();
            }
            columns[additionColumnIndex].ToggleSelected(true, true, false, false);
            columnHolders[1].gameObject.SetActive(false);
            columnHolders[2].gameObject.SetActive(true);
            additionLine.gameObject.SetActive(true);
        }

        public List<SingleDigitAnswerSlot> GetAllAnswerSlots()
        {
            List<SingleDigitAnswerSlot> slots = new List<SingleDigitAnswerSlot>();
            foreach (var column in columns)
            {
                // Only columns whose answer group is active and enabled contribute their last
                // slot. Reversing the list makes the controller's pulses run from the last column
                // back to the first.
                if (column.AnswerSlotGroup.isActiveAndEnabled)
                {
                    slots.Add(column.AnswerSlotGroup.Slots[column.AnswerSlotGroup.Slots.Length-1]);
                }
            }
            slots.Reverse();
            return slots;
        }

        private EquationSection GetSectionByColumnIndex(MG15030InteractionData data, int index)
        {
            // Same boundaries as the controller's GetCurrentSection; with F = 2, columns 0–1 go to
            // FirstMultiplication, 2–3 to SecondMultiplication and the rest to Addition.
            if (index < data.FirstRowDigitCount)
            {
                return EquationSection.FirstMultiplication;
            }

            if (index < (data.FirstRowDigitCount * 2))
            {
                return EquationSection.SecondMultiplication;
            }

            return EquationSection.Addition;
        }
    }
}
