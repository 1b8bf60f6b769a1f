/*
 * Runs the RMG440 exploration round. It counts how many distinct clickables have been tapped. Once
 * that count equals half the clickables, rounded up, the submit button appears after half a
 * second. Pressing submit always reports a correct answer.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG440
{
    public class RMG440InteractionController : BaseInteractionController<RMG440InteractionData>
    {
        [Inject]
        protected RMG440InteractionView view;

        /// <summary>
        /// Holds each tapped clickable once, so repeat taps do not raise the count.
        /// </summary>
        private List<Clickable> clickedClickables;
        
        protected override async UniTask Init()
        {
            clickedClickables = new List<Clickable>();
            
            await view.Init(data);
            
            await InitAndPositionKeyboard();
        }
        
        /// Wait one frame to position the keyboard and common game object should be positioned first
        private async UniTask InitAndPositionKeyboard()
        {
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
        }
        
        protected override void Subscribe()
        {
            base.Subscribe();
            
            view.ClickableClickedRx
                .Subscribe((button) =>
                {
                    if (!clickedClickables.Contains(button))
                    {
                        clickedClickables.Add(button);
                    }
                    
                    // With 5 clickables the target is Ceil(2.5) = 3. The test runs on every tap,
                    // so taps made while exactly 3 distinct clickables have been tapped schedule
                    // it again.
                    if (clickedClickables.Count == Mathf.Ceil(view.Clickables.Count / 2.0f))
                    {
                        Observable.Timer(System.TimeSpan.FromSeconds(0.5f))
                            .Subscribe((_) =>
                            {
                                view.ShowSubmitButton();
                            });
                    }
                })
                .AddTo(this);
            
            view.SubmitButton.OnClickAsObservable()
                .Subscribe((_) =>
                {
                    OnActionSubmitted(true, true);
                })
                .AddTo(this);
        }
        
        protected void OnActionSubmitted(bool allCorrect, bool lastCorrect)
        {
            SubmitAnswer(allCorrect);
            view.ShowFeedback(lastCorrect, true);
        }
    }
}
