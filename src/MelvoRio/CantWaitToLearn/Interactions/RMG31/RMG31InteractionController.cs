/*
 * Runs one RMG31 round: it picks a correct word and some wrong ones, hands them to the view, then
 * judges each answer the child drops on the single slot. A drop inside the slot rectangle snaps
 * the answer there if that slot index is allowed; otherwise the answer flies back. In both cases
 * CheckAnswer compares word ids. A correct word blocks input, shows feedback and plays the word
 * before it is submitted; a wrong word is submitted at once. The isCompleted filter ignores drags
 * once the round is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using IEnumerableExtensions;
using SRF;
using TMPro;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using Zenject;
using Observable = UniRx.Observable;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG31
{
    public class RMG31InteractionController : BaseInteractionController<RMG31InteractionData>
    {
        [Inject] protected RMG31InteractionInteractionView InteractionView;
        [Inject] protected readonly WordContentProvider wordContentProvider;
        [Inject] protected readonly IReadingContentProvider<WordData> contentProvider;

        protected WordData correctAnswer;
        protected List<WordData> answers;

        protected override async UniTask Init()
        {
            correctAnswer = GetCorrectWord(data.CorrectWordOptions);
            answers = GetIncorrectWords(data.IncorrectWordOptions, correctAnswer);
            // The correct word is appended last, so answers holds the wrong words followed by the
            // correct one.
            answers.Add(correctAnswer);
            await InteractionView.Init(correctAnswer, answers);
            await InitAndPositionKeyboard();
        }

        protected WordData GetCorrectWord(List<string> availableCorrectWordsIds)
        {
            // One id is picked at random from the configured correct options and resolved to its
            // word data.
            var correctId = availableCorrectWordsIds.RandomOrDefault();
            return wordContentProvider.GetContent(correctId);
        }

        protected List<WordData> GetIncorrectWords(List<string> availableIncorrectWordsIds, WordData correctWordId,
            int incorrectOptionsCount = 3)
        {
            // Configured wrong ids are taken as they are, up to incorrectOptionsCount of them at
            // random. With none configured, words are drawn from all content, leaving out the
            // correct word and any word without an Illustration.
            if (availableIncorrectWordsIds != null && availableIncorrectWordsIds.Any())
            {
                return availableIncorrectWordsIds
                    .ConvertAll(id => contentProvider.GetContent(id))
                    .RandomTake(incorrectOptionsCount)
                    .ToList();
            }
            else
            {
                var excludeContent = new List<WordData>() { correctWordId };
                bool IncludeContent(WordData word) { return word.Illustration != null; }

                return contentProvider.RandomTake(incorrectOptionsCount, excludeContent, IncludeContent)
                    .ToList();
            }
        }
        
        protected override void OnInstructionsFinished()
        {
            InteractionView.InstructionFinished();
            base.OnInstructionsFinished();
        }

        private async UniTask InitAndPositionKeyboard()
        {
            // Init completes one Update frame after the view has finished its own Init.
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            foreach (DragAndDropAnswer answer in InteractionView.Draggables)
            {
                //Register button listener
                answer.OnDragEventRX
                    .TakeUntilDestroy(this)
                    .Where(evt => !isCompleted && evt == DragEventType.OnBegin)
                    .Subscribe(_ =>
                    {
                        // A drag that starts from the slot empties the slot first, so the slot can
                        // take an answer again.
                        if (answer.AddedToSlotIndex != null)
                        {
                            InteractionView.Slot.RemoveAnswerFromSlot();
                        }
                        
                        // updating last clicked button in view
                        InteractionView.UpdateLastClickedButton(answer.GetComponent<ButtonPosNegFeedback>());

                        audioController.PlayOneShot(AudioIds.Click, 1);
                    })
                    .AddTo(this);

                //Register OnDragEnd
                answer.OnDragEventRX
                    .TakeUntilDestroy(this)
                    .Where(x => !isCompleted && x == DragEventType.OnEnd)
                    .Subscribe(_ =>
                    {
                        answer.ScaleDown();

                        //Check if answer is on a slot
                        var closestSlot = GetSlotUnderAnswer(answer);
                        // A drop outside the slot rectangle sends the answer home without counting
                        // as an attempt.
                        if (closestSlot == null)
                        {
                            answer.ReturnToOriginalPosition();
                            return;
                        }
                        
                        //check if it is the correct slot
                        if (answer.AllowedSlots.Contains(closestSlot.Index))
                        {
                            //set on slot
                            answer.AddedToSlotIndex = closestSlot.Index;
                            answer.SnapToSlot(closestSlot.GetSlotData(), closestSlot);
                            closestSlot.AddAnswerToSlot();

                            // The word id of the dropped answer, not the slot it landed in,
                            // decides whether it is correct.
                            CheckAnswer(answer.GetComponent<RMG31DragAndDropAnswer>(), 0.15f);
                        }
                        else
                        {
                            answer.ReturnToOriginalPosition();
                            CheckAnswer(answer.GetComponent<RMG31DragAndDropAnswer>(), 0.35f);
                        }
                    });
            }
        }

        protected void CheckAnswer(RMG31DragAndDropAnswer chosenAnswer, float feedbackDelaySeconds = 0f)
        {
            var isCorrect = correctAnswer.Id == chosenAnswer.GetTargetId();
            if (isCorrect)
            {
                // Input is blocked at once, so no second answer can be dropped during the feedback
                // sequence.
                BlockInteraction();
                var delayFeedback = Observable.Timer(TimeSpan.FromSeconds(feedbackDelaySeconds));
                delayFeedback.Subscribe(_ =>
                {
                    InteractionView.ShowFeedback(isCorrect);
                });
                
                var delay = Observable.Timer(TimeSpan.FromSeconds(0.8f));
                delay.Subscribe(a =>
                {
                    chosenAnswer.PlayAudio();
                    // Submission waits for the word clip plus 0.3 s after the clip starts; with a
                    // 1.2 s clip, a correct drop is submitted about 0.8 + 1.5 = 2.3 s later.
                    var delay2 = Observable.Timer(TimeSpan.FromSeconds(chosenAnswer.GetClipTime() + 0.3f));
                    delay2.Subscribe(_ =>
                    {
                        SubmitAnswer(isCorrect);
                    });
                });
            }
            else
            {
                // The delay argument is used only on the correct path; a wrong word is submitted
                // immediately.
                SubmitAnswer(false);
            }
        }

        private DragAndDropSlot GetSlotUnderAnswer(DragAndDropAnswer answer)
        {
            // LastDropPosition is converted into the slot's local space so it can be tested
            // against the slot's rect, which is also given in local coordinates.
            Vector2 localMousePosition =
                InteractionView.Slot.RectTransform.InverseTransformPoint(answer.LastDropPosition); //relative position
            if (!InteractionView.Slot.RectTransform.rect.Contains(localMousePosition)) return null;
            return InteractionView.Slot;
        }
    }
}
