/*
 * Builds the audio-cue hotspot scene and shows which answer was picked. InitAsync sets up the
 * optional background, clones one Answer per data entry under answerHolder at the matching
 * position, and, when the data has an audio cue, places and awaits the sound button. Waiting on
 * InitAsync covers the sound button setup but not the image loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Model;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.View
{
  public class HotspotAudioCueView : MonoBehaviour
  {
    public Image TouchDetectionBackground => colorSplashBackground;
    public List<Answer> Answers => answers;

    [Header("General")]
    [SerializeField] private Image colorSplashBackground;

    [Header("Game")]
    [SerializeField] private Image background;
    /// <summary>
    /// Shown only when the data has an audio cue.
    /// </summary>
    [SerializeField] private SoundButton soundButton;
    [SerializeField] private Answer answerPrefab;
    /// <summary>
    /// Parent for the answer clones.
    /// </summary>
    [SerializeField] private Transform answerHolder;

    [Inject] protected DiContainer diContainer;
    [Inject] protected ExerciseConfigProvider exerciseConfigProvider;

    private List<Answer> answers;

    private Answer lastSelectedAnswer;

    /// <summary>
    /// The position list must have at least as many entries as data.Answers. The outer task
    /// finishes once the sound button is initialised; background and answer images keep loading
    /// afterwards.
    /// </summary>
    public async Task<UniTask> InitAsync(HotspotAudioCueData data, List<Vector2> answerPositions)
    {
      if (data.Background != null)
      {
        background.color = Color.white;
        var imagePath = exerciseConfigProvider.GetInteractionImageFullPath(data.Background);
        ImageLoadUtils.GetLoadImage(imagePath, background).withEndAction(() =>
        {
          background.SetNativeSize();
        }).start();

        background.enabled = true;
      }
      else
      {
        background.enabled = false;
      }

      // The template is switched on before cloning so the clones start active, and it is hidden
      // again once setup is done.
      answerPrefab.gameObject.SetActive(true);

      answers = new List<Answer>();

      for (int i = 0; i < data.Answers.Length; i++)
      {
        // Instantiating through the container fills each clone's injected fields.
        var answer = diContainer.InstantiatePrefabForComponent<Answer>(answerPrefab, answerHolder);
        answer.Init(data, data.Answers[i], answerPositions[i]);
        answers.Add(answer);
      }

      // With no audio cue, the sound button is hidden and the setup below is skipped.
      var hasAudioCue = data.AudioCue != null;
      soundButton.gameObject.SetActive(hasAudioCue);

      if (hasAudioCue)
      {
        // Without a configured position, the button keeps the place it has in the scene.
        if (data.AudioCue.Position != null)
        {
          soundButton.gameObject.transform.localPosition = data.AudioCue.Position.Value;
        }

        await soundButton.Init(new AudioCueEntry() {
          AudioReference = data.AudioCue.Audio
        });
      }

      answerPrefab.gameObject.SetActive(false);

      return UniTask.CompletedTask;
    }

    /// <summary>
    /// Answers already picked correctly keep their state; every other answer, including an earlier
    /// wrong pick, is deselected before the new pick is shown.
    /// </summary>
    public void SelectAnswer(bool correct, Answer answer, Vector2 position)
    {
      // Deselect non-answered answers.
      foreach (var unansweredAnswer in Answers.Where(a => a.AnsweredCorrect == false))
      {
        unansweredAnswer.Deselect();
      }

      answer.ShowAnswer(correct, position);
      lastSelectedAnswer = answer;
    }
  }
}
