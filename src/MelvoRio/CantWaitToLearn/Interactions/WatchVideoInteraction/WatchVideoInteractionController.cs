/*
 * Runs a video interaction. Init shows the global loader, stops background music, prepares the
 * view with the resolved video path and starts playback. While the video is up, the exercise
 * progress bar, rewards and character are hidden. Reaching the end submits a correct answer and
 * restores that HUD, while a close request stops the video and asks the exercise to close without
 * an answer. Stall and unstall events show and hide a notification whose id is kept in a shared
 * field.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Syvovo.DebugMenu.Events;
using Syvovo.ScreenTransition;
using RSG;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.ErrorHandler;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Events;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Exercise.View;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Rewards;
using MelvoRio.CantWaitToLearn.Utils;
using MelvoRio.CantWaitToLearn.Video;
using MelvoRio.CantWaitToLearn.Video.Events;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction
{
    public class WatchVideoInteractionController : BaseInteractionController<WatchVideoInteractionData>
    {
        [Inject] protected WatchVideoInteractionView view;
        [Inject] protected ErrorHandlerService errorHandler;
        [Inject] protected VideoProvider videoProvider;
        [Inject] private ExerciseView exerciseView;
        [Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
        [Inject] private FeedbackSystemView feedbackSystemView;
        [Inject] private NotificationDialog notificationModal;
        /// <summary>
        /// Id of the stalling notification on screen, or default when none is shown.
        /// </summary>
        private Guid stallingNotificationId;

        protected override async UniTask Init()
        {
            await globalLoaderView.ShowAsync();

            audioController.StopBackgroundMusic();

            string fullVideoPath = videoProvider.GetVideoFullPath(data.video);
            await view.Init(fullVideoPath);

            // TakeUntilDestroy ends the subscription when this component is destroyed, so no end
            // callback arrives afterwards.
            view.VideoPlayer.VideoEndedObservable
                .TakeUntilDestroy(this)
                .Subscribe(_ => EndVideo(true));

            // OpenVideo is async void and not awaited, so Init completes before playback starts;
            // OpenVideo logs its own failures instead of throwing them to Init's caller.
            OpenVideo();
        }

        protected void SubscribeVideoEvents()
        {
            eventDispatcher.AddEventListener<VideoStalledEvent>(HandleVideoStalled);
            eventDispatcher.AddEventListener<VideoUnstalledEvent>(HandleVideoUnstalled);
        }

        protected void UnsubscribeVideoEvents()
        {
            eventDispatcher.RemoveEventListener<VideoStalledEvent>(HandleVideoStalled);
            eventDispatcher.RemoveEventListener<VideoUnstalledEvent>(HandleVideoUnstalled);
        }

        protected void EndVideo(bool playedUntilCompletion)
        {
            // A video closed early records no answer and only asks the exercise to close.
            if (!playedUntilCompletion)
            {
                eventDispatcher.DispatchEvent(new ExerciseCloseRequestedEvent());
                return;
            }

            SubmitAnswer(true);
            view.gameObject.SetActive(false);
            exerciseView.ProgressBarSystem.gameObject.SetActive(true);
            exerciseView.RewardsCollection.gameObject.SetActive(true);
            feedbackSystemView.CharacterParent.gameObject.SetActive(true);
        }

        public async void OpenVideo()
        {
            try
            {
                exerciseView.ProgressBarSystem.gameObject.SetActive(false);
                exerciseView.RewardsCollection.gameObject.SetActive(false);
                feedbackSystemView.CharacterParent.gameObject.SetActive(false);

                await view.ShowAndPlayVideo();
                // The loader hides only after playback has started and is not awaited; if playback
                // throws, the loader stays shown.
                globalLoaderView.HideAsync().Forget();
            }
            catch (Exception e)
            {
                errorHandler.LogException(e);
            }
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            SubscribeVideoEvents();
            // Video events are only listened to once Subscribe has run; Unsubscribe, called from
            // OnDestroy, removes the same three listeners.
            eventDispatcher.AddEventListener<VideoCloseRequestedEvent>(OnVideoCloseRequested);
        }

        protected void Unsubscribe()
        {
            UnsubscribeVideoEvents();
            eventDispatcher.RemoveEventListener<VideoCloseRequestedEvent>(OnVideoCloseRequested);
        }

        protected override void OnDestroy()
        {
            // Unmanaged textures are kept when this was a practice video.
            if (!data.isPracticeVideo)
            {
                ImageLoadUtils.ClearUnmanagedTextures();
            }

            UnblockInteraction();
            instructor.StopInstructions();
            if (instructor != null)
            {
                Destroy(instructor.gameObject);
            }
            eventDispatcher.RemoveEventListener<CompleteInteractionEvent>(CompleteInteraction);
            Unsubscribe();
        }

        private void OnVideoCloseRequested(VideoCloseRequestedEvent evt)
        {
            OnVideoCloseRequestedAsync(evt).Forget();
        }

        /// <summary>
        /// The default argument lets these handlers be called without an event.
        /// </summary>
        private void HandleVideoStalled(VideoStalledEvent _ = null)
        {
            // A second stall before an unstall overwrites the stored id with the newer
            // notification's id.
            stallingNotificationId = notificationModal.Show("video-stalling-title", "video-stalling-message");
        }

        private void HandleVideoUnstalled(VideoUnstalledEvent _ = null)
        {
            notificationModal.HideIfCurrent(stallingNotificationId);
            stallingNotificationId = default;
        }

        private async UniTaskVoid OnVideoCloseRequestedAsync(VideoCloseRequestedEvent _)
        {
            // Order matters: the notice is dismissed and its id cleared, then the video closes,
            // and only then does EndVideo(false) dispatch the close request.
            notificationModal.HideIfCurrent(stallingNotificationId);
            stallingNotificationId = default;
            await view.CloseAndStopVideo();
            EndVideo(false);
        }
    }
}
