/*
 * Runs a two-phase word-problem minigame: it generates an equation into the shared data, the
 * player drags items between slots in phase 1, and then types the answer on a keypad in phase 2.
 * Init fills data before handing it to the view, then sizes the keypad from the digit count of the
 * answer. Subscribe routes the drag streams, the view's phase-one submission and the keypad submit
 * into CheckAnswer, which compares against the equation and advances currentPhase. Every drag and
 * submit stream filters on currentPhase, so each input source counts in only one phase.
 */
using System;
using Cysharp.Threading.Tasks;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.DragAndDrop;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    public class MG3020InteractionController : BaseInteractionController<WordProblemInteractionData>
    {
        [Inject] private MathHelper mathHelper;
        [Inject] protected MG3020InteractionView view;
        [Inject] protected KeypadController keypadController;
        [Inject] private EquationOperator equationOperator;

        /// <summary>
        /// 1 while dragging and 2 while typing on the keypad. After a correct phase-2 answer it
        /// becomes 3, and then no drag or submit filter passes.
        /// </summary>
        private int currentPhase = 1;
        private ButtonPosNegFeedback lastClickedButton;

        protected override async UniTask Init()
        {
            // Must run before view.Init, which receives data with the generated numbers, asset
            // name and draggable count already set.
            GenerateInteraction();

            await view.Init(data, equationOperator);
            await InitAndPositionKeyboard();
        }

        private void GenerateInteraction()
        {
            var equationSettings = new Exercise.Model.EquationSettings(data.MinValue < 0, false, data.MinValue < 0, data.AllowCarryOverOrBorrowing, data.MinValue, data.MaxValue);
            var entryEquation = mathHelper.GenerateEquation(equationOperator, equationSettings);
            // Random.Range with ints excludes its upper bound, so any index of AvailableItemAssets
            // can be picked; the list needs at least one entry.
            data.ItemAssetName = data.AvailableItemAssets[UnityEngine.Random.Range(0, data.AvailableItemAssets.Count)];
            data.Objective = (int)entryEquation.GetAnswer();

            data.EquationNumbers = entryEquation.Numbers.ToList();

            // For plus, 3 + 4 with MaxValue 15 gives Objective 7 and between 7 and 14 draggables.
            // Any other operator uses the first equation number as the draggable count.
            data.NumberOfDraggables = (equationOperator == EquationOperator.plus) ? UnityEngine.Random.Range(data.Objective, data.MaxValue) : data.EquationNumbers[0];
                
            // The instruction provider speaks these two values where its entries read
            // targetNumber1 and targetNumber2.
            if (instructionProvider is MathInstructionProvider)
            {
                var mathInstructionProvider = instructionProvider as MathInstructionProvider;
                mathInstructionProvider.SetPlayableAudioVar("targetNumber1", data.EquationNumbers[0]);
                mathInstructionProvider.SetPlayableAudioVar("targetNumber2", data.EquationNumbers[1]);
            }
        }

        private async UniTask InitAndPositionKeyboard()
        {
            // Waits one frame before reading slot positions from the view that Init has just set
            // up.
            await UniTask.DelayFrame(1);
            var slotBounds = view.AnswerSlotGroup.GetComponent<UnityEngine.RectTransform>();

            // An Objective of 12 has two digits, so SetOptions is given a length of 2 along with
            // the slot positions.
            var digitsInSolution = MathHelper.GetDigitsInNumber(data.Objective);
            var lengthOfSolution = digitsInSolution.Count;

            keypadController.SetOptions(lengthOfSolution, false, null, view.AnswerSlotGroup.GetPositionOfSlots());
        }   

        protected override void Subscribe()
        {
            base.Subscribe();

            // answers dragging
            foreach (var answer in view.Draggables)
            {
                // Dragging only counts in phase 1 and before completion. The item leaves the slot
                // it was in and is reparented to TempDragParent, with the slot grid layouts
                // switched off while it moves.
                answer.OnDragEventRX.TakeUntilDestroy(this).Where(evt => currentPhase == 1 && !isCompleted && evt == DragEventType.OnBegin).Subscribe((_) => {
                    view.ToggleGridLayoutsInSlots(false);
                    view.Slots[answer.AddedToSlotIndex.Value].RemoveAnswerFromSlot(answer);
                    answer.transform.SetParent(view.TempDragParent);

                    audioController.PlayOneShot(Audio.AudioIds.Click);
                }).AddTo(this);

                // On release, layouts are switched back on first. The item then goes to the slot
                // under its drop point, or back to SourceSlot if it lands outside every slot.
                answer.OnDragEventRX.TakeUntilDestroy(this).Where(x => currentPhase == 1 && !isCompleted && x == DragEventType.OnEnd).Subscribe(async (x) => {
                    answer.ScaleDown();
                    view.ToggleGridLayoutsInSlots(true);
                
                    var closestSlot = GetSlotUnderAnswer(answer);
                    if (closestSlot == null)
                    {
                        view.SourceSlot.AddAnswerToSlot(answer, true);
                    }
                    else
                    {
                        closestSlot.AddAnswerToSlot(answer, true);
                    }
                });
            }


            // complete phase 1
            view.SubmittedPhaseOneAnswerRx.Where(_ => currentPhase == 1).Subscribe(answer => {
                CheckAnswer(answer);
            }).AddTo(this);

            // complete phase 2
            keypadController.OnSubmitButton.Where(_ => currentPhase == 2).Subscribe(_ => {
                // An empty keypad entry is ignored, so nothing is checked or counted until a
                // number has been typed.
                if (keypadController.GetEnteredNumber() == null)
                    return;
                CheckAnswer(keypadController.GetEnteredNumber().Value);
            }).AddTo(this);

            // This stream has no phase filter, so every keypad change is mirrored in the answer
            // view.
            keypadController.EnteredNumberRx.Subscribe(view.UpdateAnswerViewWithUserInput).AddTo(this);
        }

        /// <summary>
        /// Records the result through the base SubmitAnswer and shows feedback. A wrong phase-2
        /// answer clears the keypad once, 0.6 seconds later, through a single-tick interval tied to
        /// this controller's lifetime.
        /// </summary>
        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
            view.ShowFeedback(isCorrect);

            if(!isCorrect && currentPhase == 2)
            {
                Observable.Interval(TimeSpan.FromSeconds(0.6f)).Take(1).Subscribe((x) => {
                    keypadController.Clear();
                }).AddTo(this);
            }
        }

        /// <summary>
        /// Plus expects the sum in both phases. Other operators expect the second equation number
        /// in phase 1 and the result in phase 2: with 9 - 4, phase 1 expects 4 and phase 2 expects
        /// 5.
        /// </summary>
        protected void CheckAnswer(int answer)
        {
            var isCorrect = false;
            if (equationOperator == EquationOperator.plus)
            {
                isCorrect = answer == data.Objective;
            }
            else
            {
                if (currentPhase == 1)
                {
                    isCorrect = answer == data.EquationNumbers[1];
                }
                else
                {
                    isCorrect = answer == data.Objective;
                }
            }
            
            view.ShowFeedback(isCorrect);
            OnActionSubmitted(isCorrect);

            if (isCorrect)
            {
                // A correct answer moves to the next phase. The phase-2 view and instructions are
                // shown only on the step from 1 to 2.
                currentPhase++;

                if (currentPhase == 2)
                {
                    view.ShowPhaseTwo();
                    
                    if (instructionProvider is WordProblemInstructionProvider)
                    {
                        var wordProblemInstructionProvider = instructionProvider as WordProblemInstructionProvider;
                        PlayInstructions(wordProblemInstructionProvider.GetPhaseTwoInstructionEntries());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first slot, in view.Slots order, whose rect contains the last drop position
        /// once that position is converted into the slot's local space. Returns null if no slot
        /// contains it.
        /// </summary>
        private MultipleDragAndDropSlot GetSlotUnderAnswer(DragAndDropAnswer answer)
        {
            foreach (var slot in view.Slots)
            {
                Debug.Log(slot.RectTransform);
                Vector2 localPosition = slot.RectTransform.InverseTransformPoint(answer.LastDropPosition);
                if (slot.RectTransform.rect.Contains(localPosition))
                {
                    return slot;
                }
            }

            return null;
        }
    }
}
