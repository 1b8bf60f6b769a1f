/*
 * Runs a long multiplication as one ordered list of answer columns. GenerateInteraction builds one
 * row of single-digit multiplications per digit of the second number, each row with one column per
 * digit of the first number. It then appends the columns that add two partial products, all stored
 * in data before the view is built from it. CheckAnswer walks columnIndex through that list and
 * takes plus or multiply from the column's section. When columnIndex reaches the second row or the
 * first addition column, it asks the view to switch sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15030
{
    public class MG15030InteractionController : BaseInteractionController<MG15030InteractionData>
    {
        [Inject]
        private MathHelper mathHelper;

        [Inject]
        protected MG15030InteractionView view;

        [Inject]
        protected KeypadController keypadController;

        [Inject]
        private EquationOperator equationOperator;

        private ButtonPosNegFeedback lastClickedButton = null;

        /// <summary>
        /// Position in the combined list: FirstRowDigitCount × SecondRowDigitCount multiplication
        /// columns first, then the addition columns.
        /// </summary>
        private int columnIndex;

        protected override async UniTask Init()
        {
            GenerateInteraction();

            await view.Init(data);

            InitAndPositionKeyboard();
        }

        private void GenerateInteraction()
        {
            var equationSettings = new EquationSettings(
                data.MinValue < 0, // allow negative
                false, // allow zero division
                data.MinValue < 0, // allow negative answer. Allow negative answer + number negative is not allowed
                data.AllowCarryOverOrBorrowing,
                data.MinValue,
                data.MaxValue,
                data.Equations.Count > 0,
                data.Equations);

            var equation = mathHelper.GenerateEquation(equationOperator, equationSettings, 1000);

            data.Objective = (int)equation.GetAnswer();
            data.EquationColumns = new List<List<int>>();
            data.NumberOfAnswerDigitsPerColumn = new List<int>();

            var firstNumberDigits = MathHelper.GetDigitsInNumber(equation.Numbers[0]);
            firstNumberDigits.Reverse();
            var secondNumberDigits = MathHelper.GetDigitsInNumber(equation.Numbers[1]);
            secondNumberDigits.Reverse();

            // These counts set the section boundaries here and in the view; for example, 23 × 45
            // gives 2 and 2, so columns 0–3 are multiplications and addition starts at column 4.
            data.FirstRowDigitCount = firstNumberDigits.Count;
            data.SecondRowDigitCount = secondNumberDigits.Count;

            for (int i = 0; i < secondNumberDigits.Count; i++)
            {
                // Each call appends one column per first-number digit and starts its carry at 0,
                // so carries never pass between rows.
                GenerateSingleDigitMultiply(firstNumberDigits, secondNumberDigits[i], i > 0);
            }

            // The two addends are N0 × d and N0 × (N1 − d), where d is element 0 of the reversed
            // second-number digits, so they always sum to the full product; for 23 × 45 with d = 5
            // they are 115 and 920, giving 1035.
            var finalEquationAnswer = new EntryEquation((int)new EntryEquation(equation.Numbers[0], EquationOperator.multiply, secondNumberDigits[0]).GetAnswer(), EquationOperator.plus, (int)new EntryEquation(equation.Numbers[0], EquationOperator.multiply, equation.Numbers[1] - secondNumberDigits[0]).GetAnswer());

            var allAnswerDigits = MathHelper.GetDigitsInNumber(finalEquationAnswer.Numbers[0]);
            allAnswerDigits.Reverse();
            var finalDigits = MathHelper.GetDigitsInNumber(finalEquationAnswer.Numbers[1]);
            finalDigits.Reverse();

            // Appends the addition columns after every multiplication column; 115 and 920 give
            // three of them.
            GenerateAdditionEquation(allAnswerDigits, finalDigits);
            print("ss");
        }

        private void GenerateSingleDigitMultiply(List<int> firstNumberDigits, int secondNumberDigit, bool isMultiple = false)
        {
            var carryOver = 0;

            for (int i = 0; i < firstNumberDigits.Count; i++)
            {
                var currentRow = new List<int>();
                int first = firstNumberDigits.Count > i ? firstNumberDigits[i] : 0;
                currentRow.Add(first);
                currentRow.Add(secondNumberDigit);
                if (carryOver != 0)
                {
                    currentRow.Add(carryOver);
                }

                // Each column stores the first-number digit, the row's multiplier digit and, only
                // when non-zero, the carry that CheckAnswer reads back as a third entry.
                data.EquationColumns.Add(currentRow);
                var operators = new[] {equationOperator, EquationOperator.plus};
                var operatorEquation = new EntryEquation(new[] {first,secondNumberDigit,carryOver},operators);

                var answerDigits = MathHelper.GetDigitsInNumber((int)operatorEquation.GetAnswer());
                var answerDigitsCount = answerDigits.Count;
                data.NumberOfAnswerDigitsPerColumn.Add(answerDigitsCount);

                // A one-digit result carries nothing. Otherwise the first element
                // GetDigitsInNumber returns is carried into the next column of the row. The row's
                // last column keeps its whole result, and its digit count sizes the keypad.
                carryOver = answerDigitsCount == 1 ? 0 : answerDigits[0];
            }
        }

        private void GenerateAdditionEquation(List<int> firstNumberDigits, List<int> secondNumberDigits)
        {
            var maxColumnCount = Math.Max(firstNumberDigits.Count, secondNumberDigits.Count);
            var carryOver = 0;

            for (int i = 0; i < maxColumnCount; i++)
            {
                var currentRow = new List<int>();
                int first = firstNumberDigits.Count > i ? firstNumberDigits[i] : 0;
                // Digits past an addend's length count as 0, so addends of different lengths line
                // up.
                int second = secondNumberDigits.Count > i ? secondNumberDigits[i] : 0;
                currentRow.Add(first);
                currentRow.Add(second);
                if (carryOver != 0)
                {
                    currentRow.Add(carryOver);
                }

                data.EquationColumns.Add(currentRow);
                var operators = new[] {EquationOperator.plus, EquationOperator.plus};
                var operatorEquation = new EntryEquation(new[] {first,second,carryOver},operators);

                var answerDigits = MathHelper.GetDigitsInNumber((int)operatorEquation.GetAnswer());
                var answerDigitsCount = answerDigits.Count;
                data.NumberOfAnswerDigitsPerColumn.Add(answerDigitsCount);

                // The same carry rule as in multiplication. A carry out of the last column adds no
                // column; that column's answer just has one more digit.
                carryOver = answerDigitsCount == 1 ? 0 : answerDigits[0];
            }
        }

        private void InitAndPositionKeyboard()
        {
            // Limits the keypad to the precomputed digit count, so columnIndex must be a valid
            // column when this runs.
            keypadController.SetOptions(data.NumberOfAnswerDigitsPerColumn[columnIndex]);
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            keypadController.OnSubmitButton.Subscribe(_ =>
            {
                // Submissions with no entered number are ignored and are not reported as attempts.
                if (keypadController.GetEnteredNumber().HasValue)
                    CheckAnswer(keypadController.GetEnteredNumber().Value);
            }).AddTo(this);

            keypadController.EnteredNumberRx.Subscribe((x) =>
            {
                view.UpdateAnswerViewWithUserInput(x, columnIndex);
            }).AddTo(this);
        }

        protected void CheckAnswer(int answer)
        {
            var currentSection = GetCurrentSection(columnIndex);
           

            // The operator comes from the answered column's section, not from the injected
            // equationOperator. The expected value is rebuilt from the stored digits plus the
            // optional third carry entry.
            var currentOperator = currentSection == EquationSection.Addition
                ? EquationOperator.plus
                : EquationOperator.multiply;
            int carryOver = data.EquationColumns[columnIndex].Count > 2 ? data.EquationColumns[columnIndex].Last() : 0;
            var operators = new[] {currentOperator, EquationOperator.plus};
            var operatorEquation = new EntryEquation(new[] {data.EquationColumns[columnIndex][0],data.EquationColumns[columnIndex][1],carryOver},operators);
            var isCorrect = answer == (int)operatorEquation.GetAnswer();

            view.ShowFeedback(isCorrect, columnIndex);

            if (isCorrect)
            {
                columnIndex++;
                if (data.EquationColumns.Count - 1 >= columnIndex)
                {
                    // The addition start is tested first, so when the second number has one digit
                    // (F × S equals F) the addition view opens instead of the second
                    // multiplication view.
                    if (columnIndex == data.FirstRowDigitCount * data.SecondRowDigitCount)
                    {
                        view.EnableAdditionView();
                    }
                    else if (columnIndex == data.FirstRowDigitCount)
                    {
                        view.EnableSecondMultiplyView();
                    }
                    else
                    {
                        // currentSection belongs to the column just answered; since columnIndex
                        // failed both equality tests above, the last argument is false here.
                        view.GoToNextColumn(columnIndex,currentSection, columnIndex == data.FirstRowDigitCount);
                    }
                    keypadController.Clear();
                    InitAndPositionKeyboard();
                }
                else
                {
                    view.CompleteFinalColumn(columnIndex - 1);
                }
            }
            else
            {
                // A wrong answer stays visible for 0.6 seconds, then the keypad is cleared once.
                Observable.Interval(TimeSpan.FromSeconds(0.6f)).Take(1).Subscribe(x =>
                {
                    keypadController.Clear();
                }).AddTo(this);
            }

            // Reported after columnIndex has moved, so IsCompletedCheck already sees a finished
            // final column.
            OnActionSubmitted(isCorrect);
        }

        protected override bool IsCompletedCheck()
        {
            return data.EquationColumns.Count - 1 < columnIndex;
        }

        protected override async UniTask CompleteFeedback()
        {
            // After the base wait, answer slots are pulsed one at a time, 200 ms apart, in the
            // order the view returns them.
            await PreCompleteWait();
            var answerSlots = view.GetAllAnswerSlots();
            for (int i = 0; i < answerSlots.Count; i++)
            {
                answerSlots[i].GetComponent<ButtonPosNegFeedback>().PositiveFeedback(true, 1.1f);
                await UniTask.Delay(200);
            }
        }

        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
        }

        /// <summary>
        /// Boundaries are FirstRowDigitCount and twice it, matching the view's
        /// GetSectionByColumnIndex; with F = 2, index 3 is SecondMultiplication and index 4 is
        /// Addition.
        /// </summary>
        private EquationSection GetCurrentSection(int index)
        {
            if (index < data.FirstRowDigitCount)
            {
                return EquationSection.FirstMultiplication;
            }

            if (index < data.FirstRowDigitCount * 2)
            {
                return EquationSection.SecondMultiplication;
            }

            return EquationSection.Addition;
        }
    }
}
