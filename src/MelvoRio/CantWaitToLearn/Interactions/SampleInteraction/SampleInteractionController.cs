/*
 * Runs a minimal interaction: it fills the view from data, enlarges the question panel only for
 * the first interaction of a launch, and passes each button press on to the base controller as a
 * correct or incorrect answer.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.SampleInteraction
{
    public class SampleInteractionController : BaseInteractionController<SampleInteractionData>
    {
        [Inject] protected SampleInteractionView view;

        protected override UniTask Init()
        {
            view.Init(data);

            if (launchArgs.IsFirstInteraction)
            {
                view.PlayQuestionPanelEnlarge();
            }

            return UniTask.CompletedTask;
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // The subscription ends when this component is destroyed.
            view.ActionSubmitAsObservable.TakeUntilDestroy(this).Subscribe(OnActionSubmitted);
        }

        /// <summary>
        /// Adds nothing to the base behavior.
        /// </summary>
        protected override void OnNoAttemptsLeft()
        {
            base.OnNoAttemptsLeft();
        }

        protected void OnActionSubmitted(bool isCorrect)
        {
            SubmitAnswer(isCorrect);
        }
    }
}
