/*
 * Runs a letter-tapping round. Init picks one target letter at random, builds a pool of other
 * letters, and has the view lay out answers that include CorrectLetterCount copies of the target.
 * Subscribe listens for clicks on each answer while the interaction is playing and submits one
 * answer per accepted click. OnNoAttemptsLeft clears wrong selections and replays the correct
 * answers already found.
 */
using Cysharp.Threading.Tasks;
using SRF;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG600
{
    public class RMG600InteractionController : BaseInteractionController<RMG600InteractionData>
    {
        [Inject] private readonly RMG600InteractionView view;
        [Inject] private readonly LetterContentProvider letterContentProvider;

        /// <summary>
        /// Holds the correct answers already found, and clicks on these are ignored. Wrong answers
        /// are never added, so they can be tapped again.
        /// </summary>
        private List<RMG600Answer> clickedClickables = new List<RMG600Answer>();

        protected override async UniTask Init()
        {
            var targetLetterId = data.TargetLetterOptions.Random();
            var targetLetter = letterContentProvider.GetContent(targetLetterId);

            List<LetterData> incorrectLetteres = new();

            // With no incorrect ids configured, every letter the provider holds becomes a
            // distractor candidate.
            if (data.IncorrectLetterOptions == null || data.IncorrectLetterOptions.Count == 0)
            {
                incorrectLetteres = letterContentProvider.GetAllContent().ToList();
            }
            else
            {
                incorrectLetteres = data.IncorrectLetterOptions.Select(letterId =>
                {
                    var letter = letterContentProvider.GetContent(letterId);
                    return letter;
                }).ToList();
            }

            // Drops the target from the pool so no distractor has the target's letter id.
            incorrectLetteres = incorrectLetteres.Where(letter => letter.LetterId != targetLetterId).ToList();

            Debug.Log($"Correct: {targetLetterId}");
            Debug.Log($"Incorrect: {string.Join(",",incorrectLetteres.Select(i => i.LetterId))}");

            await view.Init(targetLetter, incorrectLetteres, data.CorrectLetterCount);

            await InitAndPositionKeyboard();
        }

        private async UniTask InitAndPositionKeyboard()
        {
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            foreach (var answer in view.Answers)
            {
                // Each subscription ends when its answer object is destroyed.
                answer.GetComponent<Button>().OnPointerClickAsObservable()
                          .TakeUntilDestroy(answer)
                          .Where(ptr => !isCompleted && data.StateRX.Value == InteractionState.Playing)
                          .Subscribe((ptr) =>
                          {
                              if (!clickedClickables.Contains(answer))
                              {
                                  bool correct = answer.IsCorrect;

                                  if (correct)
                                  {
                                      // The checkmark marks found answers only when several
                                      // correct ones must be found.
                                      if (HasMultipleCorrectAnswers())
                                          answer.SetCheckmark();

                                      clickedClickables.Add(answer);
                                  }

                                  // Every accepted click, right or wrong, deselects the answers
                                  // not yet answered correctly, shows this answer's feedback and
                                  // submits one answer.
                                  view.SelectAnswer(correct, answer, ptr.position);
                                  SubmitAnswer(correct);
                              }
                          })
                          .AddTo(this);
            }
        }

        protected override void OnNoAttemptsLeft()
        {
            base.OnNoAttemptsLeft();

            // Clears the selection on answers not answered correctly and replays the positive
            // visual on the ones found.
            foreach (var answer in view.Answers.Where(a => !a.AnsweredCorrect))
            {
                answer.Deselect();
            }

            foreach (var answer in view.Answers.Where(a => a.AnsweredCorrect))
                answer.ShowAnswer();
        }
    }
}
