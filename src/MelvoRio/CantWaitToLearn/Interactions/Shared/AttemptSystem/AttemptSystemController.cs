/*
 * Tracks the remaining lives for an interaction and keeps the attempt view in step. At Start it
 * sets the lives to data.TotalLives, builds that many icons and then subscribes. After that, each
 * later change of CurrentLivesRX animates the icon at the new count. The end of the first icon's
 * animation publishes failure, and reaching the ShowFeedback state hides the view.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem
{
    public class AttemptSystemController : MonoBehaviour
    {
        [Inject]
        private AttemptSystemView view;

        [Inject]
        private BaseInteractionData data;

        [Inject]
        private InteractionLaunchArgs launchArgs;

        public IReactiveProperty<int> CurrentLivesRX { get; } = new ReactiveProperty<int>(0);
        public IReactiveProperty<int> CurrentMistakesRX { get; } = new ReactiveProperty<int>(0);
        public int MaxLives => data.TotalLives;

        public Subject<bool> OnInteractionFailedRX { get; } = new Subject<bool>();

        private void Start()
        {
            // Lives are set before view.Init and Subscribe, so the icons start full and setting
            // the value animates nothing.
            CurrentLivesRX.Value = MaxLives;
            view.Init(MaxLives, CurrentLivesRX.Value);
            Subscribe();
        }

        private void Subscribe()
        {
            // Skip(1) drops the value ReactiveProperty replays on subscribe, so only later changes
            // animate an icon.
            CurrentLivesRX.Skip(1).Subscribe(x =>
            {
                int currentLives = CurrentLivesRX.Value;
                view.UpdateAttemptsCount(currentLives);
            }).AddTo(this);

            // Lives count down to index 0, so the first icon finishing its animation means the
            // last life is gone; with zero icons no failure is wired.
            if (view.AttemptImageViews.Count > 0)
            {
                view.AttemptImageViews[0].OnAnimationEnded.Where(x => x.Equals(true))
                    .Subscribe(x => { OnInteractionFailedRX.OnNext(true); })
                    .AddTo(this);
            }

            data.StateRX.Where(x => x == InteractionState.ShowFeedback).Subscribe(x =>
            {
                view.Hide();
            }).AddTo(this);
        }

        private void Hide()
        {
            view.Hide();
        }
    }
}
