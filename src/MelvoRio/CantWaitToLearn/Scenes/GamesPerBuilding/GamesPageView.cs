/*
 * Builds and runs one page of exercise buttons for a lesson. Init stores the lesson and creates
 * one button per configuration entry: the assessment prefab with reward data for assessments, the
 * ordinary prefab otherwise. It awaits each sprite before initializing that button, then disables
 * the grid layout a frame later and sets the localized label. Refresh, the animations, lookups and
 * progress updates all read the shared buttons list and currentConfig, and they pair a button with
 * a configuration entry by index, so Init must run first with a non-null lesson.
 */
using Beardy;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Grades;
using Zenject;
using Random = UnityEngine.Random;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Score;
using System            ;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.BuildPipeline;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public class GamesPageView : MonoBehaviour
    {
        [SerializeField] private GameButton buttonPrefab;
        [SerializeField] private GameObject assessmentPrefab;
        [SerializeField] private Transform buttonsParent;
        [SerializeField] private GameObject comingSoonText;
        [SerializeField] private TextMeshProUGUI lessonLabel;

        [Inject] private readonly GamesPerBuildingImageProvider imageProvider;
        [Inject] private readonly AudioController audioController;
        [Inject] private readonly DiContainer container;
        [Inject] private readonly IScoreService scoreService;
        [Inject] private readonly IUserService userService;
        [Inject] private readonly LocalizationProvider localizationProvider;
        [Inject] private FeatureFlags featureFlags;

        [HideInInspector]
        public DotView panelDot;

        /// <summary>
        /// Index i holds the button built for currentConfig.Configuration[i]; only Init adds to it
        /// and nothing shown clears it.
        /// </summary>
        private List<GameButton> buttons = new List<GameButton>();
        private Lesson currentConfig;
        /// <summary>
        /// Reads through currentConfig, so it requires a non-null lesson from Init or Refresh.
        /// </summary>
        public bool IsAssessment => currentConfig.IsAssessment;
        /// <summary>
        /// Initializes an instance of the GamesPageView and sets its lesson label and buttons.
        /// </summary>
        public async UniTask<bool> Init(Lesson config)
        {
            // Assigned before the null check, so a null lesson also leaves currentConfig null.
            currentConfig = config;

            if (config == null)
            {
                // A null lesson creates no buttons, leaves the label untouched and reports the
                // page as not completed.
                comingSoonText.SetActive(true);
                return false;
            }

            for (var i = 0; i < currentConfig.Configuration.Count; i++)
            {
                GameButton button;

                if (currentConfig.IsAssessment)
                {
                    // Assessment buttons also receive a list copy of the entry's rewards and its
                    // star count.
                    button = container.InstantiatePrefab(assessmentPrefab, buttonsParent).GetComponent<AssessmentButton>();
                    (button as AssessmentButton).SetFruitsData(currentConfig.Configuration[i].Rewards.ToList(), currentConfig.Configuration[i].Stars);
                }
                else
                {
                    button = container.InstantiatePrefab(buttonPrefab, buttonsParent).GetComponent<GameButton>();
                }

                // The sprite is written onto the config entry itself before Initialize reads it;
                // awaiting inside the loop loads images one entry at a time.
                currentConfig.Configuration[i].Sprite = await imageProvider.GetItemImage(currentConfig.Configuration[i].ImageId);
                button.Initialize(currentConfig.IsLocked, currentConfig.Configuration[i]);

                buttons.Add(button);
            }


            // Not awaited, so Init returns before the grid layout is disabled.
            UpdateAndDeactivateGridLayout().Forget();
            SetLessonLabel(config);
            return AreAllElementsCompleted();
        }

        public bool AreAllElementsCompleted()
        {
            int completed = 0;
            for(int i = 0; i < currentConfig.Configuration.Count; i++)
            {
                // Optional entries count as done. With three entries, one completed, one optional
                // and one neither, completed is 2, so the result is false. An empty configuration
                // gives 0 == 0, which is true.
                if(currentConfig.Configuration[i].IsCompleted || currentConfig.Configuration[i].IsOptional)
                {
                    completed++;
                }
            }

            return completed == currentConfig.Configuration.Count;
        }

        public async UniTask UpdateBubbleColor()
        {
            foreach (var button in buttons)
            {
                if (button.progressBarBG == null)
                {
                    // Returns from the whole method rather than skipping one button, so buttons
                    // after the first one without a progress bar background stay unchanged.
                    return;
                }
                // Colors are derived from this page's own Image. RGB is scaled and alpha kept, so
                // (0.8, 0.4, 0.2) gives (0.6, 0.3, 0.15) at 0.75 and (0.72, 0.36, 0.18) at 0.9.
                Color backgroundColor = gameObject.GetComponent<Image>().color;
                float darkBackgroundColor = 0.75f;
                float darkForegroundColor = 0.9f;

                Color darkerBackgroundColor = new Color(backgroundColor.r * darkBackgroundColor, backgroundColor.g * darkBackgroundColor, backgroundColor.b * darkBackgroundColor, backgroundColor.a);
                button.progressBarBG.color = darkerBackgroundColor;
                Color darkerForegroundColor = new Color(backgroundColor.r * darkForegroundColor, backgroundColor.g * darkForegroundColor, backgroundColor.b * darkForegroundColor, backgroundColor.a);
                button.lockedImage.color = backgroundColor;
                button.lockedImage.transform.GetChild(0).GetComponent<Image>().color = darkerForegroundColor;
                button.offlineIconBG.color = darkerForegroundColor;
                button.offlineIcon.color = darkerBackgroundColor;
            }

            // All work above is synchronous; this only satisfies the async signature.
            await UniTask.CompletedTask;
        }

        private async UniTaskVoid UpdateAndDeactivateGridLayout()
        {
            // Lets the layout group run for one frame with the new children before the component
            // is turned off.
            await UniTask.DelayFrame(1);
            buttonsParent.gameObject.GetComponent<Beardy.GridLayoutGroup>().enabled = false;
        }

        public async UniTask AnimateIntro() => await AnimateIntro(currentConfig.Configuration);

        public async UniTask UnlockButtonsAnimation() => await UnlockButtonsAnimation(currentConfig.Configuration);

        /// <summary>
        /// Declared async void, so callers cannot await it. It reuses existing buttons by index and
        /// needs at least as many buttons as configuration entries.
        /// </summary>
        public async void Refresh(Lesson config)
        {
            currentConfig = config;
            for (var i = 0; i < currentConfig.Configuration.Count; i++)
            {
                currentConfig.Configuration[i].Sprite = await imageProvider.GetItemImage(currentConfig.Configuration[i].ImageId);
                buttons[i].Initialize(currentConfig.IsLocked, currentConfig.Configuration[i]);
            }

            UpdateAndDeactivateGridLayout().Forget();
        }

        private async UniTask AnimateIntro(List<ButtonConfig> config)
        {
            int idx    ;


            // If the previous scene name contains "Gameworld", every button pops in staggered;
            // otherwise only the last played exercise's button bounces.
            idx = userService.PreviousSceneName.IndexOf("Gameworld");
            if (idx != -1)
            {
                int delayOffsetMs = 160;

                for (int i = 0; i < buttons.Count; i++)
                {
                    // Each button starts 160 ms after the previous one. For i = 3 the delay is 0.1
                    // + 480 / 1000 = 0.58 seconds.
                    int currenOffset = i * delayOffsetMs;
                    
                    buttons[i].transform.localScale = Vector3.zero;
                    // SetLink ties the tween to the button's GameObject. The overshoot of 2 is set
                    // on the tween returned by SetDelay.
                    buttons[i].transform.DOScale(Vector3.one, 0.5f).SetLink(buttons[i].gameObject).SetEase(Ease.OutBack).OnStart(() =>
                    {
                        audioController?.PlayOneShot(AudioIds.Click);
                    }).SetDelay(0.1f + currenOffset / 1000.0f).easeOvershootOrAmplitude = 2;
                }
            }
            else
            {
                GameButton button = GetExerciseButton(userService.LastExerciseId);
                // GetExerciseButton returns null when no id matches, and then no animation plays.
                if (button)
                {
                    // The button starts enlarged to 1.3 and settles to 1.0 over 0.3 s after a 0.25
                    // s delay.
                    button.transform.localScale = Vector3.one * 1.3f;
                    button.transform.DOScale(1.0f, 0.3f).SetEase(Ease.OutBack).OnStart(() =>
                    {
                        audioController?.PlayOneShot(AudioIds.Click);
                    }).SetDelay(0.25f);
                }
            }
            
        }

        public void PulseButton(GameButton gameButton, float delayMilliseconds = 0.0f)
        {
            Sequence mySequence = DOTween.Sequence();

            // The delay argument is in milliseconds and DOTween intervals are in seconds, so 500
            // becomes 0.5.
            mySequence.AppendInterval(delayMilliseconds / 1000 );            // Delay
            mySequence.AppendCallback(() => gameButton.PunchScaleAnimation());  // Animation
            mySequence.Play();
        }

        public void LockJustUnlockedButtons()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                // Walks the buttons and reads the configuration entry at the same index.
                if (currentConfig.Configuration[i].JustUnlocked)
                {
                    buttons[i].Lock();
                }
            }
        }

        
        /// <summary>
        /// Only the first buttons.Count entries are checked; any one flagged JustUnlocked is
        /// enough.
        /// </summary>
        public bool ButtonsReadyToUnlock()
        {
            // if there is at least one newly unlocked config
            for (int i = 0; i < buttons.Count; i++)
            {
                if (currentConfig.Configuration[i].JustUnlocked)
                {
                    return true;
                }
                
            }
            return false;
        }

        private async UniTask UnlockButtonsAnimation(List<ButtonConfig> config)
        {
            List<GameButton> buttonsToUnlock = new()    ;
            for (var i = 0; i < buttons.Count; i++)
            {
                if (config[i].JustUnlocked)
                {
                    // Just-unlocked buttons are locked first so the unlock animation can play from
                    // the locked state.
                    buttons[i].Lock();
                    buttonsToUnlock.Add(buttons[i]);
                }
            }

            if (buttonsToUnlock.Count > 0)
            {
                foreach (var button in buttonsToUnlock)
                {
                    // Each unlock is awaited before the next starts, so the animations run one
                    // after another in list order.
                    await button.UnlockWithAnimation();
                }
            }
            else
            {
                await UniTask.CompletedTask;
            }
        }

        public GameButton GetExerciseButton(string exerciseId)
        {
            for (var i = 0; i < buttons.Count; i++)
            {
                // The first button whose Id matches wins.
                if (buttons[i].Id.Equals(exerciseId))
                {
                    return buttons[i];
                }
            }
            return null;
        }

        public void PulseFirstButton()
        {
            // Needs at least one button; after Init with a null lesson the list is empty.
            PulseButton(buttons[0]);
        }

        public Vector3 GetExercisePosition(string exerciseId, int currentIndex = 0)
        {
            GameButton button = GetExerciseButton(exerciseId);
            if (button)
            {
                return button.GetFruitTargetPosition(currentIndex);
            }
            

            // Vector3.zero is the fallback when no button has this id.
            return Vector3.zero;
        }

        public async UniTask SetMinigameProgress(string exerciseId, float progress, int currentIndex)
        {
            for (var i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].Id.Equals(exerciseId))
                {
                    // Only the first matching button is updated.
                    await buttons[i].SetProgress(progress, currentIndex);
                    break;
                }
            }
            // The dot is marked completed only when every button on the page is completed or
            // optional and a dot has been assigned.
            if(buttons.All(button => button.IsCompletedOrOptional()) &&  panelDot != null)
            {
                await panelDot.SetCompleted(true);
            }
        }
        private void SetLessonLabel(Lesson lesson)
        {
            // Wraps the localized description in TextMeshPro bold tags. The flag adds a second
            // line with the debug description and lesson id.
            var lessonText = "<b>" + localizationProvider.GetText(lesson.DescriptionLocalizationKey) + "</b>";
            if (featureFlags.ShowLessonIdInLessonLabels)
            {
                lessonText += "\n(" + lesson.DebugDescription + " - " + lesson.LessonId + ")";
            }
            lessonLabel.text = lessonText;
            // The label's parent is activated, so the label can sit inside a container that starts
            // hidden.
            lessonLabel.gameObject.transform.parent.gameObject.SetActive(true);
            

        }
    }
}
