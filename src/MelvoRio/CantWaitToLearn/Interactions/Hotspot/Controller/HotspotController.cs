/*
 * Runs the Hotspot interaction. Init passes the narrator instruction ids to the instruction
 * provider, can shuffle the answer positions, and initialises the view. Subscribe then wires click
 * streams on each answer button and on the background. An answer click counts once, and only while
 * the interaction is Playing and not completed. It marks correct answers, plays feedback through
 * the view and submits the result to the base controller. A background click only plays a sound
 * and animates every answer. When no attempts are left, wrong answers are deselected and every
 * correct answer is revealed.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.View;
using MelvoRio.CantWaitToLearn.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.Hotspot.Controller
{
    /// <summary>
    /// Controller for the Hotspot interaction.
    /// Handles touch dectection for the background and individual answers.
    /// </summary>
    public class HotspotController : 
        BaseInteractionController<HotspotData>
    {
        [Inject]
        private HotspotView view;

        /// <summary>
        /// Answers already clicked, so each answer submits at most once.
        /// </summary>
        private readonly HashSet<Answer> givenAnswers = new HashSet<Answer>();

        protected override UniTask Init()
        {
            // Update instruction provider
            (instructionProvider as GenericInteractionInstructionProvider)?
                .SetInstructionIds(data.NarratorInstructions);
            
            // Check if answers need to be randomized
            var answerPositions = data.Answers.Select(answer => answer.AnswerPosition).ToList();
            // The positions list follows the order of data.Answers, and shuffling reorders only
            // this list before it reaches the view.
            if (data.ShuffleAnswerPositions)
            {
                answerPositions.Shuffle();
            }
            
            // Initialize view
            view.Init(data, answerPositions);
            
            return UniTask.CompletedTask;
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            foreach (var answer in view.Answers)
            {
                // The filter drops clicks after completion or whenever the state is not Playing,
                // and the stream ends when the answer object is destroyed.
                answer
                    .GetComponent<Button>()
                    .OnPointerClickAsObservable()
                    .TakeUntilDestroy(answer)
                    .Where(x => !isCompleted && data.StateRX.Value == InteractionState.Playing)
                    .Subscribe(x =>
                    {
                        // A repeat click on an answer already given is ignored, so it neither
                        // replays feedback nor submits again.
                        if (givenAnswers.Contains(answer))
                        {
                            return;
                        }

                        givenAnswers.Add(answer);

                        var isAnswerCorrect = answer.AnswerData.IsCorrectAnswer;
                        
                        // Mark the answer as having checkmark
                        if (isAnswerCorrect)
                        {
                            answer.SetCheckmark();
                        }
                        
                        // Play corresponding audio and animation
                        view.SelectAnswer(isAnswerCorrect, answer, x.position);

                        SubmitAnswer(isAnswerCorrect);
                    })
                    .AddTo(this);
            }

            // This stream does not check isCompleted, unlike the answer clicks, and its
            // subscription is tied to the background object.
            view.TouchDetectionBackground
                .OnPointerClickAsObservable()
                .Where(x => data.StateRX.Value == InteractionState.Playing)
                .Subscribe(x =>
                {
                    // Play click sound
                    audioController.PlayOneShot(AudioIds.Click, 1f);
                    
                    // Animate all the answers
                    foreach(var answer in view.Answers)
                    {
                        answer.Animate();
                    }
                })
                .AddTo(view.TouchDetectionBackground);
        }

        protected override void OnNoAttemptsLeft()
        {
            base.OnNoAttemptsLeft();
            
            // Deselect wrong answers
            foreach (Answer answer in view.Answers.Where(a => !a.AnsweredCorrect))
            {
                answer.Deselect();
            }
            
            // Show all correct answers
            foreach (var answer in view.Answers.Where(a => a.AnswerData.IsCorrectAnswer))
            {
                answer.ShowAnswer();
            }
        }
    }
}
