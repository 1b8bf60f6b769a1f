/*
 * Tracks the learner's correct-answer count as a reactive property and pushes each change to the
 * view. On Start it shows zero out of the injected total, then subscribes, so later count changes
 * update the display.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.ProgressionSystem
{
    public class InteractionProgressionSystemController : MonoBehaviour
    {
        [Inject] private InteractionProgressionSystemView view;
        [Inject] private int totalCorrectAnswers;

        public IReactiveProperty<int> CorrectAnswersRX { get; } = new ReactiveProperty<int>(0);
        public int TotalCorrectAnswers => totalCorrectAnswers;

        void Start()
        {
            view.Init(totalCorrectAnswers);
            Subscribe();
        }

        private void Subscribe()
        {
            // Skip(1) drops the value that ReactiveProperty replays on subscribe, because Init has
            // already drawn the zero count. AddTo(this) ties the subscription's lifetime to this
            // component.
            CorrectAnswersRX
                .Skip(1)
                .Subscribe(view.UpdateAnswers, exception => { Debug.LogError(exception); }).AddTo(this);
        }

        public void Hide()
        {
            view.Hide();
        }
    }
}
