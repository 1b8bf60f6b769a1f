/*
 * Runs a counting round built from random values. Init first fills the data with a random item
 * asset, a list of random number choices and an objective taken from that list, and only then
 * builds the view, which reads those values. Each number the view emits is compared with the
 * objective, shown as feedback and passed to the base controller.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000a
{
  public class MG1000aInteractionController : BaseInteractionController<MG1000aInteractionData>
  {
    [Inject] protected MG1000aInteractionView view;
    [Inject] protected MathHelper mathHelper;

    protected override async UniTask Init()
    {
      GenerateInteraction();
      await view.Init(data);
    }

    private void GenerateInteraction()
    {
      // Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
      // Count - 1; the asset list must not be empty.
      data.ItemAssetName = data.AvailableItemAssets[UnityEngine.Random.Range(0, data.AvailableItemAssets.Count)];
      var answers = mathHelper.GetListOfRandomNumbers(data.AnswerCount, data.MinValue, data.MaxValue, true, false);
      // The objective is drawn from the generated choices, so it is always one of the offered
      // numbers.
      data.Objective = mathHelper.GetRandomNumberFromList(answers);
      data.Answers = answers;
    }

    protected override void Subscribe()
    {
      base.Subscribe();

      view.SubmittedAnswerRx.Subscribe((answer) =>
      {
        CheckAnswer(answer);
      }).AddTo(this);
    }

    protected void OnActionSubmitted(bool isCorrect)
    {
      SubmitAnswer(isCorrect);
    }

    protected void CheckAnswer(int answer)
    {
      // With an objective of 4, clicking 4 counts as correct and any other number counts as wrong.
      var isCorrect = answer == data.Objective;

      // Feedback is shown before the result is submitted.
      view.ShowFeedback(isCorrect, true);

      OnActionSubmitted(isCorrect);
    }
  }
}
