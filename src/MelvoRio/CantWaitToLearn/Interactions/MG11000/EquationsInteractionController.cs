/*
 * Runs one equation round with a keypad. Init first generates an equation into the shared data,
 * using the operator bound by the launcher. Next, the view shows the equation and sizes its answer
 * slots. Last, the keypad is placed by the slots. Keypad input is mirrored into the view as it
 * changes. Submitting compares the entered number with data.Objective, submits the result and
 * clears the keypad shortly after a wrong answer.
 */
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;
using Cysharp.Threading.Tasks;
using System;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Interactions.MG11000
{
    public class EquationsInteractionController : BaseInteractionController<EquationsInteractionData>
    {
        [Inject] private MathHelper mathHelper;
        [Inject] protected EquationsInteractionView view;
        [Inject] protected KeypadController keypadController;
        [Inject] private EquationOperator equationOperator;

        private ButtonPosNegFeedback lastClickedButton;

        protected override async UniTask Init()
        {
            GenerateInteraction();
            await view.Init(data, equationOperator);
            await InitAndPositionKeyboard();
        }

        private void GenerateInteraction()
        {
            // The first and third flags both come from MinValue < 0; for example, MinValue -5 sets
            // both true and MinValue 0 sets both false. The flag before the equation list is true
            // only when config supplies equations.
            EquationSettings equationSetting = new EquationSettings(
                data.MinValue < 0,
                false,
                data.MinValue < 0,
                data.AllowCarryOverOrBorrowing,
                data.MinValue,
                data.MaxValue,
                data.Equations.Count > 0,
                data.Equations);

            // Returns an equation whose numbers and answer feed the view and the check below.
            EntryEquation entryEquation = mathHelper.GenerateEquation(equationOperator, equationSetting, 1000);
            // The answer is cast to int, because keypad input is compared as an int.
            data.Objective = (int)entryEquation.GetAnswer();
            data.EquationNumbers = entryEquation.Numbers.ToList();
        }

        private async UniTask InitAndPositionKeyboard()
        {
            // Waiting one frame lets the slot group set up by view.Init be laid out before its
            // corner and slot positions are read.
            await UniTask.DelayFrame(1);

            RectTransform answerSlotGroupTransform = view.AnswerSlotGroup.GetComponent<RectTransform>();
            // This is the same digit count the view used to size its answer slots, so the keypad
            // and the slots get one length.
            int answerLength = MathHelper.GetDigitsInNumber(data.Objective).Count;
            Vector3 answerGroupBottomRightCorner = view.AnswerSlotGroup.GetBottomRightCorner();
            
            // Initialize keypad.
            keypadController.SetOptions(
                answerLength,
                false, 
                answerGroupBottomRightCorner,
                view.AnswerSlotGroup.GetPositionOfSlots());
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            keypadController.OnSubmitButton
                .Subscribe(_ => {
                    // GetEnteredNumber is nullable. Submitting with nothing entered is ignored
                    // rather than checked.
                    if (keypadController.GetEnteredNumber() != null)
                        CheckAnswer((int)keypadController.GetEnteredNumber());
                }).AddTo(this);

            // Every change to the keypad's entered number redraws the answer slots.
            keypadController.EnteredNumberRx
                .Subscribe(view.UpdateAnswerViewWithUserInput).AddTo(this);
        }

        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
            view.ShowFeedback(isCorrect);
            // After a wrong answer, Interval with Take(1) fires once after 0.6 seconds and clears
            // the keypad. AddTo disposes it if the controller is destroyed first.
            if (false == isCorrect)
            {
                Observable.Interval(TimeSpan.FromSeconds(0.6f))
                    .Take(1)
                    .Subscribe(x => {
                        keypadController.Clear();
                    }).AddTo(this);
            }
        }

        protected void CheckAnswer(int answer)
        { 
            bool isCorrect = answer == data.Objective;
            view.ShowFeedback(isCorrect);
            OnActionSubmitted(isCorrect);
        }
    }
}
