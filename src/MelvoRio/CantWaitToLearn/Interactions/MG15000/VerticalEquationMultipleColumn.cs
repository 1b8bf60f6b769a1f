/*
 * Draws one column of a multi-digit vertical equation with two digit rows, an indicator for each
 * row, an answer slot group and a carry-over label. One Init overload serves MG15020 data and the
 * other serves MG15030 data split into sections. Either must run first, since it caches the
 * RectTransform and the column's numbers and shows or hides the answer slots. After that,
 * ToggleSelected moves focus on and off the column, UpdateAnswerViewWithUserInput copies typed
 * digits into the slots, and the hide methods remove or collapse the answer area.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.MG15020;
using MelvoRio.CantWaitToLearn.Interactions.MG15030;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    public class VerticalEquationMultipleColumn : MonoBehaviour
    {
        [SerializeField] private Image firstDigitSelectionIndicator;
        [SerializeField] private Image secondDigitSelectionIndicator;
        [SerializeField] private TMP_Text firstDigit;
        [SerializeField] private TMP_Text secondDigit;
        [SerializeField] private GameObject multipleDigit;
        [SerializeField] private SingleDigitAnswerSlotGroup equationSlotGroup;

        [Header("Carrying over")]
        [SerializeField] private GameObject carryOverView;
        [SerializeField] private TMP_Text carryOverDigit;

        private RectTransform rectTransform;
        /// <summary>
        /// Height the column collapses to when its answer area is hidden.
        /// </summary>
        private float noAnswerHeight = 350f;
        private List<int> columnData;
        /// <summary>
        /// Colour given to the answer slots when the column loses focus. Only
        /// UpdateColorByNumericalQuantity sets it.
        /// </summary>
        private Color numericalColor;
        /// <summary>
        /// Downward shift, in anchored units, of the answer slots in the second multiplication
        /// section.
        /// </summary>
        private float answerSlotOffset = 160f;

        public SingleDigitAnswerSlotGroup AnswerSlotGroup => equationSlotGroup;

        public GameObject CarryOverView => carryOverView;

        public UniTask Init(MG15020InteractionData data, int columnIndex, bool isMostLeftColumn, bool isSelected)
        {
            columnData = data.EquationColumns[columnIndex];
            rectTransform = GetComponent<RectTransform>();

            // columnIndex must be valid in both EquationColumns and NumberOfAnswerDigitsPerColumn.
            equationSlotGroup.Init(data.NumberOfAnswerDigitsPerColumn[columnIndex]);
            equationSlotGroup.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            // Answer slots show only on the selected column. The colour set next comes from
            // casting columnIndex to a NumericalQuantity, so column 0 gets the first quantity's
            // colour, column 1 the next, and so on.
            equationSlotGroup.gameObject.SetActive(isSelected);

            //init the colors
            UpdateColorByNumericalQuantity((ColorHelper.NumericalQuantity)columnIndex);

            //init the visual representation.
            firstDigit.text = data.EquationColumns[columnIndex][0].ToString();
            // Only column 0 shows a second-row digit; other columns leave it blank and switch its
            // indicator off.
            if (columnIndex == 0)
            {
                secondDigit.text = data.EquationColumns[columnIndex][1].ToString();
            }
            else
            {
                secondDigit.text = "";
                secondDigitSelectionIndicator.enabled = false;
            }


            //convert 0 to empty in the most left column.
            if (isMostLeftColumn)
            {
                // A zero in the leftmost column is blanked: a leftmost column of [0,7] shows
                // nothing above the 7.
                if (firstDigit.text == "0")
                {
                    firstDigit.text = "";
                }
                if (secondDigit.text == "0")
                {
                    secondDigit.text = "";
                }
            }

            // Only the first-row indicator follows isSelected here; for column 0 the second-row
            // indicator is left unchanged.
            firstDigitSelectionIndicator.enabled = isSelected;

            // A list longer than two entries counts as a carry, and its last value becomes the
            // label: for [5,8,1] the label is the text form of plus followed by 1. The label stays
            // hidden until ToggleSelected shows it.
            if (HasCarryOver(data.EquationColumns[columnIndex]))
            {
                carryOverDigit.text = MathHelper.GetOperatorInTextForm(EquationOperator.plus) + data.EquationColumns[columnIndex].Last().ToString();
            }
            carryOverView.SetActive(false);
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Unlike the MG15020 overload, this one sets no colours, and it switches on both row
        /// indicators when selected.
        /// </summary>
        public UniTask Init(MG15030InteractionData data, int columnIndex, bool isMostLeftColumn, bool isSelected, EquationSection section)
        {
            columnData = data.EquationColumns[columnIndex];
            rectTransform = GetComponent<RectTransform>();

            equationSlotGroup.Init(data.NumberOfAnswerDigitsPerColumn[columnIndex]);
            // In the second multiplication section the extra digit joins the slot group. It shows
            // "0" only in the column at FirstRowDigitCount, and the whole group drops by 160
            // units.
            if (section == EquationSection.SecondMultiplication)
            {
                multipleDigit.GetComponentInChildren<TMP_Text>().text = columnIndex == data.FirstRowDigitCount ? "0" : "";
                equationSlotGroup.AddItemToGroup(multipleDigit, true);
                equationSlotGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -answerSlotOffset);
            }
            else
            {
                equationSlotGroup.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            }
            equationSlotGroup.gameObject.SetActive(isSelected);

            //init the visual representation.
            firstDigit.text = data.EquationColumns[columnIndex][0].ToString();
            secondDigit.text = "";
            // In the addition section the second-row digit is the column's own second value;
            // otherwise it is read from another column. With FirstRowDigitCount 3 and
            // SecondRowDigitCount 2, column 1 reads EquationColumns[3][1], column 3 reads index
            // (3-3)*3 = 0, column 4 reads index (4-3)*3 = 3, and column 2 stays blank.
            if (section == EquationSection.Addition)
            {
                secondDigit.text = data.EquationColumns[columnIndex][1].ToString();
            }
            else if (columnIndex < data.SecondRowDigitCount)
            {
                secondDigit.text = data.EquationColumns[columnIndex * data.FirstRowDigitCount][1].ToString();
            }
            else if (columnIndex >= data.FirstRowDigitCount)
            {
                int secondRowColumnIndex = columnIndex - data.FirstRowDigitCount;
                if (secondRowColumnIndex < data.SecondRowDigitCount)
                {
                    secondDigit.text = data.EquationColumns[secondRowColumnIndex * data.FirstRowDigitCount][1].ToString();
                }
            }


            //convert 0 to empty in the most left column.
            if (isMostLeftColumn)
            {
                if (firstDigit.text == "0")
                {
                    firstDigit.text = "";
                }
                if (secondDigit.text == "0")
                {
                    secondDigit.text = "";
                }
            }
            firstDigitSelectionIndicator.enabled = isSelected;
            secondDigitSelectionIndicator.enabled = isSelected;

            if (HasCarryOver(data.EquationColumns[columnIndex]))
            {
                carryOverDigit.text = MathHelper.GetOperatorInTextForm(EquationOperator.plus) + data.EquationColumns[columnIndex].Last().ToString();
            }
            carryOverView.SetActive(false);
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// The colour is also stored so ToggleSelected can tint the answer slots with it when focus
        /// is lost.
        /// </summary>
        public void UpdateColorByNumericalQuantity(ColorHelper.NumericalQuantity numericalQuantity)
        {
            numericalColor = ColorHelper.GetColorByNumericalQuantity(numericalQuantity);

            firstDigit.color = numericalColor;
            secondDigit.color = numericalColor;
        }

        /// <summary>
        /// Two entries are the column's digits; anything beyond them is treated as a carry.
        /// </summary>
        private bool HasCarryOver(List<int> equation)
        {
            return equation.Count > 2;
        }

        public void HideAnswerArea()
        {
            AnswerSlotGroup.SetActive(false);
        }


        /// <summary>
        /// rectTransform is cached in Init, so this must not run before Init.
        /// </summary>
        public void HideAnswerAreaAndShrinkColumn()
        {
            HideAnswerArea();
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, noAnswerHeight);
        }

        /// <summary>
        /// Updates the answer view with user input.
        /// </summary>
        /// <param name="userInput">User input.</param>
        public void UpdateAnswerViewWithUserInput(string userInput)
        {
            if (string.IsNullOrEmpty(userInput))
            {
                AnswerSlotGroup.Clear();
            }
            else
            {
                AnswerSlotGroup.Set(userInput);
            }
        }

        /// <summary>
        /// The carry-over view is set on every call, so passing false hides it again. When
        /// deselecting, the slots lose focus and take numericalColor only if loseFocus is true. The
        /// slots stay visible either way.
        /// </summary>
        public void ToggleSelected(bool firstDigitSelected, bool secondDigitSelected = false, bool showCarryOver = false, bool loseFocus = true)
        {
            firstDigitSelectionIndicator.enabled = firstDigitSelected;
            secondDigitSelectionIndicator.enabled = secondDigitSelected;
            carryOverView.SetActive(showCarryOver);
            if (firstDigitSelected)
            {
                AnswerSlotGroup.gameObject.SetActive(true);
            }
            else if (loseFocus)
            {
                AnswerSlotGroup.LoseFocus();
                AnswerSlotGroup.SetColor(numericalColor);
            }
        }

    }
}
