/*
 * Runs the RMG40 word-to-picture drag-and-drop round. Init picks the words, hands them to the view
 * to build slots and draggable pictures, then waits a frame. Subscribe attaches begin and end drag
 * handlers to each draggable. A drop is matched to the slot under it, then checked against the
 * answer's allowed slots. CheckAnswer and OnActionSubmitted turn each drop into feedback, and into
 * a submission when the drop is wrong or completes the board.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Linq;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using IEnumerableExtensions;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG40
{
    public class RMG40InteractionController : BaseInteractionController<WordImageMatchInteractionData>
    {
        [Inject] protected RMG40InteractionView view;
        [Inject] protected WordContentProvider wordProvider;

        /// <summary>
        /// Holds the round's words in the order the view receives them; the view pairs word i with
        /// slot i and answer i.
        /// </summary>
        protected List<WordData> words;
        protected override async UniTask Init()
        {
            // Takes MatchingCount entries from CorrectWordOptions with RandomTake and resolves
            // each through the word provider.
            words = data.CorrectWordOptions.RandomTake(data.MatchingCount).Select(word => wordProvider.GetContent(word)).ToList(); ;
            await view.Init(words);

            await InitAndPositionKeyboard();
        }

        /// Wait one frame to position the keyboard and common game object should be positioned first
        private async UniTask InitAndPositionKeyboard()
        {
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Draggables is filled by view.Init, so this loop attaches nothing if it runs before
            // Init has completed.
            foreach (DragAndDropAnswer answer in view.Draggables)
            {
                answer.OnDragEventRX
                    .TakeUntilDestroy(this)
                    .Where((DragEventType evt) => !isCompleted && evt == DragEventType.OnBegin)
                    .Subscribe((_) =>
                    {
                        // Picking up an answer that already sits in a slot frees that slot first,
                        // so the slot can accept a drop again.
                        if (answer.AddedToSlotIndex.HasValue)
                        {
                            view.Slots[answer.AddedToSlotIndex.Value].RemoveAnswerFromSlot();
                        }
                        audioController.PlayOneShot(AudioIds.Click);
                    })
                    .AddTo(this);

                answer.OnDragEventRX
                        .TakeUntilDestroy(this)
                        .Where((DragEventType evt) => !isCompleted && evt == DragEventType.OnEnd)
                        .Subscribe((_) =>
                        {
                            answer.ScaleDown();
                            DragAndDropSlot slotUnderAnswer = GetSlotUnderAnswer(answer);
                            // A drop outside every slot just sends the picture back, with no
                            // feedback and no submission.
                            if (slotUnderAnswer == null)
                            {
                                answer.ReturnToOriginalPosition();
                                return;
                            }

                            // The feedback target is set before the correctness check so that both
                            // right and wrong feedback show on the slot that received the drop.
                            view.UpdateLastClickedButton(slotUnderAnswer.GetComponent<ButtonPosNegFeedback>());

                            // The view gives answer i only slot i as allowed, so this passes only
                            // when the picture lands on its own word.
                            if (answer.AllowedSlots.Contains(slotUnderAnswer.Index))
                            {
                                answer.AddedToSlotIndex = slotUnderAnswer.Index;
                                answer.SnapToSlot(slotUnderAnswer.GetSlotData(), slotUnderAnswer, false);
                                slotUnderAnswer.AddAnswerToSlot();
                                CheckAnswer(true);
                                // Disables the pointer down and up triggers on a correctly placed
                                // picture.
                                answer.GetComponent<UniRx.Triggers.ObservablePointerDownTrigger>().enabled = false;
                                answer.GetComponent<UniRx.Triggers.ObservablePointerUpTrigger>().enabled = false;
                            }
                            else
                            {
                                answer.ReturnToOriginalPosition();
                                CheckAnswer(false);
                            }
                        });
            }
        }

        /// <summary>
        /// A wrong drop submits false every time. A right drop submits true only once the whole
        /// board is correct. A right drop that leaves the board unfinished submits nothing but
        /// still shows feedback.
        /// </summary>
        protected void OnActionSubmitted(bool allCorrect, bool lastCorrect)
        {
            if (!lastCorrect)
            {
                SubmitAnswer(false);
            }
            else if (allCorrect)
            {
                SubmitAnswer(true);
            }

            view.ShowFeedback(lastCorrect, true);
        }

        protected void CheckAnswer(bool lastCorrect)
        {
            if (!lastCorrect)
            {
                OnActionSubmitted(false, false);
                return;
            }

            // Every draggable must be in a slot from its own allowed list. With three words and
            // two placed, the third has no slot index, so this is false and nothing is submitted.
            bool allCorrect = view.Draggables
                .All((DragAndDropAnswer answer) => answer.AddedToSlotIndex.HasValue && answer.AllowedSlots.Contains(answer.AddedToSlotIndex.Value));

            OnActionSubmitted(allCorrect, lastCorrect);
        }

        private DragAndDropSlot GetSlotUnderAnswer(DragAndDropAnswer answer)
        {
            foreach (DragAndDropSlot slot in view.Slots)
            {
                // Converts the drop position into the slot's local space so it can be tested
                // against the slot's rect. The first slot in list order that contains it wins.
                Vector2 localPoint = slot.RectTransform.InverseTransformPoint(answer.LastDropPosition);
                if (slot.RectTransform.rect.Contains(localPoint))
                {
                    return slot;
                }
            }

            return null;
        }
    }
}
