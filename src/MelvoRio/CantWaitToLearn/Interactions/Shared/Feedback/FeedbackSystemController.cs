/*
 * Coordinates an interaction's feedback. It parents the chosen character view under the feedback
 * view, forwards instruction and attempt calls, and plays answer sounds after dispatching a
 * FeedbackEvent. After SetInteractionData, it watches the interaction state: Passed or Retry
 * raises the completion signal after a delay, that signal sets the state to Completed, and
 * Completed hides the feedback panel once the global loader reports Shown. Initialize must run
 * before GiveFeedBack or the instruction methods, because they all use the character view.
 */
using System;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;
using Syvovo.ScreenTransition;
using MelvoRio.CantWaitToLearn.Audio;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Events;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback
{
    public class FeedbackSystemController : MonoBehaviour
    {
        [Inject] FeedbackSystemView feedbackView;
        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected FadeLoaderView globalLoaderView;
        [Inject] AudioController audioController;
        [Inject] IEventDispatcher eventDispatcher;

        BaseInteractionData data;
        BaseCharacterView characterView;

        /// <summary>
        /// Holds every subscription made in Subscribe, so OnDestroy can release them together.
        /// </summary>
        CompositeDisposable disposables = new CompositeDisposable();

        void OnDestroy()
        {
            disposables.Dispose();
        }

        public void SetInteractionData(BaseInteractionData data)
        {
            this.data = data;
            feedbackView.ShowCharacter();
            Subscribe();
        }

        public void Initialize(BaseCharacterView characterView)
        {
            this.characterView = characterView;
            this.characterView.transform.SetParent(feedbackView.CharacterParent, false);
        }

        void Subscribe()
        {
            // First() means only the first completion signal sets the Completed state; later
            // signals are ignored by this subscription.
            feedbackView.OnCompletedRX.First().Subscribe(x =>
            {
                data.StateRX.Value = InteractionState.Completed;
            }).AddTo(disposables);

            // Skip(1) drops the first value StateRX delivers, so only the changes that follow it
            // are handled.
            data.StateRX.Skip(1).Subscribe(x =>
            {
                switch (x)
                {
                    case InteractionState.Passed:
                    case InteractionState.Retry:
                        // After 0.94 s, OnCompletedRX fires. The subscription above turns that
                        // into the Completed state, which re-enters this switch at the Completed
                        // case.
                        Observable.Timer(TimeSpan.FromSeconds(0.94f)).Subscribe(xx =>
                        {
                            feedbackView.OnCompletedRX.OnNext(true);
                        }).AddTo(disposables);
                        
                        break;
                    
                    case InteractionState.Completed:
                        // Only the Shown state gets through the filter, and First() makes the
                        // panel hide just once.
                        globalLoaderView.StateRX.Where(state => state == FadeLoaderState.Shown).First()
                            .Subscribe(_ => { feedbackView.HideFeedbackPanel(); }).AddTo(disposables);

                        break;
                }
            }).AddTo(disposables);
        }

        public void GiveFeedBack(bool success)
        {
            // The event is dispatched on every call, even when the character has no clips to play.
            eventDispatcher.DispatchEvent(new FeedbackEvent(success, null, null));

            // An empty clip array skips playback; each outcome draws only from its own array.
            if (success && characterView.CorrectAnswerFeedbackAudioClips.Length > 0) 
                audioController.PlayRandomizedOneShot(characterView.CorrectAnswerFeedbackAudioClips);

            if (!success && characterView.IncorrectAnswerFeedbackAudioClips.Length > 0) 
                audioController.PlayRandomizedOneShot(characterView.IncorrectAnswerFeedbackAudioClips);
        }

        public void OnNoInstructions()
        {
            characterView.OnNoInstructions();
        }

        public void OnInstructionsStarted()
        {
            characterView.OnInstructionsStarted();
        }

        public void OnInstructionsFinished()
        {
            characterView.OnInstructionsFinished();
        }

        public void Bounce()
        {
            feedbackView.Bounce();
        }

        public void SetAttempts(int attemptsLeft, int totalAttempts)
        {
            feedbackView.ShowAttempts(attemptsLeft, totalAttempts);
        }
    }
}
