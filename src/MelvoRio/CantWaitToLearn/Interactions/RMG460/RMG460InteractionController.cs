/*
 * Runs the RMG460 round. Init passes the config data to the view and awaits its setup. Subscribe
 * keeps the base subscriptions and adds a handler that calls SubmitAnswer(true) and
 * ShowFeedback(true, true) each time the view emits on SubmittedAnswerRx.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Localization;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class RMG460InteractionController : BaseInteractionController<RMG460InteractionData>
    {
        [Inject]
        protected RMG460InteractionView view;

        protected override async UniTask Init()
        {
            await view.Init(data);
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            view.SubmittedAnswerRx.Subscribe(_ =>
            {
                SubmitAnswer(true);
                view.ShowFeedback(true, true);
            });
        }
    }
}
