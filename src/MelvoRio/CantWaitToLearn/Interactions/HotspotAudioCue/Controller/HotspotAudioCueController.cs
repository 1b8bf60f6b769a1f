/*
 * Drives an audio-cue hotspot round. Init passes the narrator instructions to the instruction
 * provider, builds the answer positions (shuffled if the data asks for it) and awaits the view.
 * Subscribe then wires answer clicks and background clicks, so it needs the answer list that the
 * view's InitAsync fills. Each answer is scored only on its first click, tracked in givenAnswers.
 * When no attempts are left, the correct answers are revealed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Model;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.View;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Controller
{
  public class HotspotAudioCueController : BaseInteractionController<HotspotAudioCueData>
  {

    [Inject] private HotspotAudioCueView view;

    /// <summary>
    /// Keeps every answer clicked in this round and is never cleared, so each answer can be scored
    /// once at most.
    /// </summary>
    private readonly HashSet<Answer> givenAnswers = new();

    protected override async UniTask Init()
    {
      // Only the generic provider takes instruction ids; any other provider type is left
      // unchanged.
      if (instructionProvider is GenericInteractionInstructionProvider gIprovider)
      {
        gIprovider.SetInstructionIds(data.NarratorInstructions);
      }

      // Positions are listed in answer order. Without shuffling, answer i sits at its own
      // position; with shuffling, positions A, B, C could become C, A, B, which puts answer 0 at
      // C.
      var answerPositions = data.Answers.Select(answer => answer.AnswerPosition).ToList();

      if (data.ShuffleAnswerPositions)
      {
        answerPositions.Shuffle();
      }

      await view.InitAsync(data, answerPositions);
    }

    protected override void Subscribe()
    {
      base.Subscribe();

      foreach (var answer in view.Answers)
      {
        var button = answer.GetComponent<Button>();

        // Clicks count only while the interaction is not completed and is in the Playing state.
        // The stream ends when the answer's object is destroyed.
        button.OnPointerClickAsObservable().TakeUntilDestroy(answer).Where((x) => !isCompleted && data.StateRX.Value == InteractionState.Playing).Subscribe((x) =>
        {
          // Make sure you can't click the same answer twice.
          if (givenAnswers.Contains(answer))
          {
            return;
          }

          // The answer is recorded before scoring, so a repeat click is ignored whether the first
          // pick was right or wrong.
          givenAnswers.Add(answer);
          
          var isCorrect = answer.AnswerData.IsCorrectAnswer;

          // In rounds with more than one correct answer, each correct pick gets a checkmark, so
          // answers already found stay marked.
          if (isCorrect && HasMultipleCorrectAnswers())
          {
            answer.SetCheckmark();
          }

          // The view shows the result before SubmitAnswer passes it to the base controller.
          view.SelectAnswer(isCorrect, answer, x.position);

          SubmitAnswer(isCorrect);
        }).AddTo(this);
      }

      // Clicking the background checks only for the Playing state. It plays a click sound and
      // replays every answer's indicator. The subscription lasts as long as the background object.
      view.TouchDetectionBackground.OnPointerClickAsObservable().Where(x => data.StateRX.Value == InteractionState.Playing).Subscribe((x) =>
      {
        audioController.PlayOneShot(AudioIds.Click, 1f);
        foreach (var answer in view.Answers)
        {
          answer.Animate();
        }
      }).AddTo(view.TouchDetectionBackground);
    }

    /// <summary>
    /// After the base handling, every answer not picked correctly is deselected. Every correct
    /// answer, including ones never clicked, then shows positive feedback.
    /// </summary>
    protected override void OnNoAttemptsLeft()
    {
      base.OnNoAttemptsLeft();

      foreach (var unansweredAnswers in view.Answers.Where(a => a.AnsweredCorrect == false))
      {
        unansweredAnswers.Deselect();
      }

      foreach (var correctAnswer in view.Answers.Where(a => a.AnswerData.IsCorrectAnswer))
      {
        correctAnswer.ShowAnswer();
      }
    }
  }
}
