/*
 * Runs a single quiz round: Init shuffles the answers, repoints CorrectAnswer to the new position
 * and builds the view, then Subscribe wires answer taps to a suspense animation whose end submits
 * the answer to the base controller. Correctness is judged by index, so view.Answers must stay in
 * the same order as data.Answers. Taps elsewhere bounce the answers or toggle the picture zoom,
 * and running out of attempts reveals the correct answer.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using ModestTree;
using UniRx;
using UniRx.Triggers;
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Quiz;

namespace MelvoRio.CantWaitToLearn.Exercise {
  public class QuizController : BaseInteractionController<QuizData> {
    [Inject] QuizView view;
    bool isAnswerAnimationPlaying = false;

    protected override UniTask Init() {
      (instructionProvider as GenericInteractionInstructionProvider)
                            ?.SetInstructionIds(data.NarratorInstructions);
      interactionProgressionSystemController.Hide();
      // Shuffling must come before view.Init, because the view builds its answer objects in array
      // order.
      ShuffleAnswers();
      view.Init(data);
      return UniTask.CompletedTask;
    }

    void ShuffleAnswers() {
      // The correct answer's object is kept so its new index can be found after sorting by random
      // keys; e.g. answers [A,B,C] with CorrectAnswer 0 shuffled to [C,A,B] gives CorrectAnswer 1.
      QuizData.QuizAnswer correct = data.Answers[data.CorrectAnswer];
      System.Random random = new System.Random((int)DateTime.UtcNow.Ticks);
      data.Answers = data.Answers
          .OrderBy(x => random.Next())
          .ToArray();

      // The lookup compares object references, so two answers with the same text cannot be
      // confused.
      data.CorrectAnswer = data.Answers.IndexOf(data.Answers.First(x => x == correct));
    }

    protected override void Subscribe() {
      base.Subscribe();

      foreach (BaseQuizAnswer answer in view.Answers) {
        // Taps are ignored during another answer's suspense animation, on an already selected
        // answer, after completion, or outside the Playing state.
        answer.Image.OnPointerClickAsObservable()
            .TakeUntilDestroy(answer)
            .Where(x => !isAnswerAnimationPlaying && !answer.IsSelected && !isCompleted
                        && data.StateRX.Value == InteractionState.Playing)
            .Subscribe(x => {
              audioController.PlayOneShot(AudioIds.Click);

              foreach (BaseQuizAnswer a in view.Answers.Where(a => a.IsSelected))
                a.Deselect();

              // Set before ShowAnswer so taps on other answers are dropped until the suspense
              // animation reports completion.
              isAnswerAnimationPlaying = true;

              bool isCorrect = data.CorrectAnswer == view.Answers.IndexOf(answer);

              // Subscribed before ShowAnswer starts the animation; First takes only the first
              // completion, and only then is the answer submitted.
              answer.SuspenseAnimationCompletedRX.First().Subscribe(_ => {
                isAnswerAnimationPlaying = false;
                SubmitAnswer(isCorrect);
              }).AddTo(this);

              answer.ShowAnswer(isCorrect);
            })
            .AddTo(this); //Default dispoable
      }

      // While playing, a tap on the background bounces every answer.
      view.Background.OnPointerClickAsObservable()
        .Where(x => data.StateRX.Value == InteractionState.Playing)
        .Subscribe(x => {
          audioController.PlayOneShot(AudioIds.Click);

          foreach (BaseQuizAnswer answer in view.Answers)
            answer.PlayBounceAnimation();
        })
        .AddTo(view.Background);

      view.Shade
          .OnPointerClickAsObservable()
          .Merge(view.QuestionPicture.OnPointerClickAsObservable())
          .TakeUntilDestroy(view)
          .Subscribe(x => {
            audioController.PlayOneShot(AudioIds.Click);
            view.ToggleZoom();
          })
          .AddTo(this);
    }

    /// <summary>
    /// After the base sets ShowCorrectAnswers and schedules the failed completion, only the answer
    /// at CorrectAnswer is revealed, using ShowAnswer without a correctness argument.
    /// </summary>
    protected override void OnNoAttemptsLeft() {
      base.OnNoAttemptsLeft();

      foreach (BaseQuizAnswer answer in view.Answers.Where(a => data.CorrectAnswer == view.Answers.IndexOf(a))) //So get the correct answer only
        answer.ShowAnswer();
    }
  }
}
