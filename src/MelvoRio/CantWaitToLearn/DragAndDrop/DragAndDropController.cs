/*
 * Runs a drag-and-drop exercise: it sets up the view from data, listens to each answer's drag
 * events, and judges every drop against the slot under it. A drop onto no slot, or onto an
 * occupied slot, just sends the answer home without submitting. Otherwise the answer snaps in or
 * bounces back, and the result is submitted. When no attempts are left, remaining empty slots are
 * filled with allowed answers, and single-touch input is forced until the controller is destroyed.
 */
using Cysharp.Threading.Tasks;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public class DragAndDropController : BaseInteractionController<DragAndDropData>
    {
        [Inject] private DragAndDropView view;

        protected override UniTask Init()
        {
            // The type test sets narrator instruction ids only when the launcher bound the generic
            // provider.
            if (instructionProvider is GenericInteractionInstructionProvider genericInteractionInstructionProvider)
                genericInteractionInstructionProvider.SetInstructionIds(data.NarratorInstructions);

            // Single touch keeps one finger in charge of a drag; OnDestroy turns multi-touch back
            // on.
            UnityEngine.Input.multiTouchEnabled = false;
            interactionProgressionSystemController.Hide();
            view.Init(data);
            return UniTask.CompletedTask;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnityEngine.Input.multiTouchEnabled = true;
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            foreach (var answer in view.Answers)
            {
                // Both streams end with this controller through TakeUntilDestroy and stop reacting
                // once isCompleted is set.
                answer.OnDragEventRX.TakeUntilDestroy(this)
                    .Where(evt => !isCompleted && evt == DragEventType.OnBegin)
                    .Subscribe(_ =>
                    {
                        audioController.PlayOneShot(AudioIds.Click);
                    }).AddTo(this);

                answer.OnDragEventRX.TakeUntilDestroy(this)
                    .Where(x => !isCompleted && x == DragEventType.OnEnd)
                    .Subscribe(x =>
                    {
                        var currentSlot = GetSlotUnderAnswer(answer);

                        // A slot counts as occupied when its added-answer count is above zero.
                        // Dropping there, or outside every slot, is not counted as an attempt.
                        if (currentSlot == null || currentSlot.AddedAnswersRx.Value > 0)
                        {
                            answer.ReturnToOriginalPosition();
                            return;
                        }

                        // Correct when the slot's Index is in the answer's allowed list. For
                        // example, an answer allowing [0, 2] dropped on slot 2 snaps in; dropped
                        // on empty slot 1 it returns home and slot 1 shows negative feedback.
                        bool isCorrect = answer.AllowedSlots.Contains(currentSlot.Index);
                        if (isCorrect == true)
                        {
                            // data.Slots is indexed by the slot's Index, so Index must match the
                            // slot's position in data.Slots.
                            answer.SnapToSlot(data.Slots[currentSlot.Index], currentSlot);
                            currentSlot.AddAnswerToSlot();
                            currentSlot.GetComponent<ButtonPosNegFeedback>().PositiveFeedback(true, 1.4f, 1.5f).Forget();
                        }
                        else
                        {
                            answer.ReturnToOriginalPosition();
                            currentSlot.PlayFeedbackAnimation(false);
                        }
                        SubmitAnswer(isCorrect);
                    });

            }

            // Tapping the background while the exercise is playing bounces every answer and every
            // slot.
            view.TouchDetectionBackground.OnPointerClickAsObservable().TakeUntilDestroy(this)
                .Where(x => !isCompleted && data.StateRX.Value == InteractionState.Playing)
                .Subscribe(x =>
                {
                    audioController.PlayOneShot(AudioIds.Click);
                    foreach (var answer in view.Answers)
                    {
                        answer.PlayBounceAnimation();
                    }
                    foreach (var slot in view.Slots)
                    {
                        slot.PlayBounceAnimation();
                    }
                });
        }

        /// <summary>
        /// Reveals the solution. Answers are disabled first, which sends unsnapped ones home. Then,
        /// for each slot in order, the first unsnapped answer allowed there is snapped in. view and
        /// data lists are paired by index, so they must be in the same order. For example, if
        /// answers 1 and 2 both allow slot 0, answer 1 fills it and answer 2 is skipped, because
        /// the slot's count is now 1.
        /// </summary>
        protected override void OnNoAttemptsLeft()
        {
            base.OnNoAttemptsLeft();
            DisableAnswers();

            for (int slotIndex = 0; slotIndex < data.Slots.Count; slotIndex++)
            {
                for (int answerIndex = 0; answerIndex < data.Answers.Count; answerIndex++)
                {
                    var slot = view.Slots[slotIndex];
                    var answer = view.Answers[answerIndex];

                    if (slot.AddedAnswersRx.Value > 0 || answer.IsSnapped)
                        continue;

                    if (data.Answers[answerIndex].AllowedSlots.Any(s => s.Index == slotIndex))
                    {
                        answer.Snap(data.Slots[slotIndex]);
                        slot.AddAnswerToSlot();
                    }
                }
            }
        }

        private void DisableAnswers()
        {
            foreach (var answer in view.Answers)
            {
                answer.Disable();
            }
        }

        /// <summary>
        /// LastDropPosition is a world point. It is moved into each slot's local space and tested
        /// against that slot's rect. The first slot in view order that contains the point wins, so
        /// overlapping slots favour earlier ones; null means the drop hit no slot.
        /// </summary>
        private DragAndDropSlot GetSlotUnderAnswer(DragAndDropAnswer answer)
        {
            foreach (var slot in view.Slots)
            {
                var locationInSlot = (UnityEngine.Vector2)slot.RectTransform.InverseTransformPoint(answer.LastDropPosition);

                if (slot.RectTransform.rect.Contains(locationInSlot))
                    return slot;
            }
            return null;
        }
    }
}
