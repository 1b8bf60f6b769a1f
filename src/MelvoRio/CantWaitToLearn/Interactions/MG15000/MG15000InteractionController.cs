/*
 * Runs a vertical arithmetic exercise that is answered one digit column at a time. It generates
 * one equation from the interaction data and splits it into digit columns with carry markers, and
 * the player answers each column on the keypad. Init fills data.EquationColumns and
 * data.NumberOfAnswerDigitsPerColumn before the view and keypad read them. currentColumn is the
 * shared cursor that the keypad stream, CheckAnswer, the view and IsCompletedCheck all index by. A
 * correct answer advances the cursor and the view, a wrong one clears the keypad after a pause,
 * and both are reported through SubmitAnswer.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using Zenject;
using EntryEquation = MelvoRio.CantWaitToLearn.Helper.EntryEquation;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    public class MG15000InteractionController : BaseInteractionController<MG15000InteractionData>
    {
        [Inject] private readonly MathHelper mathHelper;
        [Inject] protected MG15000InteractionView view;
        [Inject] protected KeypadController keypadController;
        [Inject] private readonly EquationOperator equationOperator;

        private ButtonPosNegFeedback lastClickedButton;
        private int currentColumn = 0;

        protected override async UniTask Init()
        {
            // Generation has to come first, because view.Init and InitAndPositionKeyboard both
            // read the columns it builds.
            GenerateInteraction();

            await view.Init(data);
            InitAndPositionKeyboard();
        }

        private void GenerateInteraction()
        {
            EquationSettings settings = new EquationSettings(data.MinValue < 0, false, data.MinValue < 0, data.AllowCarryOverOrBorrowing, data.MinValue, data.MaxValue, data.Equations.Count > 0, data.Equations);
            EntryEquation generatedEquation = mathHelper.GenerateEquation(equationOperator, settings);
            data.Objective = (int)generatedEquation.GetAnswer();

            data.EquationColumns = new List<List<int>>();
            data.NumberOfAnswerDigitsPerColumn = new List<int>();


            // Reversed so that index 0 is the first column worked, the one the carry loop starts
            // from and carries out of.
            var biggestNumberDigits = MathHelper.GetDigitsInNumber(generatedEquation.Numbers[0]);
            biggestNumberDigits.Reverse();
            var smallestNumberDigits = MathHelper.GetDigitsInNumber(generatedEquation.Numbers[1]);
            smallestNumberDigits.Reverse();

            // The shorter number is padded with zero digits, so 47 and 5 give two columns, the
            // second being 4 and 0.
            var maxColumns = System.Math.Max(biggestNumberDigits.Count, smallestNumberDigits.Count);
            int lastCarryOver = 0;
            for (int i = 0; i < maxColumns; i++)
            {
                List<int> equationColumn = new List<int>();

                int biggestDigit = biggestNumberDigits.Count > i ? biggestNumberDigits[i] : 0;
                int smallestDigit = smallestNumberDigits.Count > i ? smallestNumberDigits[i] : 0;


                equationColumn.Add(biggestDigit);
                equationColumn.Add(smallestDigit);

                // A third entry in the column is the only record of an incoming carry; CheckAnswer
                // reads it back from the list length.
                if (lastCarryOver == 1)
                    equationColumn.Add(1);

                data.EquationColumns.Add(equationColumn);

                // The carry is inferred from the digit count of the column result. With an adding
                // operator and 47 and 85, column 0 is [7,5]: 12 has two digits, so it needs 2
                // answer digits and carries 1. Column 1 is [4,8,1]: 4+1 and 8 give 13, again two
                // digits.
                EntryEquation e = new EntryEquation(biggestDigit + lastCarryOver, equationOperator, smallestDigit);
                int equationAnswerDigits = MathHelper.GetDigitsInNumber((int)e.GetAnswer()).Count;
                data.NumberOfAnswerDigitsPerColumn.Add(equationAnswerDigits);

                lastCarryOver = equationAnswerDigits == 1 ? 0 : 1;
            }
        }

        private void InitAndPositionKeyboard()
        {
            // The keypad is given the digit count of the current column's answer, so in the 47 and
            // 85 example it is 2 for both columns.
            keypadController.SetOptions(data.NumberOfAnswerDigitsPerColumn[currentColumn]);
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            keypadController.OnSubmitButton
                .Subscribe(_ =>
                {
                    // A null entered number means nothing has been typed, so the submit is
                    // ignored.
                    if (keypadController.GetEnteredNumber() != null)
                        CheckAnswer((int)keypadController.GetEnteredNumber());
                }).AddTo(this);

            // Each keystroke is shown in whichever column currentColumn points at when the value
            // arrives.
            keypadController.EnteredNumberRx
                .Subscribe(x => view.UpdateAnswerViewWithUserInput(x, currentColumn))
                .AddTo(this);
        }

        protected void CheckAnswer(int answer)
        {
            // The expected value is rebuilt from the stored column, not from the objective. For
            // [4,8,1] the carry adds 1, giving 5 against 8.
            int carryOver = data.EquationColumns[currentColumn].Count > 2 ? 1 : 0;
            EntryEquation equation = new EntryEquation(data.EquationColumns[currentColumn][0] + carryOver, equationOperator, data.EquationColumns[currentColumn][1]);

            bool isCorrect = answer == (int)equation.GetAnswer();

            // Feedback uses the column index from before any advance.
            view.ShowFeedback(isCorrect, currentColumn);

            if (isCorrect)
            {
                currentColumn++;
                // More columns remain while the incremented index is still valid; otherwise the
                // last answered column, currentColumn - 1, is closed in the view.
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
                // The 0.6 second delay leaves the wrong digits visible during the negative
                // feedback before the keypad is cleared.
                var dispose = Observable.Timer(System.TimeSpan.FromSeconds(.6f)).Subscribe(x =>
                    {
                        keypadController.Clear();
                    })
                    .AddTo(this);
            }

            // Runs for both outcomes, after currentColumn has been advanced on a correct answer.
            OnActionSubmitted(isCorrect);
        }

        protected override bool IsCompletedCheck()
        {
            // Complete once currentColumn has moved past the last column, for example index 2 with
            // two columns.
            return data.EquationColumns.Count - 1 < currentColumn;
        }

        protected async override UniTask CompleteFeedback()
        {
            await PreCompleteWait();
            // Slots come back ordered from the last column to the first, and each gets a positive
            // pulse 200 ms after the previous one.
            List<SingleDigitAnswerSlot> answerSlots = view.GetAllAnswerSlots();
            for (int i = 0; i < answerSlots.Count; i++)
            {
                answerSlots[i].GetComponent<ButtonPosNegFeedback>().PositiveFeedback(true, 1.1f, -1, true);
                await UniTask.Delay(200);
            }
        }

        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
        }
    }
}
