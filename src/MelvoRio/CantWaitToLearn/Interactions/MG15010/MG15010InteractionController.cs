/*
 * Runs a vertical equation exercise with explicit borrowing, answered one digit column at a time.
 * Each digit column of the generated equation becomes a VerticalMiniEquationData recording what it
 * receives by borrowing and what it gives away. When the current column must borrow, the keypad is
 * disabled and the view shows a borrow button on the giving column. That click returns through
 * BorrowButtonClickedRx, marks the columns as consumed and re-enables the keypad. currentColumn is
 * the shared cursor for the keypad stream, the view, the borrow lookup and IsCompletedCheck.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using Zenject;
using EntryEquation = MelvoRio.CantWaitToLearn.Helper.EntryEquation;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15010
{
    public class MG15010InteractionController : BaseInteractionController<MG15010InteractionData>
    {
        [Inject] private readonly MathHelper mathHelper;
        [Inject] protected MG15010InteractionView view;
        [Inject] protected KeypadController keypadController;
        [Inject] private readonly EquationOperator equationOperator;

        private ButtonPosNegFeedback lastClickedButton;
        private int currentColumn = 0;

        protected override async UniTask Init()
        {
            // Must run before view.Init, which is handed the borrow source for column 0 computed
            // from the generated columns.
            GenerateInteraction();

            await view.Init(data, GetColumnIndexToBorrowFrom());
            InitAndPositionKeyboard();
        }

        private void GenerateInteraction()
        {
            EquationSettings settings = new EquationSettings(data.MinValue < 0, false, data.MinValue < 0, data.AllowCarryOverOrBorrowing, data.MinValue, data.MaxValue, data.Equations.Count > 0, data.Equations);
            EntryEquation generatedEquation = mathHelper.GenerateEquation(equationOperator, settings);
            data.Objective = (int)generatedEquation.GetAnswer();

            data.MiniEquations = new List<VerticalMiniEquationData>();
            // Reversed so that index 0 is the first column worked; the shorter number is padded
            // with zero digits in the loop.
            var biggestNumberDigits = MathHelper.GetDigitsInNumber(generatedEquation.Numbers[0]);
            biggestNumberDigits.Reverse();
            var smallestNumberDigits = MathHelper.GetDigitsInNumber(generatedEquation.Numbers[1]);
            smallestNumberDigits.Reverse();

            var maxColumns = System.Math.Max(biggestNumberDigits.Count, smallestNumberDigits.Count);
            // Holds 0 or -1: the amount the previous column took from the one now being built.
            int lastBorrowedAmount = 0;
            for (int i = 0; i < maxColumns; i++)
            {
                int biggestDigit = biggestNumberDigits.Count > i ? biggestNumberDigits[i] : 0;
                int smallestDigit = smallestNumberDigits.Count > i ? smallestNumberDigits[i] : 0;

                // Example with 302 and 158. Column 0 is 2 and 8: 2 < 8, so it receives 10 and
                // passes -1 on. Column 1 is 0 and 5: 0 - 1 < 5, so it receives 10 and gives -1.
                // Column 2 is 3 and 1: 3 - 1 is not below 1, so it only gives -1.
                VerticalMiniEquationData equationColumn = new VerticalMiniEquationData()
                {
                    Numbers = new List<int>() { biggestDigit, smallestDigit },
                    BorrowedAmountAsReceiver = biggestDigit + lastBorrowedAmount < smallestDigit ? 10 : 0,
                    BorrowedAmountAsGiver = lastBorrowedAmount
                };

                // Same comparison as the receiver test, so a column that receives 10 always passes
                // -1 to the next one.
                lastBorrowedAmount = biggestDigit + lastBorrowedAmount < smallestDigit ? -1 : 0;

                // Set to 1 for every column. With a minus operator the added 10 keeps each column
                // result between 0 and 9.
                equationColumn.NumberOfAnswerDigitsPerColumn = 1;

                data.MiniEquations.Add(equationColumn);
            }
        }


        private void InitAndPositionKeyboard()
        {
            // The keypad stays disabled while the current column still has a borrow to take;
            // OnBorrowButton turns it back on.
            keypadController.SetOptions(data.MiniEquations[currentColumn].NumberOfAnswerDigitsPerColumn);
            keypadController.SetActive(!ShouldBorrowFromNextColumn());
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // Each borrow button click yields the index of the giving column.
            view.BorrowButtonClickedRx.Subscribe(index => OnBorrowButton(index)).AddTo(this);

            keypadController.OnSubmitButton
                .Subscribe(_ =>
                {
                    // Null means nothing has been typed yet, so the submit is ignored.
                    if (keypadController.GetEnteredNumber() != null)
                        CheckAnswer((int)keypadController.GetEnteredNumber());
                }).AddTo(this);

            keypadController.EnteredNumberRx
                .Subscribe(x => view.UpdateAnswerViewWithUserInput(x, currentColumn))
                .AddTo(this);
        }

        /// <summary>
        /// Marks every column below the giver as having received, so later visits to them skip the
        /// borrow prompt. For 302 and 158 at column 0 with giver 2, columns 0 and 1 become
        /// ConsumedAsReceiver and column 2 becomes ConsumedAsGiver.
        /// </summary>
        private async UniTask OnBorrowButton(int columnIndexToBorrowFrom)
        {
            for (int i = 0; i < columnIndexToBorrowFrom; i++)
            {
                data.MiniEquations[i].ConsumedAsReceiver = true;
            }

            data.MiniEquations[columnIndexToBorrowFrom].ConsumedAsGiver = true;

            // The keypad is re-enabled only after the animation finishes.
            await view.PlayBorrowAnimation(currentColumn, columnIndexToBorrowFrom);

            keypadController.SetActive(true);
        }

        protected void CheckAnswer(int answer)
        {
            // The expected value comes from the column's own data, not from the overall objective.
            bool isCorrect = answer == GetColumnEquationAnswer(data.MiniEquations[currentColumn]);

            view.ShowFeedback(isCorrect, currentColumn);

            if (isCorrect)
            {
                currentColumn++;
                // The next column is shown with its own borrow source, which is -1 when it already
                // received in an earlier chained borrow.
                if (data.MiniEquations.Count - 1 >= currentColumn)
                {
                    view.GoToColumn(currentColumn, GetColumnIndexToBorrowFrom());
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
                // Clearing waits 0.6 seconds so the wrong entry stays visible during the negative
                // feedback.
                var dispose = Observable.Timer(System.TimeSpan.FromSeconds(.6f)).Subscribe(x =>
                    {
                        keypadController.Clear();
                    })
                    .AddTo(this);
            }

            OnActionSubmitted(isCorrect);
        }

        protected override bool IsCompletedCheck()
        {
            // Complete once currentColumn has moved past the last column.
            return data.MiniEquations.Count - 1 < currentColumn;
        }

        protected async override UniTask CompleteFeedback()
        {
            // After a one-second pause the answer slots pulse one per frame, from the last column
            // to the first.
            await UniTask.Delay(1000);
            List<SingleDigitAnswerSlot> answerSlots = view.GetAllAnswerSlots();
            for (int i = 0; i < answerSlots.Count; i++)
            {
                answerSlots[i].GetComponent<ButtonPosNegFeedback>().PositiveFeedback(true, 1.1f, -1, true);
                await UniTask.DelayFrame(1);
            }
        }

        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
        }

        private int GetColumnEquationAnswer(VerticalMiniEquationData miniEquationData)
        {
            // Top digit plus both adjustments. For column 1 of 302 and 158 this is 0 - 1 + 10 = 9,
            // and 9 minus 5 gives 4.
            int leftNumber = miniEquationData.Numbers[0] + miniEquationData.BorrowedAmountAsGiver + miniEquationData.BorrowedAmountAsReceiver;
            int rightNumber = miniEquationData.Numbers[1];
            var entryEquation = new EntryEquation(leftNumber, equationOperator, rightNumber);
            return (int)entryEquation.GetAnswer();
        }

        private bool ShouldBorrowFromNextColumn()
        {
            return GetColumnIndexToBorrowFrom() != -1;
        }

        /// <summary>
        /// Returns -1 when the current column needs no borrow, has already received, or is the last
        /// column. Otherwise it returns the first later column whose original top digit is non-zero
        /// and that has not given yet. For column 0 of 302 and 158, column 1 has top digit 0, so
        /// column 2 is returned.
        /// </summary>
        private int GetColumnIndexToBorrowFrom()
        {
            if (data.MiniEquations[currentColumn].BorrowedAmountAsReceiver == 0 ||
                data.MiniEquations[currentColumn].ConsumedAsReceiver)
            {
                return -1;
            }
            
            if (data.MiniEquations.Count <= currentColumn + 1)
            {
                return -1;
            }

            for (int i = currentColumn + 1; i < data.MiniEquations.Count; i++)
            {
                if (data.MiniEquations[i].Numbers[0] > 0 && !data.MiniEquations[i].ConsumedAsGiver)
                {
                    return i;
                }
            }

            return -1;
        }

    }
}
