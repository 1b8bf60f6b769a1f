/*
 * Drives the in-exercise settings modal: it hides the modal on start, then reacts to the modal's
 * close, leave, sound effect and music buttons. Each click plays a click sound and a bounce
 * animation. The two mute buttons flip the audio controller's mute flags, and the leave button
 * asks for confirmation before OnExitExercise emits. All button subscriptions end when this object
 * is destroyed.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise.View;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class ExerciseSettingsController : MonoBehaviour
    {
        [Inject(Optional = true)]
        private ExerciseView exerciseView;

        [Inject] private ExerciseSettingsModal exerciseSettingsModal;

        [Inject] private AudioController audioController;

        /// <summary>
        /// Emits true once for each confirmed leave; listeners decide how the exercise is exited.
        /// </summary>
        public Subject<bool> OnExitExercise { get; private set; } = new Subject<bool>();

        protected void Start()
        {
            exerciseSettingsModal.Hide();

            Subscribe();
        }

        protected void Subscribe()
        {
            SubscribeSettingsButtons();
        }

        private void SubscribeSettingsButtons()
        {
            exerciseSettingsModal
                .CloseButton
                .OnClickAsObservable()
                .TakeUntilDestroy(this)
                .Subscribe(_ =>
            {
                AnimateButtonAndPlaySound(exerciseSettingsModal.CloseButton.transform);
                exerciseSettingsModal.Hide();
            });

            exerciseSettingsModal
                .LeaveExerciseButton
                .OnClickAsObservable()
                .TakeUntilDestroy(this)
                .Subscribe(_ =>
            {
                AnimateButtonAndPlaySound(exerciseSettingsModal.LeaveExerciseButton.transform);
                AskToConfirm();
            });

            // AddTo(this) ties this subscription to the object's lifetime, as TakeUntilDestroy
            // does for the two above.
            exerciseSettingsModal.SfxButton
                .OnClickAsObservable()
                .Subscribe(x =>
                {
                    AnimateButtonAndPlaySound(exerciseSettingsModal.SfxButton.transform);
                    // Flips the reactive IsMuted value, so two clicks restore the starting state.
                    audioController.SfxVolume.IsMuted.Value = !audioController.SfxVolume.IsMuted.Value;
                })
                .AddTo(this);

            exerciseSettingsModal.MusicButton
                .OnClickAsObservable()
                .Subscribe(x =>
                {
                    AnimateButtonAndPlaySound(exerciseSettingsModal.MusicButton.transform);
                    audioController.BackgroundMusicVolume.IsMuted.Value = !audioController.BackgroundMusicVolume.IsMuted.Value;
                })
                .AddTo(this);
        }

        private void AnimateButtonAndPlaySound(Transform buttonTransform)
        {
            audioController.PlayOneShot(AudioIds.Click, 1.0f);
            // Killing running tweens first lets a quick second click restart the bounce from 1.2
            // instead of stacking on the tween in progress.
            buttonTransform.DOKill();
            // Snaps the scale to 1.2 and eases it back to 1.0 over 0.3 seconds, with OutBack
            // overshooting slightly at the end.
            buttonTransform
                .DOScale(1.0f, 0.3f)
                .From(1.2f)
                .SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Shows the confirmation view and takes only its first answer. First completes the
        /// subscription after one value, so each leave click makes a new subscription.
        /// </summary>
        protected void AskToConfirm()
        {
            exerciseSettingsModal.ShowConfirmExit();

            exerciseSettingsModal.OnActionConfirmed
                .First()
                .TakeUntilDestroy(this)
                .Subscribe(isConfirmed =>
            {
                exerciseSettingsModal.Hide();

                // A declined confirmation only hides the modal and leaves the exercise running.
                if (isConfirmed)
                {
                    OnExitExercise.OnNext(true);
                }
            });
        }
    }
}
