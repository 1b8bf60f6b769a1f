/*
 * Plays a video through an AVPro MediaPlayer that it creates on demand in its own scene and binds
 * to a display and a control UI. Load opens the path without autoplay and waits until the media is
 * open; Play, Pause and Stop follow, and Dispose destroys the player. Finishing emits on
 * VideoEndedObservable and lets the screen sleep again. Stall and unstall events, from the player
 * or on Android from a checker polled in Update, toggle the back button and dispatch app events
 * when a feature flag allows. Taps toggle the back button and controls, or request closing when
 * there is no back button.
 */
using System;
using BestHTTP;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using JetBrains.Annotations;
using Newtonsoft.Json;
using RenderHeads.Media.AVProVideo;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Utils;
using MelvoRio.CantWaitToLearn.Video.Events;
using Zenject;
using UniRx.Triggers;
using Polyglot;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Video
{
    public class VideoPlayerView : MonoBehaviour, IDisposable, IPointerClickHandler
    {
        /// <summary>
        /// Last stall state acted on, so that repeated Stalled or Unstalled events are ignored.
        /// </summary>
        protected enum PlayState
        {
            Stalled,
            Unstalled,
        }

        [SerializeField]
        protected DisplayUGUI videoDisplay;
        [SerializeField]
        protected CWTLMediaPlayerUI mediaPlayerUI;
        [SerializeField]
        public Button backButton;

        [Inject]
        private AppScreenService appScreenService;
        [Inject]
        private IEventDispatcher eventDispatcher;

        [Inject]
        private FeatureFlags featureFlags;

        /// <summary>
        /// Created by the first Load and reused by later loads; Play, Pause and Stop use it without
        /// a check, so Load must come first.
        /// </summary>
        protected MediaPlayer mediaPlayer;

        protected PlayState currentPlayState = PlayState.Unstalled;

        protected ISubject<VideoPlayerView> videoEndedSubject = new Subject<VideoPlayerView>();

        public IObservable<VideoPlayerView> VideoEndedObservable => videoEndedSubject.AsObservable();

        /// <summary>
        /// Assigned only on Android when the player is created; elsewhere it stays null and Update
        /// does nothing.
        /// </summary>
        private AndroidVideoStallChecker stallChecker;

        #region Unity lifecycle

        protected void Start()
        {
            if (backButton)
            {
                // Starts transparent and inactive, so the first ShowBackButton fades it in from
                // zero.
                backButton.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                backButton.gameObject.SetActive(false);
                SubscribeBackButton();
            }
        }

        #endregion

        protected void SubscribeBackButton()
        {
            backButton.OnClickAsObservable()
                      .Subscribe(_ => HandleBackButtonPressed())
                      .AddTo(this);
        }

        /// <summary>
        /// The screen stays awake until HandleVideoEnded reverts this when playback finishes.
        /// </summary>
        public void Init()
        {
            // We don't want the screen to sleep during video playback
            appScreenService.SetScreenNeverSleep(true);
        }

        public void Dispose()
        {
            if (mediaPlayer)
            {
                // Clears the display only if it still shows this player, leaving any other player
                // it was given untouched.
                if (videoDisplay.CurrentMediaPlayer == mediaPlayer)
                {
                    videoDisplay.CurrentMediaPlayer = null;
                }

                DestroyMediaPlayer(mediaPlayer);
            }
        }

        public UniTask Load(string videoPath)
        {
            MediaPath mediaPath = new MediaPath(videoPath, MediaPathType.AbsolutePathOrURL);

            if (!mediaPlayer)
            {
                mediaPlayer = CreateMediaPlayer();
            }

            // Opening without autoplay lets callers await readiness and call Play separately; the
            // returned task completes once MediaOpened becomes true.
            mediaPlayer.OpenMedia(mediaPath, autoPlay: false);
            return UniTask.WaitUntil(() => mediaPlayer.MediaOpened);
        }

        /// <summary>
        /// Assumes Load has already created the player. Completes once playback is started, not
        /// when the video ends.
        /// </summary>
        public UniTask Play()
        {
            mediaPlayer.Play();
            return UniTask.CompletedTask;
        }

        public void Pause()
        {
            mediaPlayer.Pause();
        }

        public void Stop()
        {
            mediaPlayer.Stop();
        }

        protected MediaPlayer CreateMediaPlayer()
        {
            // The player lives on its own GameObject in this view's scene, named after the view;
            // the listener added here is removed in DestroyMediaPlayer.
            MediaPlayer mediaPlayer = GameObjectUtils.CreateGameObjectInScene("MediaPlayer-" + name, scene: gameObject.scene).AddComponent<MediaPlayer>();
            mediaPlayer.AutoStart = false;
            mediaPlayer.Loop = false;
            mediaPlayer.PlaybackRate = 1f;
            mediaPlayer.Events.AddListener(HandleMediaPlayerEvent);

            videoDisplay.CurrentMediaPlayer = mediaPlayer;
            mediaPlayerUI.CurrentMediaPlayer = mediaPlayer;

            if (Application.platform == RuntimePlatform.Android)
            {
                stallChecker = new AndroidVideoStallChecker(mediaPlayer);
            }

            return mediaPlayer;
        }

        private void HandleVideoEnded()
        {
            videoEndedSubject.OnNext(this);
            appScreenService.SetScreenNeverSleep(false);
        }

        private void HandleBackButtonPressed()
        {
            CloseVideo();
        }

        protected void DestroyMediaPlayer(MediaPlayer mediaPlayer)
        {
            // Dispose passes the field itself, so the listener removal and the destroy act on the
            // same player.
            this.mediaPlayer.Events.RemoveListener(HandleMediaPlayerEvent);
            Destroy(mediaPlayer.gameObject);
        }

        private void HandleMediaPlayerEvent(MediaPlayer mp, MediaPlayerEvent.EventType eventType, ErrorCode code)
        {
            // Every event is logged; only FinishedPlaying, Stalled and Unstalled change anything,
            // and errors are also logged with their code.
            Debug.Log("MediaPlayer " + mp.name + " generated event: " + eventType.ToString());

            if (eventType == MediaPlayerEvent.EventType.Error)
                Debug.LogError("Error: " + code.ToString());

            switch (eventType)
            {
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    HandleVideoEnded();
                    break;
                case MediaPlayerEvent.EventType.Stalled:
                    OnVideoStalled();
                    break;
                case MediaPlayerEvent.EventType.Unstalled:
                    OnVideoUnstalled();
                    break;
            }
        }

        private void OnVideoStalled()
        {
            // Duplicates are dropped before the flag check; with the flag off the state stays
            // Unstalled, so the matching unstall is dropped too.
            if (currentPlayState == PlayState.Stalled)
            {
                return;
            }

            if (!featureFlags.EnableVideoStallingDetection)
            {
                return;
            }

            currentPlayState = PlayState.Stalled;
            // The fade runs unawaited, so the event is dispatched in the same frame.
            ShowBackButton().Forget();
            eventDispatcher.DispatchEvent(new VideoStalledEvent());
        }

        private void OnVideoUnstalled()
        {
            if (currentPlayState == PlayState.Unstalled)
            {
                return;
            }

            if (!featureFlags.EnableVideoStallingDetection)
            {
                return;
            }

            currentPlayState = PlayState.Unstalled;
            HideBackButton().Forget();
            // Recovery also clears the control UI's manual fade-up flag, alongside hiding the back
            // button.
            HideMediaPlayerUI();
            eventDispatcher.DispatchEvent(new VideoUnstalledEvent());
        }

        private void CloseVideo()
        {
            eventDispatcher.DispatchEvent(new VideoCloseRequestedEvent());
        }

        private async UniTask ShowBackButton()
        {
            // An already visible button gets no second fade; the button is activated before fading
            // because an inactive object is not rendered.
            if (backButton.gameObject.activeSelf)
                return;

            backButton.gameObject.SetActive(true);

            await backButton.gameObject.GetComponent<CanvasGroup>().DOFade(1f, 0.5f).SetEase(Ease.OutSine);
        }
        private async UniTask HideBackButton()
        {
            if (backButton.gameObject.activeSelf)
            {
                // Fades the alpha to 0 over 0.5 s and only then deactivates, so the fade is seen;
                // an inactive button is left as is.
                await backButton.gameObject.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetEase(Ease.OutSine);
                backButton.gameObject.SetActive(false);
            }
        }

        void ShowMediaPlayerUI()
        {
            mediaPlayerUI.ManualFadeUpControls = true;
        }

        void HideMediaPlayerUI()
        {
            mediaPlayerUI.ManualFadeUpControls = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.clickCount >= 1)
            {
                // we toggle the fallback back button too as it has same behaviour as original back button upon event
                if (backButton)
                {
                    // The tap toggles on the button's active state: when hidden, it shows the
                    // button and the controls; otherwise it hides both.
                    if (!backButton.gameObject.activeSelf)
                    {
                        ShowBackButton().Forget();
                        ShowMediaPlayerUI();
                    }
                    else
                    {
                        HideBackButton().Forget();
                        HideMediaPlayerUI();
                    }
                }
                else
                {
                    //hack for if there is no backbutton enabled, close the video on tap
                    CloseVideo();
                }
            }
        }

        public void Update()
        {
            // Polled every frame because the Android checker measures stalls from texture frame
            // counts accumulated over time.
            if (stallChecker != null)
            {
                stallChecker.CheckStreamingStall();
            }
        }
    }
}
