/*
 * Runs one sound-match round with a single drop slot. After the view is initialised, each
 * draggable answer gets two handlers. On drag begin, the slot is freed if this answer was in it.
 * On drag end, the drop point is tested against the slot's rect: the answer snaps in if the slot
 * is allowed, otherwise it returns to its place. CheckAnswer compares the answer's id with
 * CorrectAnswerId and shows feedback after a delay. A wrong answer is submitted at once. A correct
 * one blocks interaction and is submitted after the target sound's length.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch
{
    public class SimpleSoundMatchInteractionController : BaseInteractionController<SimpleSoundMatchInteractionData>
    {

        [Inject] protected SimpleSoundMatchInteractionView interactionView;
        
        protected override async UniTask Init()
        {
            await interactionView.Init(data);
            // This only waits one Update frame, so Init finishes one frame after the view is
            // ready.
            await InitAndPositionKeyboard();
        }

        protected override void OnInstructionsFinished()
        {
            interactionView.InstructionFinished();
            
            base.OnInstructionsFinished();
        }

        private async UniTask InitAndPositionKeyboard()
        {
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
        }
        
        protected override void Subscribe()
        {
            base.Subscribe();

            // Both handlers end when this controller is destroyed, and the isCompleted filter
            // ignores drags once the round is complete.
            foreach (var answer in interactionView.Draggables)
            {
                answer.OnDragEventRX
                    .TakeUntilDestroy(this)
                    .Where(evt => !isCompleted && evt == DragEventType.OnBegin)
                    .Subscribe(_ =>
                    {
                        // A non-null AddedToSlotIndex means this answer was sitting in the slot,
                        // so picking it up empties the slot.
                        if (answer.AddedToSlotIndex != null)
                        {
                            interactionView.Slot.RemoveAnswerFromSlot();
                        }

                        audioController.PlayOneShot(AudioIds.Click);

                    })
                    .AddTo(this);
                
                answer.OnDragEventRX
                    .TakeUntilDestroy(this)
                    .Where(x => !isCompleted && x == DragEventType.OnEnd)
                    .Subscribe(_ =>
                    {
                        answer.ScaleDown();

                        DragAndDropSlot draggedSlot = GetSlotUnderAnswer(answer);
                        if (draggedSlot == null)
                        {
                            answer.ReturnToOriginalPosition();
                            return;
                        }

                        // A drop on a slot that is not allowed still runs CheckAnswer, with no
                        // delay. The answer's id then decides correctness even though it was not
                        // placed.
                        if (answer.AllowedSlots.Contains(draggedSlot.Index))
                        {
                            answer.AddedToSlotIndex = draggedSlot.Index;
                            answer.SnapToSlot(draggedSlot.GetSlotData(), draggedSlot);
                            
                            draggedSlot.AddAnswerToSlot();
                            
                            interactionView.UpdateLastClickedButton(answer.GetComponent<ButtonPosNegFeedback>());
                            // Feedback appears 0.15 s after the snap.
                            CheckAnswer(answer.GetComponent<SimpleSoundMatchAnswer>(), 0.15f);
                        }
                        else
                        {
                            answer.ReturnToOriginalPosition();
                            CheckAnswer(answer.GetComponent<SimpleSoundMatchAnswer>());
                        }
                    });
            }
        }

        protected void CheckAnswer(SimpleSoundMatchAnswer chosenAnswer, float feedbackDelaySeconds = 0)
        {
            var isCorrect = data.InteractionMatchPractice.CorrectAnswerId == chosenAnswer.GetTargetId();
            
            Observable.Timer(TimeSpan.FromSeconds(feedbackDelaySeconds))
                .Subscribe(_ => interactionView.ShowFeedback(isCorrect, true));

            // A wrong answer is submitted immediately and leaves interaction open, so the child
            // can try again.
            if (!isCorrect)
            {
                SubmitAnswer(false);
                return;
            }

            BlockInteraction();
            // For example, with a 1.2 s target clip, SubmitAnswer(true) runs 1.2 s after the
            // correct drop while input stays blocked.
            Observable.Timer(TimeSpan.FromSeconds(interactionView.TargetSoundButton.GetAudioTime()))
                .Subscribe(_ => SubmitAnswer(true));
        }

        /// <summary>
        /// There is only one slot: it is returned when the drop point, converted into the slot's
        /// local space, falls inside its rect, and otherwise null is returned.
        /// </summary>
        private DragAndDropSlot GetSlotUnderAnswer(DragAndDropAnswer answer)
        {
            // Transform from screen space to local space of slots and check collision
            Vector2 localPointerPosition = interactionView.Slot.RectTransform.InverseTransformPoint(answer.LastDropPosition);
            if (!interactionView.Slot.RectTransform.rect.Contains(localPointerPosition))
            {
                return null;
            }

            return interactionView.Slot;
        }
    }
}
