/*
 * Runs a two-phase counting screen. Init first builds phase one: it spawns NumberOfDraggables item
 * images into the source slot and, for addition, moves the last EquationNumbers[0] of them into
 * the destination slot. Each submit click then emits the destination slot's count on
 * SubmittedPhaseOneAnswerRx. Init next prepares phase two, an equation label and a digit answer
 * group. ShowPhaseTwo later disables the draggables, fades the slot counters and plays phase one's
 * exit before phase two's entrance, and it moves ShowFeedback's target from the destination slot
 * to the answer group.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    // Moving in object group
    public class MG3020InteractionView : BaseInteractionView
    {
        /// <summary>
        /// Pushed with the destination slot's AddedAnswersRx value on every submit click.
        /// </summary>
        public ISubject<int> SubmittedPhaseOneAnswerRx = new Subject<int>();
        /// <summary>
        /// Holds every spawned draggable in spawn order; for addition, the tail of this list is
        /// what starts in the destination slot.
        /// </summary>
        public List<DragAndDropAnswer> Draggables { get; } = new List<DragAndDropAnswer>();

        [Inject] private InteractionItemProvider imageHelper;
        [Inject] protected DiContainer diContainer;

        [Header("Phase One")]
        [SerializeField] AnimatedPhaseOneSubview phaseOneSubview;

        /// <summary>
        /// Index 0 is the source slot and index 1 the destination, as set by the two index fields
        /// below.
        /// </summary>
        [SerializeField] private List<MultipleDragAndDropSlot> slots;
        [SerializeField] private Transform tempDragParent;
        [SerializeField] private DragAndDropAnswer draggablePrefab;
        [SerializeField] private Button submitButton;

        [Header("Phase Two")]
        [SerializeField] private AnimatedPhaseTwoSubview phaseTwoSubview;
        [SerializeField] private TMP_Text equationLabel;
        [SerializeField] private SingleDigitAnswerSlotGroup answerSlotGroup;

        public List<MultipleDragAndDropSlot> Slots => slots;
        public MultipleDragAndDropSlot SourceSlot => slots[sourceSlotIndex];
        int sourceSlotIndex = 0;
        int destinationSlotIndex = 1;

        public Transform TempDragParent => tempDragParent;

        public SingleDigitAnswerSlotGroup AnswerSlotGroup => answerSlotGroup;

        public async UniTask Init(WordProblemInteractionData data, EquationOperator equationOperator)
        {
            Debug.Log(data.EquationNumbers[0] + " " + MathHelper.GetOperatorInTextForm(equationOperator) + " " + data.EquationNumbers[1]);

            await InitPhaseOne(data, equationOperator);
            await InitPhaseTwo(data, equationOperator);
        }

        private async UniTask InitPhaseOne(WordProblemInteractionData data, EquationOperator equationOperator)
        {
            if (equationOperator == EquationOperator.minus)
            {
                phaseOneSubview.InitSubtractionVariant();
            }

            // Indices must be set before AddAnswerToSlot, which counts an answer only when its
            // AddedToSlotIndex differs from the slot's Index.
            for (int i = 0; i <= slots.Count - 1; i++)
            {
                slots[i].Init(i);
            }

            var sprite = await imageHelper.GetItemSprite(data.ItemAssetName);

            for (int i = 0; i < data.NumberOfDraggables; i++)
            {
                // Clones the scene template under the template's own parent, with Zenject
                // injection; AddAnswerToSlot then reparents the clone into the source slot.
                DragAndDropAnswer draggable = diContainer.InstantiatePrefabForComponent<DragAndDropAnswer>(draggablePrefab, draggablePrefab.transform.parent);
                draggable.Init(sprite, new List<int> { 0 });
                slots[sourceSlotIndex].AddAnswerToSlot(draggable);

                Draggables.Add(draggable);

                #region Animations
                // Staggers the pop-in: draggable 0 starts after 0.9 s, draggable 9 after 0.9 + 9 ×
                // 0.05 = 1.35 s.
                float delay = .9f + i * .05f;

                draggable.transform.localScale = Vector3.zero;
                draggable.transform.DOScale(1, .5f).SetEase(Ease.OutBack).SetDelay(delay);
                #endregion
            }

            // Addition keeps only the destination counter visible; subtraction keeps only the
            // source counter.
            if (equationOperator == EquationOperator.plus)
            {
                slots[sourceSlotIndex].HideBubble();
            }
            else
            {
                slots[destinationSlotIndex].HideBubble();
            }

            // Deactivated only after the loop, because Instantiate copies the template's active
            // state and clones made from an inactive template would start inactive.
            draggablePrefab.gameObject.SetActive(false);

            // In phase one, move existing answers to second slot
            {
                // Example: 10 draggables, addition, first number 3: i runs 9, 8, 7 while i > 9 − 3
                // = 6, so three items move and the destination count reaches 3. For subtraction
                // tempCounter is 0 and the loop does not run.
                int tempCounter = equationOperator == EquationOperator.plus ? data.EquationNumbers[0] : 0;
                for (int i = Draggables.Count - 1; i > Draggables.Count - 1 - tempCounter; i--)
                {
                    slots[destinationSlotIndex].AddAnswerToSlot(Draggables[i]);
                }
            }

            // The bool click feedback should be on the button as it reacts on text input
            submitButton.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    // The count is read at click time, so it includes every drag made since Init.
                    SubmittedPhaseOneAnswerRx.OnNext(slots[destinationSlotIndex].AddedAnswersRx.Value);
                })
                .AddTo(this);

            // Phase one feedback flashes on the destination slot.
            lastClickedButton = slots[destinationSlotIndex].GetComponent<ButtonPosNegFeedback>();
        }

        private UniTask InitPhaseTwo(WordProblemInteractionData data, EquationOperator equationOperator)
        {
            // Creates one answer slot per item that GetDigitsInNumber returns for the objective.
            answerSlotGroup.Init(MathHelper.GetDigitsInNumber(data.Objective).Count);

            // Produces, for example, "3 + 4 = " with the operator colorized; the user's answer
            // fills the slots after it.
            equationLabel.text = data.EquationNumbers[0] + " " + MathHelper.GetOperatorInTextForm(equationOperator).ColorizeAsMathOperator() + " " + data.EquationNumbers[1] + " = ";

            return UniTask.CompletedTask;
        }

        public void ToggleGridLayoutsInSlots(bool enabled)
        {
            foreach (var freeplaySlot in slots)
            {
                // With the grid disabled, the slot no longer repositions its children, so dragged
                // items keep the positions they are given.
                freeplaySlot.GridLayoutGroup.enabled = enabled;
            }
        }

        public void UpdateAnswerViewWithUserInput(string userInput)
        {
            // A null or empty input clears the slots; any other input is passed to Set.
            if (string.IsNullOrEmpty(userInput))
            {
                answerSlotGroup.Clear();
            }
            else
            {
                answerSlotGroup.Set(userInput);
            }
        }

        public void ShowFeedback(bool isCorrect)
        {
            // Targets the destination slot in phase one and the answer group once ShowPhaseTwo has
            // run.
            lastClickedButton.ShowFeedback(isCorrect);
        }

        /// <summary>
        /// Returns void, so a caller regains control at the first await and cannot wait for the
        /// transition to finish.
        /// </summary>
        public async void ShowPhaseTwo()
        {
            // Retargeted before the first await, so feedback shown during the transition already
            // goes to the answer group.
            lastClickedButton = answerSlotGroup.GetComponent<ButtonPosNegFeedback>();

            foreach (var answer in Draggables)
            {
                answer.Disable();
            }

            foreach (var slot in slots)
            {
                slot.FadeOutBubble();
            }

            // Gives the 0.5 s bubble fade time to finish before the slots start moving.
            await UniTask.Delay(TimeSpan.FromSeconds(1));

            // Phase two starts its 1 s fade only after phase one's 0.9 s background move
            // completes.
            await phaseOneSubview.AnimateOut();
            await phaseTwoSubview.AnimateIn();
        }
    }
}
