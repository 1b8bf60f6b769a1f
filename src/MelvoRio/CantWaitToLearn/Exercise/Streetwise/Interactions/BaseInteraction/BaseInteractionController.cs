/*
 * Generic base for interaction controllers: Start awaits the subclass Init, then calls Subscribe,
 * starts the instructions and listens for CompleteInteractionEvent, in that order. Subclasses
 * report each answer through SubmitAnswer, which moves the shared progression and attempt
 * counters, checks whether the interaction has ended, decides on blocking input and asks for
 * feedback. Completion writes success, state and mistake count back into the injected data;
 * running out of lives shows the correct answers for two seconds and then completes as a failure.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Zenject;
using Syvovo.Events;
using Syvovo.DebugMenu.Events;
using MelvoRio.CantWaitToLearn.Audio;
using System.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ProgressionSystem;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction {
  public class BaseInteractionController<T> : MonoBehaviour
      where T : BaseInteractionData {
    [Inject] protected T data;
    [Inject] protected InteractionLaunchArgs launchArgs;
    [Inject] protected IEventDispatcher eventDispatcher;
    [Inject] protected AttemptSystemController attemptSystemController;
    [Inject] protected InteractionProgressionSystemController interactionProgressionSystemController;
    [Inject] protected FeedbackSystemController feedbackSystemController;
    [Inject] protected AudioController audioController;
    [Inject] protected MiniGameInstructor instructor;
    [Inject] protected BaseInstructionProvider instructionProvider;
    [Inject] ExerciseInteractionBlockView interactionBlocker;
    /// <summary>
    /// Set only by CompleteInteraction(bool); subclasses and the blocked-tap handler use it to
    /// ignore input after the end.
    /// </summary>
    protected bool isCompleted;
    /// <summary>
    /// The last mistake count seen by IsCompletedCheck, used to tell whether a new mistake arrived
    /// since the previous check.
    /// </summary>
    int currentMistakes;

    public async UniTaskVoid Start() {
      // Init is awaited so subclass views exist before Subscribe attaches handlers to them.
      await Init();

      Subscribe();

      PlayInstructionAudio();

      eventDispatcher.AddEventListener<CompleteInteractionEvent>(CompleteInteraction);
    }

    void PlayInstructionAudio() {
      instructor.InstructionFinishedRX
        .Subscribe(_ => OnInstructionsFinished());

      PlayInstructions(instructionProvider.GetInstructionEntries(launchArgs.IsFirstInteraction), false);
    }

    protected void CompleteInteraction(CompleteInteractionEvent completeEvent) {
      // Forces completion by submitting one correct answer per required answer; e.g. with a total
      // of 3 and none given yet, the third call brings the count to 3 and ends the interaction.
      for (int i = 0; i < interactionProgressionSystemController.TotalCorrectAnswers; i++) { 
        SubmitAnswer(true);
        Debug.Log("Submitting answer " + (i+1));
      }
    }

    protected virtual void OnDestroy() {
      // Teardown frees loaded textures, lifts any input block, stops and destroys the instructor
      // and removes the listener added in Start.
      ImageLoadUtils.ClearUnmanagedTextures();

      UnblockInteraction();
      instructor.StopInstructions();
      if (instructor != null)
        Destroy(instructor.gameObject);

      eventDispatcher.RemoveEventListener<CompleteInteractionEvent>(CompleteInteraction);
    }

    protected virtual UniTask Init() {
      return UniTask.CompletedTask;
    }

    protected virtual void PlayInstructions(
        List<IPlayableEntry> playableEntries = null,
        bool allowRepeat = true,
        bool storeAsPreviousPlayedEntry = true) {
      // A null or empty list falls back to the provider's entries for this launch; if there are
      // still none, or the instructor declines to play, instructions are marked done at once and
      // the feedback system is told there are none.
      if (playableEntries == null || playableEntries.Count == 0)
        playableEntries = instructionProvider.GetInstructionEntries(launchArgs.IsFirstInteraction);

      if (playableEntries == null || playableEntries.Count == 0) {
        data.InstructionsCompleted.Value = true;
        feedbackSystemController.OnNoInstructions();
        return;
      }

      if (instructor.PlayInstructions(playableEntries, allowRepeat, storeAsPreviousPlayedEntry))
        feedbackSystemController.OnInstructionsStarted();
      else {
        data.InstructionsCompleted.Value = true;
        feedbackSystemController.OnNoInstructions();
      }
    }

    protected virtual void OnInstructionsFinished() {
      data.InstructionsCompleted.Value = true;
      feedbackSystemController.OnInstructionsFinished();
    }

    protected virtual void Subscribe() {
      attemptSystemController.OnInteractionFailedRX
        .Where(x => x.Equals(true))
        .Subscribe(x => {
          // Runs only on a true failure signal; MistakesMade is reset here and later overwritten
          // by CompleteInteraction.
          data.MistakesMade = 0;
          OnNoAttemptsLeft();
        })
        .AddTo(this);

      interactionBlocker.OnBlockedTapRX
        .Subscribe(x => {
          // Taps on the blocker bounce the feedback only while the interaction is still running.
          if (!isCompleted) feedbackSystemController.Bounce();
        }).AddTo(this);
    }

    protected void SubmitAnswer(bool isCorrect) {
      if (isCorrect) {
        // A correct answer only advances progress; a wrong one costs both a mistake and a life.
        interactionProgressionSystemController.CorrectAnswersRX.Value += 1;
      } else {
        attemptSystemController.CurrentMistakesRX.Value += 1;
        attemptSystemController.CurrentLivesRX.Value -= 1;
        Debug.Log("Is not Correct!");
      }

      // The end check runs before the block decision: with the base CompleteFeedback the await
      // finishes synchronously, so isCompleted is already set when blocking is decided, while an
      // override that really waits leaves it false at that point.
      CheckIfInteractionShouldEnd();
      CheckIfBlockInteractionAfteAnswer(isCorrect);

      feedbackSystemController.GiveFeedBack(isCorrect);
    }

    public bool HasMultipleCorrectAnswers() {
      return interactionProgressionSystemController.TotalCorrectAnswers > 1;
    }

    protected void CheckIfBlockInteractionAfteAnswer(bool isCorrect) {
      // Correct answer but replacable means still not fully completed so dont block
      if ((isCorrect && !isCompleted) || (!isCorrect && launchArgs.IsAssessment))
        return;

      // Otherwise input is blocked: after a finishing correct answer it stays blocked, and after a
      // wrong answer outside an assessment it is lifted again after one second.
      BlockInteraction();

      if (!isCorrect)
        interactionBlocker.DeactivateWithDelay(1f);
    }

    public void BlockInteraction() {
      interactionBlocker.Activate();
    }

    public void UnblockInteraction() {
      if (interactionBlocker != null)
        interactionBlocker.Deactivate();
    }

    protected virtual void OnNoAttemptsLeft() {
      // The correct answers are shown first; the failed completion follows two seconds later on a
      // timer tied to this object's lifetime.
      data.StateRX.Value = InteractionState.ShowCorrectAnswers;

      Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(x => {
        CompleteInteraction(false);
      }).AddTo(this);
    }

    protected async void CheckIfInteractionShouldEnd() {
      // IsCompletedCheck updates currentMistakes, so the count is captured first to tell whether
      // this check saw a new mistake; e.g. in an assessment with currentMistakes 0 and a new total
      // of 1, the interaction ends and success is false.
      int mistakesBeforeCheck = currentMistakes;
      // If interaction is completed
      if (!IsCompletedCheck())
        return;

      // An assessment ended by a new mistake is a failure.
      bool success = !(launchArgs.IsAssessment && currentMistakes > mistakesBeforeCheck);

      BlockInteraction();

      // Input stays blocked while completion feedback plays, before the final state is set.
      await CompleteFeedback();

      CompleteInteraction(success);
    }

    protected virtual bool IsCompletedCheck() {
      bool hasMistake = false;
      
      // Updating the remembered count is a side effect, so a second call for the same mistake no
      // longer counts it.
      if (attemptSystemController.CurrentMistakesRX.Value > currentMistakes) {
        currentMistakes = attemptSystemController.CurrentMistakesRX.Value;
        hasMistake = true;
      }

      // Ends when all required correct answers are in, e.g. 2 of 2, or on any new mistake during
      // an assessment.
      return interactionProgressionSystemController.CorrectAnswersRX.Value ==
             interactionProgressionSystemController.TotalCorrectAnswers || (hasMistake && launchArgs.IsAssessment);
    }

    protected virtual UniTask CompleteFeedback() {
      return UniTask.CompletedTask;
    }

    public async UniTask PreCompleteWait() {
      await Task.Delay(1000);
    }

    protected void CompleteInteraction(bool success) {
      // Marked first so input handlers that check isCompleted stop at once.
      isCompleted = true;

      data.IsSuccess = success;

      instructor.StopInstructions();

      data.StateRX.Value = success ? InteractionState.Success : InteractionState.Fail;

      int livesRemaining = attemptSystemController.CurrentLivesRX.Value;

      data.MistakesMade = attemptSystemController.CurrentMistakesRX.Value;

      // Attempts are shown as lives left out of MaxLives plus the launch's bonus lives, e.g. 2
      // left of 3 + 1 = 4.
      feedbackSystemController.SetAttempts(livesRemaining, attemptSystemController.MaxLives + launchArgs.BonusLives);
    }
  }
}
