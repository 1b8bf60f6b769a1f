/*
 * Builds and drives a building's swipeable pages: one page per lesson, plus a final page when the
 * content is not complete. Each page has a coloured background and a navigation dot. Initialize
 * must run before ShowMap so that swipes and the back button are wired. ShowMap then adds the
 * pages in lesson order, and every index-based method addresses pages in that order. On the first
 * visit to an assessment page, a teacher intro plays; when it finishes, the saved flag is set so
 * the intro does not play again.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Polyglot.Scripts.Localization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Colors;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public class GamesPerBuildingView : MonoBehaviour, IGamesPerBuildingView
    {
        [Header("Prefab")]
        [SerializeField] private DotView pageDot;
        [SerializeField] private GamesPageView pagePrefab;
        [Header("Settings")]
        [SerializeField] private RectTransform canvas;
        [SerializeField] private RectTransform content;
        [SerializeField] private RectTransform dotContent;

        [SerializeField] private Color[] panelColours;
        [SerializeField] private Button backButton;
        [SerializeField] private ExerciseInteractionBlockView interactionBlocker;
        [SerializeField] private GameObject homeButtonNotification;
        [Header("Caterpillar")]
        [SerializeField] private RectTransform ProgressionView;

        [Inject] DiContainer container;
        [Inject] private IPageSwiper swiper;
        [Inject] private IUserService userService;
        
        [Inject] private VirtualTeacherOnboardingView virtualTeacherOnboardingView;
        
        public Action OnBackButtonPressed { get; set; }
        public Button BackButton => backButton;
        public Transform CanvasTransform => canvas.transform;

        private int colourIndex = 0;
        private Vector3 panelLocation;
        private bool firstTimeAssessment = false;
        
        [Inject] private readonly RuntimeColorProvider colorProviderInject;
        
        private int progression = 0;

        private List<GameObject> myDots = new List<GameObject>();
        private List<GamesPageView> myPages = new List<GamesPageView>();
        
        public void Initialize()
        {
            // Read once from progress; OnAssessmentVisited later sets both this field and the
            // saved value.
            firstTimeAssessment = !userService.Progress.PlayerUnlockAssessment.Value;
            // Each swipe starts OnPanelChanged without awaiting it, so its exceptions go to
            // UniTask's unhandled handler.
            swiper.OnSwipeRX.Subscribe(pageInt => OnPanelChanged(pageInt).Forget());
            
            panelLocation = content.position;

            backButton.onClick.AddListener(() =>
            {
                OnBackButtonPressed?.Invoke();
            });
        }

        public async UniTask ShowMap(Building config)
        {
            // The content takes the canvas size so that each page can copy it in AddPanel.
            content.sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().sizeDelta.x, canvas.GetComponent<RectTransform>().sizeDelta.y);
            
            for (var i = 0; i < config.Lessons.Count; i++)
            {
                // Pages are added one at a time, so myPages and myDots keep the lesson index order
                // that the index methods rely on.
                await AddPanel(config.Lessons[i], i);
            }

            if (config.ContentComplete == false)
            {
                // An unfinished building gets one more page at the end with no lesson, at index
                // myPages.Count.
                await AddPanel(null, myPages.Count);
            }
            
            // Activates the first dot's stored child. With no lessons and ContentComplete true,
            // myDots is empty and this throws.
            myDots[0].SetActive(true);
        }

        private async UniTaskVoid OnPanelChanged(int panel)
        {
            // After the first assessment visit, swipes do nothing here.
            if (!firstTimeAssessment)
            {
                return;
            }

            if (myPages[panel].GetComponent<GamesPageView>().IsAssessment)
            {
                // The intro is not awaited, and OnAssessmentVisited is passed in as its callback.
                await virtualTeacherOnboardingView.BlockAndDelay(0.6f);

                virtualTeacherOnboardingView
                    .ActiveWithSound(CharacterAudioIds.AssessmentIntro, OnAssessmentVisited).Forget();
            }
        }

        private void OnAssessmentVisited()
        {
            userService.Progress.PlayerUnlockAssessment.Value = true;
            firstTimeAssessment = false;
        }

        private async UniTask AddPanel(Lesson lesson, int index)
        {
            var panel = container.InstantiatePrefab(pagePrefab, content);

            var panelColors =
                colorProviderInject.GetColorsByCategory("BASE_LIGHT");
            var image = panel.GetComponent<Image>();
            // Uses the BASE_LIGHT colours in turn, falling back to the serialized panelColours
            // when there are none. Either way colourIndex wraps to 0 after the last colour, so
            // three colours give pages 0, 1, 2, 0, and so on.
            if (panelColors.Count == 0) // Fallback mechanic
            {
                image.color = panelColours[colourIndex];
                if (colourIndex < panelColours.Length - 1)
                {
                    colourIndex++;
                }
                else
                {
                    colourIndex = 0;
                }
            }
            else
            {
                // The modulo keeps the index in range when colourIndex was left at or past the
                // list's length.
                image.color = panelColors[colourIndex % panelColors.Count].GetColor();
                colourIndex = (colourIndex + 1) % panelColors.Count;
            }

            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(content.sizeDelta.x, content.sizeDelta.y);

            var pageView = panel.GetComponent<GamesPageView>();

            var isActive = await pageView.Init(lesson);

            // Pages sit side by side, one screen width apart. Index 2 on a 1080-pixel-wide screen
            // starts at x = 2160.
            panel.transform.localPosition = new Vector3(Screen.width * index, 0f);

            var dot = Instantiate(pageDot, dotContent);
            dot.Init(index, isActive);
            pageView.panelDot = dot;
            dot.OnDotClick += OnDotClick;

            myPages.Add(panel.GetComponent<GamesPageView>());
            // Stores the dot's first child, which ShowMap activates for page 0.
            myDots.Add(dot.transform.GetChild(0).gameObject);

            await panel.GetComponent<GamesPageView>().UpdateBubbleColor();
        }

        public void SetMultitouch(bool allow)
        {
            // Sets Unity's global multitouch setting, which affects all input, not just this view.
            Input.multiTouchEnabled = allow;
        }

        public void SetInteractivity(bool interactive)
        {
            // Shows the blocker while interaction is off and tells the swiper the same.
            interactionBlocker.SetActive(!interactive);
            swiper.SetInteractivity(interactive);
        }

        public GameButton[] GetAllGameButtons()
        {
            // Buttons on inactive objects are skipped, since GetComponentsInChildren leaves out
            // inactive children by default.
            return GetComponentsInChildren<GameButton>();
        }

        public Vector3 GetMinigamePosition(int panel, string exerciseId, int currentIndex = 0)
        {
            return myPages[panel].GetExercisePosition(exerciseId, currentIndex);
        }

        public void UpdateProgress(Building progressData)
        {
            // Refreshes pages by lesson index, so the extra page for unfinished content is never
            // touched. A Building with more lessons than pages would throw.
            for (var i = 0; i < progressData.Lessons.Count; i++)
            {
                myPages[i].Refresh(progressData.Lessons[i]);
            }
        }

        private void OnDotClick(int dot)
        {
            swiper.MovePanelToIndex(dot);
        }

        public async UniTask SetMinigameProgress(int panel, string exerciseId, float progress, int currentIndex)
        {
            await myPages[panel].SetMinigameProgress(exerciseId, progress, currentIndex);
        }
        
        public async UniTask AnimateIntro(int lesson)
        {
            // Unity's object test also skips a page whose object was destroyed; an index past the
            // list still throws.
            if (myPages[lesson])
            {
                await myPages[lesson].AnimateIntro();
            }
        }
        
        public void LockJustUnlockedButtons(int lesson)
        {
            myPages[lesson].LockJustUnlockedButtons();
        }
        
        public async UniTask UnlockButtonsAnimation(int lesson)
        {
            if (myPages[lesson])
            {
                await myPages[lesson].UnlockButtonsAnimation();
            }
        }

        public void PulseFirstButton(int lesson)
        {
            if (myPages[lesson])
            {
                myPages[lesson].PulseFirstButton();
            }
        }

        public bool ButtonsReadyToUnlock(int lesson)
        {
            return myPages[lesson].ButtonsReadyToUnlock();
        }

        public void ShowNotification()
        {
            homeButtonNotification.SetActive(true);
        }
        
        private void OnDestroy()
        {
            // Kills every DOTween tween running in the app, not only this view's.
            DOTween.KillAll();
        }
    }
}
