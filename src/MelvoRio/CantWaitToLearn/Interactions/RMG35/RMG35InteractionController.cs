/*
 * Runs the RMG35 drag-and-drop round. Init picks one word at random from the configured options
 * and hands it to the view, and Subscribe listens to every draggable's begin and end events.
 * Dropping a tile on an empty, allowed slot snaps it there and counts as correct, while dropping
 * it on a disallowed slot submits a wrong answer at once. Once every tile sits in a slot, input is
 * blocked, the target audio plays, and the correct answer is submitted after it ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SRF;
using MelvoRio.CantWaitToLearn.Audio;
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using UniRx;
using System;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG35
{
    public class RMG35InteractionController : BaseInteractionController<RMG35InteractionData>
    {
        [Inject] protected RMG35InteractionView InteractionView;
        [Inject] protected readonly WordContentProvider wordContentProvider;

        protected WordData correctAnswer;

        protected override async UniTask Init()
        {
            // A fresh id is drawn each time Init runs, so the same config can yield different
            // words.
            correctAnswer = GetCorrectWord(data.CorrectWordOptions);
            await InteractionView.Init(correctAnswer);
            await InitAndPositionKeyboard();
        }

        protected WordData GetCorrectWord(List<string> availableCorrectWordsIds)
        {
            return wordContentProvider.GetContent(availableCorrectWordsIds.RandomOrDefault());
        }

        protected override void OnInstructionsFinished()
        {
            InteractionView.InstructionFinished();
            base.OnInstructionsFinished();
        }

        private async UniTask InitAndPositionKeyboard()
        {
            // Init completes only after this one-frame wait at the last post-late-update stage.
            await UniTask.DelayFrame(1, PlayerLoopTiming.LastPostLateUpdate);
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            foreach (var answer in InteractionView.Draggables)
            {
                answer.OnDragEventRX
                    .TakeUntilDestroy(this)
                    .Where(evt => !isCompleted && evt == DragEventType.OnBegin)
                    .Subscribe(_ =>
                    {
                        // Picking up a tile that was already placed frees its slot, so another
                        // tile can go there.
                        if (answer.AddedToSlotIndex.HasValue)
                        {
                            InteractionView.Slots[answer.AddedToSlotIndex.Value].RemoveAnswerFromSlot();
                        }
                        InteractionView.UpdateLastClickedButton(answer.GetComponent<ButtonPosNegFeedback>());
                        audioController.PlayOneShot(AudioIds.Click);
                    }).AddTo(this);

                answer.OnDragEventRX
                    .TakeUntilDestroy(this)
                    .Where(x => !isCompleted && x == DragEventType.OnEnd)
                    .Subscribe(async x =>
                    {
                        answer.ScaleDown();

                        DragAndDropSlot slot = GetSlotUnderAnswer(answer);
                        // A drop outside every slot or onto an occupied slot just sends the tile
                        // back and scores nothing either way.
                        if (slot == null || slot.AddedAnswersRx.Value > 0)
                        {
                            answer.ReturnToOriginalPosition();
                            return;
                        }

                        if (answer.AllowedSlots.Contains(slot.Index))
                        {
                            // The slot index is recorded before CheckAnswer runs, so the
                            // just-placed tile counts when it tests whether all slots are filled.
                            answer.AddedToSlotIndex = slot.Index;
                            answer.SnapToSlot(slot.GetSlotData(), slot);
                            slot.AddAnswerToSlot();
                            CheckAnswer(true, 0.15f);
                            return;
                        }
                        answer.ReturnToOriginalPosition();
                        CheckAnswer(false);
                    });


            }
        }

        protected void CheckAnswer(bool isCorrect, float feedbackDelaySeconds = 0f)
        {
            bool allSlotsFilled = InteractionView.Draggables.All(answer => answer.AddedToSlotIndex.HasValue);

            if (isCorrect)
            {
                // Feedback appears after the given delay, which is 0.15 seconds when called from a
                // successful snap.
                Observable.Timer(TimeSpan.FromSeconds(feedbackDelaySeconds)).Subscribe(_ =>
                {
                    InteractionView.ShowFeedback(isCorrect);
                });

                if (allSlotsFilled)
                {
                    BlockInteraction();
                    Observable.Timer(TimeSpan.FromSeconds(0.8f)).Subscribe(a =>
                    {
                        InteractionView.PlayTargetAudio();
                        // Submission waits for the target audio plus 0.3 seconds. With a
                        // 1.2-second clip, the answer is submitted 0.8 + 1.5 = 2.3 seconds after
                        // the last tile lands.
                        Observable.Timer(TimeSpan.FromSeconds(InteractionView.GetTargetAudioTime() + 0.3f)).Subscribe(_ =>
                        {
                            SubmitAnswer(true);
                        });
                    });
                }
                return;
            }
            SubmitAnswer(false);
        }

        private DragAndDropSlot GetSlotUnderAnswer(DragAndDropAnswer answer)
        {
            foreach (DragAndDropSlot slot in InteractionView.Slots)
            {
                // The world-space drop point is converted into each slot's local space and tested
                // against that slot's rect. The first slot in Slots order that contains it wins,
                // and null means no slot matched.
                Vector2 posSlot = slot.RectTransform.InverseTransformPoint(answer.LastDropPosition);
                if (slot.RectTransform.rect.Contains(posSlot)) return slot;
            }
            return null;
        }
    }
}
