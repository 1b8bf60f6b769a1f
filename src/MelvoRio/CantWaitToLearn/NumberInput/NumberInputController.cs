/*
 * Runs a number-entry exercise. The learner types on a shared keypad, and each entry is checked
 * against the current slot's objective, one slot at a time in list order. Init sets up narration,
 * builds the view and sizes the keypad. Subscribe routes keypad input and submits into
 * CheckAnswer, which reports each attempt and then either moves to the next slot or clears the
 * keypad after a wrong answer. currentSlot is the only progress state, and every view call is
 * indexed by it.
 */
using Cysharp.Threading.Tasks;
using System;
using UniRx;
using UnityEngine.EventSystems;
using UniRx.Triggers;
using Zenject;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    public class NumberInputController : BaseInteractionController<NumberInputData>
    {
        [Inject]
        private NumberInputView view;
        [Inject]
        protected  KeypadController  keypadController;

        /// <summary>
        /// Index into data.InputSlots of the slot being answered. It starts at 0 and reaches
        /// InputSlots.Count once the last slot is solved.
        /// </summary>
        private int currentSlot;

        protected override async UniTask Init()
        {
            // Only GenericInteractionInstructionProvider takes instruction ids here; other
            // provider types are left untouched.
            if (instructionProvider is GenericInteractionInstructionProvider instructionProviderData)
            {
                instructionProviderData.SetInstructionIds(data.NarratorInstructions);
            }

            GenerateInteraction();

            // The view must be initialised first, because SetOnlySlotInteractable indexes the slot
            // list that view.Init creates.
            await view.Init(data);
            InitAndPositionKeyboard();
            view.SetOnlySlotInteractable(currentSlot);
        }

        private void GenerateInteraction()
        {
        }

        private void InitAndPositionKeyboard()
        {
            // The keypad receives the Count of the list MathHelper.GetDigitsInNumber returns for
            // the current slot's objective, plus the negated assessment flag.
            keypadController.SetOptions(MathHelper.GetDigitsInNumber(data.InputSlots[currentSlot].Objective).Count, !launchArgs.IsAssessment);
        }

        protected override void Subscribe()
        {
            base.Subscribe();
         
            // Click on the background
            view.Background
                .OnPointerClickAsObservable()
                .TakeUntilDestroy(this)
                .Where(x => !isCompleted && data.StateRX.Value == InteractionState.Playing)
                .Subscribe(x =>
                        {
                            // Background taps only reach here while the interaction is unfinished
                            // and in the Playing state. Each tap plays a click and calls
                            // PlayBounceAnimation on every slot.
                            audioController.PlayOneShot(AudioIds.Click, 1f);
                            foreach (var slot in view.Slots)
                            {
                                slot.PlayBounceAnimation();
                            }
                        });
            
            // When press Submit Button
            keypadController
                .OnSubmitButton
                .Subscribe(_ =>
                           {
                               // A null entered number means there is nothing to check, so a
                               // submit with no entry is ignored.
                               if (keypadController.GetEnteredNumber() != null)
                               {
                                   CheckAnswer(keypadController.GetEnteredNumber().Value);
                               }
                               
                           })
                .AddTo(this);

            // When the entered number changes, show it in the current slot
            keypadController
                    .EnteredNumberRx
                    .Subscribe(x =>
                            {
                                view.UpdateAnswerViewWithUserInput(x, currentSlot);
                            })
                    .AddTo(this);
            
            foreach (var slot in view.Slots)
            {
                // Tapping a slot wipes the current entry. Only the current slot's button is
                // interactable, per SetOnlySlotInteractable.
                slot.GetComponent<UnityEngine.UI.Button>().OnClickAsObservable().Subscribe(x =>
                {
                    keypadController.Clear();
                }).AddTo(this);
            }
        }

        protected void CheckAnswer(int answer)
        {
            var isCorrect = answer == data.InputSlots[currentSlot].Objective;
            
            view.ShowFeedback(isCorrect, currentSlot);
            OnActionSubmitted(isCorrect);
            
            if (isCorrect)
            {
                // With three slots, a correct answer on slot 0 makes currentSlot 1; 2 >= 1 holds,
                // so the next slot opens. A correct answer on slot 2 makes currentSlot 3; 2 >= 3
                // fails, so the final slot, index 2, is closed.
                currentSlot++;
                
                if (data.InputSlots.Count - 1 >= currentSlot)
                {
                    view.GoToNextSlot(currentSlot);
                    keypadController.Clear();
                    InitAndPositionKeyboard();
                }
                else
                {
                    view.CompleteFinalSlot(currentSlot - 1);
                }
            }
            else
            {
                // After a wrong answer the keypad clears once, 0.6 seconds later, so the wrong
                // entry stays visible briefly.
                Observable.Interval(TimeSpan.FromSeconds(0.6f)).Take(1).Subscribe(x =>
                {
                    keypadController.Clear();
                }).AddTo(this);
            }
        }
   
        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
            view.ShowFeedback(isCorrect, currentSlot);
        }
    }
}
