/*
 * Runs one vertical arithmetic exercise column by column, using the injected operator. Init first
 * generates an equation and fills data with per-column digits and answer sizes. It then hands data
 * to the view and sizes the keypad for column 0, so the view is always built from the generated
 * columns. Each keypad submission is checked against currentColumn, the index that the check, the
 * keypad sizing and the completion test all share. Every checked submission, right or wrong, is
 * reported through SubmitAnswer.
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

namespace MelvoRio.CantWaitToLearn.Interactions.MG15020
{
    public class MG15020InteractionController : BaseInteractionController<MG15020InteractionData>
    {
        [Inject]
        private MathHelper mathHelper;

        [Inject]
        protected MG15020InteractionView view;

        [Inject]
        protected KeypadController keypadController;

        [Inject]
        private EquationOperator equationOperator;

        private ButtonPosNegFeedback lastClickedButton = null;

        /// <summary>
        /// Index of the column being answered; it reaches EquationColumns.Count once every column
        /// is correct, which is what IsCompletedCheck tests.
        /// </summary>
        private int currentColumn;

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

            // Objective keeps the whole answer, while the two lists reset here hold the per-column
            // breakdown that the view and CheckAnswer read.
            data.Objective = (int)equation.GetAnswer();
            data.EquationColumns = new List<List<int>>();
            data.NumberOfAnswerDigitsPerColumn = new List<int>();

            var firstNumberDigits = MathHelper.GetDigitsInNumber(equation.Numbers[0]);
            firstNumberDigits.Reverse();
            var secondNumberDigits = MathHelper.GetDigitsInNumber(equation.Numbers[1]);
            secondNumberDigits.Reverse();

            
            var maxColumnCount = Math.Max(firstNumberDigits.Count, secondNumberDigits.Count);
            var carryOver = 0;

            for (int i = 0; i < maxColumnCount; i++)
            {
                var currentRow = new List<int>();
                int first = firstNumberDigits.Count > i ? firstNumberDigits[i] : 0;
                // Every column takes element 0 of the reversed second-number digits rather than
                // element i, so each digit of the first number is paired with that same digit.
                int second = secondNumberDigits.Count > 0 ? secondNumberDigits[0] : 0;
                currentRow.Add(first);
                currentRow.Add(second);
                // The carry is stored as a third entry only when it is non-zero; CheckAnswer
                // relies on this and reads a carry only when a column has more than two entries.
                if (carryOver != 0)
                {
                    currentRow.Add(carryOver);
                }

                data.EquationColumns.Add(currentRow);
                var operators = new[] {equationOperator, EquationOperator.plus};
                // A column's expected result is first (operator) second plus the incoming carry;
                // for example, 7 and 6 with carry 3 under multiply give 45.
                var operatorEquation = new EntryEquation(new[] {first,second,carryOver},operators);

                var answerDigits = MathHelper.GetDigitsInNumber((int)operatorEquation.GetAnswer());
                var answerDigitsCount = answerDigits.Count;
                data.NumberOfAnswerDigitsPerColumn.Add(answerDigitsCount);

                // A one-digit result passes no carry on. Otherwise the first element
                // GetDigitsInNumber returns is carried into the next column, and the digit count
                // (2 for 45) sizes that column's keypad.
                carryOver = answerDigitsCount == 1 ? 0 : answerDigits[0];
            }
        }

        private void InitAndPositionKeyboard()
        {
            keypadController.SetOptions(data.NumberOfAnswerDigitsPerColumn[currentColumn]);
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            keypadController.OnSubmitButton.Subscribe(_ =>
            {
                if (keypadController.GetEnteredNumber().HasValue)
                    CheckAnswer(keypadController.GetEnteredNumber().Value);
            }).AddTo(this);

            keypadController.EnteredNumberRx.Subscribe((x) =>
            {
                view.UpdateAnswerViewWithUserInput(x, currentColumn);
            }).AddTo(this);
        }

        protected void CheckAnswer(int answer)
        {
            // Recomputes the expected value from the stored digits the same way
            // GenerateInteraction did, treating a missing third entry as carry 0.
            int carryOver = data.EquationColumns[currentColumn].Count > 2 ? data.EquationColumns[currentColumn].Last() : 0;
            var operators = new[] {equationOperator, EquationOperator.plus};
            var operatorEquation = new EntryEquation(new[] {data.EquationColumns[currentColumn][0],data.EquationColumns[currentColumn][1],carryOver},operators);
            var isCorrect = answer == (int)operatorEquation.GetAnswer();

            view.ShowFeedback(isCorrect, currentColumn);

            if (isCorrect)
            {
                currentColumn++;
                // If more columns remain, the selection moves on, the entry is cleared and the
                // keypad is resized. Otherwise the final column completes, and currentColumn is
                // left one past the end.
                if (data.EquationColumns.Count - 1 >= currentColumn)
                {
                    view.GoToNextColumn(currentColumn);
                    
                    keypadController.Clear();
                    InitAndPositionKeyboard();
                }
                else
                {
                    view.CompleteFinalColumn(currentColumn - 1);
                }
            }
            else
            {
                // A wrong answer stays visible for 0.6 seconds before the keypad is cleared.
                // Take(1) makes the timer fire once, and AddTo ties it to this component's
                // lifetime.
                Observable.Interval(TimeSpan.FromSeconds(0.6f)).Take(1).Subscribe(x =>
                {
                    keypadController.Clear();
                }).AddTo(this);
            }

            // Reported after currentColumn has moved, so when the final answer is correct
            // IsCompletedCheck already returns true.
            OnActionSubmitted(isCorrect);
        }

        protected override bool IsCompletedCheck()
        {
            return data.EquationColumns.Count - 1 < currentColumn;
        }

        protected override async UniTask CompleteFeedback()
        {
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
    }
}
