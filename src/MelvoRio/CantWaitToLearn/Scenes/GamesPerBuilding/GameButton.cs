/*
 * Drives one exercise button on the building screen: its lock state, circular progress fill,
 * completion badge, optional looping pulse and an offline icon for streaming content. Initialize
 * copies ids and flags from the ButtonConfig and then calls the overridable InitializeGameButton,
 * which sets the fill, lock and listeners. SetProgress later animates the fill by a progress
 * amount and shows the completion badge once the bar is full. Listeners for unlocks and, for
 * streaming content, connection changes are added during setup and removed in OnDestroy.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Polyglot;
using Syvovo.DebugMenu.Events;
using Syvovo.Events;
using Beardy.BeardsGridLayoutGroup.Runtime.Scripts;
using TMPro;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Network;
using MelvoRio.CantWaitToLearn.Network.Events;
using Zenject;
using UnityObject = UnityEngine.Object;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public class GameButton : MonoBehaviour, IGameButton
    {
        [SerializeField]
        private GameObject holder;

        [SerializeField]
        protected UnityEngine.UI.Image gameImage;
        [SerializeField]
        private RectTransform gameImageRect;
        [SerializeField]
        private RectTransform progressContainer;
        [SerializeField]
        private UnityEngine.UI.Image progressImage;
        [SerializeField]
        protected UnityEngine.UI.Image completedImage;
        public UnityEngine.UI.Image lockedImage;
        public GameObject videoElevationImage;
        [SerializeField]
        private UnityEngine.UI.Image circleFillImage;
        [SerializeField]
        private RectTransform handlerEdgeImage;
        [SerializeField]
        private RectTransform fillHandler;
        [SerializeField]
        private RectTransform fillHandlerEnd;

        [SerializeField] private LocalizedTextMeshProUGUI bubbleNumber;
        [SerializeField] private GameObject bubbleLabel;

        public UnityEngine.UI.Image progressBarBG;
        public UnityEngine.UI.Image offlineIconBG;
        public UnityEngine.UI.Image offlineIcon;

        [Inject]
        private AudioController audioController;
        [Inject]
        private IEventDispatcher eventDispatcher;
        [Inject]
        private DownloadModeModel downloadModeModel;
        [Inject]
        private IOnlineStatusChecker onlineStatusChecker;
        [Inject]
        private FeatureFlags featureFlags;

        /// <summary>
        /// Fraction of the bar shown at setup, from 0 to 1; angle holds that fraction in degrees.
        /// </summary>
        float fillValue = 0f;
        float angle = 0f;
        public string id;
        public string exerciseId;

        public string Id => id;

        private UnityEngine.UI.Button button;
        /// <summary>
        /// Progress count that fills the whole bar; set to 0 for optional exercises.
        /// </summary>
        private float maxProgress;


        private Sequence sequence;
        private bool isOptional = false;
        private bool isStreamingContent = false;

        protected ButtonPosNegFeedback buttonFeedback;
        
        protected bool isCompleted = false;

        protected virtual void Awake()
        {
            button = GetComponent<UnityEngine.UI.Button>();
            buttonFeedback = GetComponent<ButtonPosNegFeedback>();
        }

        protected void OnDestroy()
        {
            eventDispatcher.RemoveEventListener<ConnectionLostEvent>(ConnectionLost);
            eventDispatcher.RemoveEventListener<ConnectionRestoredEvent>(ConnectionRestored);
            eventDispatcher.RemoveEventListener<UnlockExerciseEvent>(Unlock);
        }

        /// <summary>
        /// Renames the GameObject to the exercise id plus -button. The bubble label is shown only
        /// when the feature flag is on and a bubble text component is assigned.
        /// </summary>
        public virtual void Initialize(bool lessonLocked, ButtonConfig config)
        {
            id = config.ExerciseId;
            name = id + "-button";
            exerciseId = config.ExerciseId;
            isOptional = config.IsOptional;

            isStreamingContent = config.IsStreamingContent;

            if (featureFlags.EnableBubbleLabels && bubbleNumber !=null)
            {
                bubbleNumber.Key = config.DescriptionLocalizationKey;
                bubbleLabel.SetActive(true);
            }

            InitializeGameButton(lessonLocked, config);
        }

        protected virtual void InitializeGameButton(bool lessonLocked, ButtonConfig config)
        {
            if (!config.IsOptional)
            {
                maxProgress = config.MaxProgress;
                // Clamped to 1, so current progress 6 of max 4 draws a full bar, while 3 of 4
                // gives 0.75.
                fillValue = Mathf.Min(1, (float)config.currentProgress / (float)config.MaxProgress);
            }
            else
            {
                maxProgress = 0;
                fillValue = 0;
            }

            SetBarFill();
            isCompleted = config.IsCompleted;
            completedImage.gameObject.SetActive(isCompleted);

            gameImage.sprite = config.Sprite;
            // Progress already made keeps the button open even for a locked exercise or lesson; it
            // is locked only when something locks it and current progress is 0.
            var isLocked = (config.IsLocked || lessonLocked) && config.currentProgress == 0;
                
            SetLocked(isLocked);
            if (isOptional)
            {
                videoElevationImage.SetActive(true);
                progressContainer.gameObject.SetActive(false);
            }
            // Only streaming content listens for connection changes; its offline icon starts from
            // the current online status.
            if (isStreamingContent)
            {
                eventDispatcher.AddEventListener<ConnectionLostEvent>(ConnectionLost);
                eventDispatcher.AddEventListener<ConnectionRestoredEvent>(ConnectionRestored);
                SetStreamingAvailable(onlineStatusChecker.IsOnline);
            }

            // Added on every setup call and removed in OnDestroy.
            eventDispatcher.AddEventListener<UnlockExerciseEvent>(Unlock);
            StopAnimation();
        }

        public void Lock()
        {
            SetLocked(true);
        }

        /// <summary>
        /// Reacts only to the event for this button's exercise id, and only hides the lock image,
        /// leaving the feedback scale multiplier as it was.
        /// </summary>
        public void Unlock(UnlockExerciseEvent e)
        {
            if (e.exercise.ExerciseId == Id)
            {
                if (lockedImage != null)
                    lockedImage.gameObject.SetActive(false);
            }
        }

        public void Unlock()
        {
            SetLocked(false);
        }

        public async UniTask UnlockWithAnimation()
        {
            Unlock();
            await buttonFeedback.PositiveFeedback(true, 1.15f, -1f, true);
        }

        public bool IsLocked()
        {
            // A visible offline icon also counts as locked, so ShowFeedback gives negative
            // feedback for streaming content that cannot play.
            if (lockedImage.IsActive() || offlineIcon?.IsActive() == true)
            {
                return true;
            }

            return false;
        }

        public virtual void SetLocked(bool locked)
        {
            lockedImage.gameObject.SetActive(locked);
            SetScaleMultiplier(locked);
        }

        protected virtual void SetScaleMultiplier(bool locked)
        {
            // Locked buttons get a 1.09 multiplier; unlocked ones fall back to the default from
            // ButtonFeedback.
            buttonFeedback.scaleMultiplier = locked ? 1.09f : ButtonFeedback.scaleMultiplierDef;
        }
        
        public async UniTask ShowFeedback()
        {
            if (IsLocked() == false)
            {
                await buttonFeedback.PositiveFeedback(false, 1.15f, -1f, true);
            }
            else
            {
                buttonFeedback.NegativeFeedback();
            }
        }

        public virtual async UniTask SetProgress(float progress, int currentIndex)
        {
            fillHandler.gameObject.SetActive(true);
            fillHandlerEnd.gameObject.SetActive(true);
            buttonFeedback.PositiveFeedback().Forget();
                
            audioController?.PlayOneShot(AudioIds.Click);
            // The added amount is stacked on the image's current fill and clamped at 1, while the
            // handle rotation uses only the added part: progress 1 of max 4 on a half-full bar
            // targets 0.75 and turns the handle 90 degrees.
            float finalProgressFill = Mathf.Min(1, (progress / maxProgress) + progressImage.fillAmount);
            float tempProgressFill = Mathf.Min(1, (progress / maxProgress));

            angle = tempProgressFill * 360;
            Vector3 relativeAngleProgress = new Vector3(0, 0, -angle);
            Vector3 relativeAngleCircle = new Vector3(0, 0, angle);
            // Ties the tweens to this object's lifetime so the awaits are cancelled when the
            // button is destroyed.
            CancellationToken cancellationtoken = this.GetCancellationTokenOnDestroy();
            if (maxProgress >= 0)
            {
                // The tween duration in seconds equals the added fraction, so a quarter of the bar
                // takes 0.25 seconds and a whole bar takes 1 second.
                float ease = progress / maxProgress;
                audioController.PlayOneShot(AudioIds.MeterFill);
                await UniTask.WhenAll(
                    progressImage.DOFillAmount(finalProgressFill, ease).WithCancellation(cancellationtoken),
                    fillHandler.DORotate(relativeAngleProgress, ease).SetRelative(true).WithCancellation(cancellationtoken),
                    handlerEdgeImage.DORotate(relativeAngleCircle, ease).SetRelative(true).WithCancellation(cancellationtoken)
                );
            }

            // Checked after the tweens finish, so the badge, bell and celebration come only once
            // the bar is actually full.
            if (progressImage.fillAmount >= 1f)
            {
                completedImage.gameObject.SetActive(true);
                audioController.PlayOneShot(AudioIds.Bell);
                await buttonFeedback.PositiveFeedback(showParticles: true, popupMultiplier: 1.15f);
            }
        }

        public bool IsCompletedOrOptional()
        {
            // Completion is read from the badge's active flag, so a badge shown by SetProgress
            // counts even when the config said incomplete.
            var completed = completedImage.gameObject.activeSelf;
            if (completed || isOptional)
            {
                return true;
            }

            return false;

        }

        public void PunchScaleAnimation()
        {
            // Scales the holder to 1.2 and back to 1 over 0.6 seconds each, repeating forever; the
            // link ends the sequence with the GameObject, and StopAnimation can end it earlier.
            var beatScale = 1.2f;
            var scaleTarget = new Vector3(beatScale, beatScale, 0f);
            var animTime = 0.6f;
            sequence = DOTween.Sequence();    
            sequence.Append(holder.transform.DOScale(scaleTarget, animTime).SetEase(Ease.InQuad));

            sequence.Append(holder.transform.DOScale(Vector3.one, animTime).SetEase(Ease.InQuad));
            sequence.SetLoops(-1);
            sequence.SetLink(this.gameObject);
            sequence.Play();
        }

        public void StopAnimation()
        {
            sequence?.Kill();
        }

        public void SetBarFill()
        {
            // Handles are hidden at zero fill. Otherwise the circle image is filled, and the
            // handle and edge turn in opposite directions by the fill angle, 270 degrees for 0.75.
            if (fillValue == 0)
            {
                fillHandler.gameObject.SetActive(false);
                fillHandlerEnd.gameObject.SetActive(false);
            }
            else
            {
                fillHandler.gameObject.SetActive(true);
                fillHandlerEnd.gameObject.SetActive(true);
            }
            circleFillImage.fillAmount = fillValue;
            angle = fillValue * 360;
            fillHandler.localEulerAngles = new Vector3(0, 0, -angle);
            handlerEdgeImage.localEulerAngles = new Vector3(0, 0, angle);
        }

        public void HideProgressBar()
        {
            progressContainer.gameObject.SetActive(false);
            // Also disables the Image on the game image's parent.
            gameImageRect.parent.GetComponent<UnityEngine.UI.Image>().enabled = false;
        }

        public virtual Vector3 GetFruitTargetPosition(int index = 0)
        {
            return transform.position;
        }

        private void SetStreamingAvailable (bool streamingAvailable)
        {
            // The offline icon shows only when streaming is unavailable and the download mode is
            // not Offline.
            var downloadModeIsOffline = downloadModeModel.DownloadMode == DownloadMode.DownloadMode.Offline;
            var noOfflineIconNecessary = streamingAvailable || downloadModeIsOffline;
                
            offlineIconBG.gameObject.SetActive(!noOfflineIconNecessary);
            offlineIcon.gameObject.SetActive(!noOfflineIconNecessary);
        }

        private void ConnectionLost (ConnectionLostEvent e)
        {
            SetStreamingAvailable(false);
        }

        private void ConnectionRestored (ConnectionRestoredEvent e)
        {
            SetStreamingAvailable(true);
        }
    }
}
