/*
 * Builds the plain hotspot scene and shows which answer was picked. Init sets up the background,
 * then clones one Answer per data entry, pairing answer i with position i from the list it is
 * given. The image loads are not awaited, so the returned task is already complete. SelectAnswer
 * clears the selection on every answer not yet answered correctly and then records the new pick.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Game;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Hotspot.View
{
  public class HotspotView : MonoBehaviour
  {
    public Image TouchDetectionBackground => colorSplashBackground;
    public List<Answer> Answers => answers;

    [Header("General")]
    [SerializeField] private Image colorSplashBackground;

    [Header("Game")]
    [SerializeField] private Image background;
    [SerializeField] private Answer answerPrefab;

    [Inject] protected DiContainer diContainer;
    [Inject] protected ExerciseConfigProvider exerciseConfigProvider;

    private List<Answer> answers;
    private Answer lastSelectedAnswer;

    /// <summary>
    /// The position list needs at least as many entries as data.Answers, because each answer reads
    /// the position at its own index.
    /// </summary>
    public UniTask Init(HotspotData data, List<Vector2> answerPositions)
    {
      if (data.Background != null)
      {
        // A white tint lets the loaded sprite show in its own colours.
        background.color = Color.white;
        var imagePath = exerciseConfigProvider.GetInteractionImageFullPath(data.Background);
        ImageLoadUtils.GetLoadImage(imagePath, background).withEndAction(() =>
        {
          // Runs after the load ends, so the image takes the pixel size of the loaded sprite.
          background.SetNativeSize();
        }).start();

        background.enabled = true;
      }
      else
      {
        background.enabled = false;
      }

      answers = new List<Answer>();

      for (int i = 0; i < data.Answers.Length; i++)
      {
        // Creating the clone through the container fills its injected fields, and each clone goes
        // under the prefab's own parent.
        var answer = diContainer.InstantiatePrefabForComponent<Answer>(answerPrefab, answerPrefab.transform.parent);
        answer.Init(data, data.Answers[i], answerPositions[i]);
        answers.Add(answer);
      }

      // The template is hidden after cloning, so only the clones show.
      answerPrefab.gameObject.SetActive(false);

      return UniTask.CompletedTask;
    }

    /// <summary>
    /// Answers already picked correctly keep their state; every other answer, including a wrong
    /// pick, is deselected before the new pick is shown.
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

    public async UniTask CompleteFeedback()
    {
    }
  }
}
