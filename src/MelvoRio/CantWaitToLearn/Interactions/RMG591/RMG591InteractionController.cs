/*
 * Runs a drag-and-drop round in which each draggable piece must be dropped onto one of its allowed
 * slots. Init picks words from the configured ids and passes them to the view, and Subscribe wires
 * each of the view's draggables to begin-drag and end-drag handlers. A drop on an allowed slot
 * locks the piece in place and removes that slot from every other piece. CheckAnswer then decides
 * whether to submit. A wrong drop submits a wrong answer at once, while a correct one submits only
 * when every piece sits in an allowed slot.
 */
using Cysharp.Threading.Tasks;
using IEnumerableExtensions;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.DragAndDrop;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG591
{
    public class RMG591InteractionController : BaseInteractionController<RMG591InteractionData>
    {
        [Inject] protected RMG591InteractionView view;
        [Inject] protected readonly WordContentProvider wordContentProvider;

        /// <summary>
        /// Both drag handlers react only while this is 1.
        /// </summary>
        private int currentPhase = 1;
        private ButtonPosNegFeedback lastClickedButton;
        private Vector3 draggableOrigin;
        protected List<WordData> correctAnswers;

        /// <summary>
        /// Words must be chosen before view.Init runs, and Init finishes only after one further
        /// Update frame has passed.
        /// </summary>
        protected override async UniTask Init()
        {
            correctAnswers = GetCorrectAnswers(data.CorrectWordOptions);

            await view.Init(correctAnswers);

            await InitAndPositionKeyboard();
        }

        /// <summary>
        /// Maps each id to its word and drops ids that resolve to null and words whose Breakdown
        /// has fewer than two parts. It then passes the rest to RandomTake with max, which is 3 by
        /// default. For example, words with breakdowns of 3, 1 and 2 parts leave two candidates.
        /// </summary>
        protected List<WordData> GetCorrectAnswers(List<string> availableCorrectWordsIds, int max = 3)
        {
            return availableCorrectWordsIds.Select(cw =>
            {
                var word = wordContentProvider.GetContent(cw);
                return word;
            })
            .Where(w => w != null && w.Breakdown.Count > 1)
            .RandomTake(max)
            .ToList();
        }

        private async UniTask InitAndPositionKeyboard()
        {
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            foreach (var answer in view.Draggables)
            {
                answer.OnDragEventRX
                .TakeUntilDestroy(this)
                .Where(evt => currentPhase == 1 && !isCompleted && evt == DragEventType.OnBegin)
                .Subscribe(_ =>
                {
                    // Picking up a piece that is recorded in a slot frees that slot first, so the
                    // slot can be filled again.
                    if (answer.AddedToSlotIndex.HasValue)
                    {
                        view.Slots[answer.AddedToSlotIndex.Value].RemoveAnswerFromSlot();
                    }

                    audioController.PlayOneShot(AudioIds.Click);
                })
                .AddTo(this);

                answer.OnDragEventRX
                    .TakeUntilDestroy(this)
                    .Where(x => currentPhase == 1 && !isCompleted && x == DragEventType.OnEnd)
                    .Subscribe(async x =>
                    {
                        answer.ScaleDown();

                        // With no slot under the drop point, the piece goes back to where it
                        // started and nothing is submitted.
                        var slot = GetSlotUnderAnswer(answer);

                        if (slot == null)
                        {
                            answer.ReturnToOriginalPosition();
                            return;
                        }

                        view.UpdateLastClickedButton(slot.GetComponent<ButtonPosNegFeedback>());

                        // AllowedSlots lists the slot indices this piece may fill. A match records
                        // the slot on the piece, snaps the piece there and marks the slot filled.
                        if (answer.AllowedSlots.Contains(slot.Index))
                        {
                            answer.AddedToSlotIndex = slot.Index;
                            answer.SnapToSlot(slot.GetSlotData(), slot, true);
                            slot.AddAnswerToSlot();

                            CheckAnswer(true);

                            // Disabling both pointer triggers stops the placed piece from reacting
                            // to the pointer, so it stays in its slot.
                            answer.GetComponent<ObservablePointerDownTrigger>().enabled = false;
                            answer.GetComponent<ObservablePointerUpTrigger>().enabled = false;

                            // Removes this slot's index from every other piece's AllowedSlots so
                            // no second piece can claim it. IndexOf and RemoveAt drop only the
                            // first occurrence.
                            for (int i = 0; i < view.Draggables.Count; i++)
                            {
                                if (view.Draggables[i] != answer)
                                {
                                    if (view.Draggables[i].AllowedSlots.Contains(slot.Index))
                                    {
                                        var indexOfAllowed = view.Draggables[i].AllowedSlots.IndexOf(slot.Index);
                                        view.Draggables[i].AllowedSlots.RemoveAt(indexOfAllowed);
                                    }
                                }
                            }

                        }
                        else
                        {
                            // A drop on a slot this piece may not use sends it back and submits a
                            // wrong answer.
                            answer.ReturnToOriginalPosition();
                            CheckAnswer(false);
                        }
                    });
            }
        }

        /// <summary>
        /// Submits when the round is complete or the last drop was wrong. A correct drop that
        /// leaves pieces unplaced only shows positive feedback.
        /// </summary>
        protected void OnActionSubmitted(bool allCorrect, bool lastCorrect)
        {
            if (allCorrect || !lastCorrect)
                SubmitAnswer(allCorrect);
            view.ShowFeedback(lastCorrect);
        }

        /// <summary>
        /// The round counts as complete only when every draggable has a slot index that is still in
        /// its AllowedSlots, and the first piece that fails ends the scan. Example: with three
        /// pieces, two placed and one not, the call is (false, true) and nothing is submitted.
        /// Placing the third gives (true, true) and SubmitAnswer(true).
        /// </summary>
        protected void CheckAnswer(bool lastCorrect)
        {
            if (!lastCorrect)
            {
                OnActionSubmitted(false, false);
                return;
            }

            var allCorrect = true;

            foreach (var answer in view.Draggables)
            {
                if (answer.AddedToSlotIndex.HasValue)
                {
                    if (answer.AllowedSlots.Contains(answer.AddedToSlotIndex.Value))
                        continue;
                }

                allCorrect = false;
                break;
            }

            OnActionSubmitted(allCorrect, lastCorrect);
        }

        /// <summary>
        /// Converts the piece's last drop position into each slot's local space and returns the
        /// first slot whose rect contains it, or null if none does. Where slots overlap, the
        /// earlier one in view.Slots wins.
        /// </summary>
        DragAndDropSlot GetSlotUnderAnswer(DragAndDropAnswer answer)
        {
            foreach (var slot in view.Slots)
            {
                var localPoint = slot.RectTransform.InverseTransformPoint(answer.LastDropPosition);

                if (slot.RectTransform.rect.Contains(localPoint))
                {
                    return slot;
                }
            }

            return null;
        }
    }
}
