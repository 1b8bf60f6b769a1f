/*
 * Runs a paged onboarding flow. On Start it shows the avatar selection, sizes the grid cells to
 * the screen, lays them out once, hides every page and enters page 0. Page submissions are relayed
 * on PageSubmittedRx and each page entry on EnterPageRx, while navigation is left to callers of
 * GotoPage, GotoPageByName or NextPage. A transition slides the old page left while fading it out,
 * then slides and fades the new page in from the right. Close and avatar-confirm clicks are passed
 * on through Actions.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Generic;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    /// <summary>
    /// Welcome screen with avatar selection
    /// </summary>
    public class ClassroomOnboardingView : MonoBehaviour
    {
        [SerializeField]
        private Button confirmAvatar;
        [SerializeField]
        private GridLayoutGroup gridLayoutGroup;
        [SerializeField]
        private List<OnboardingPage> onboardingPages;
        [SerializeField]
        private ButtonView closeButton;
        [Inject]
        private FeatureFlags featureFlags;
        
        [Inject] 
        AvatarSelectionView avatarSelection;

        public Action CloseButtonClicked;
        public Action AvatarConfirmed;

        public ISubject<OnboardingPage> PageSubmittedRx = new Subject<OnboardingPage>();
        public ISubject<OnboardingPage> EnterPageRx = new Subject<OnboardingPage>();

        /// <summary>
        /// Index into onboardingPages of the page last navigated to; it starts at 0 to match the
        /// page entered by InitializePages.
        /// </summary>
        int currentPage = 0;
        int onboardingIndex = 0;

        private void Start()
        {
            InitializePages();
            closeButton.Button.onClick.AddListener(OnCloseButtonPressed);
            confirmAvatar.onClick.AddListener(OnConfirmAvatar);
        }

        private void InitializePages()
        {
            avatarSelection.gameObject.SetActive(true);
            // Both axes are divided by the x lossy scale, so each cell spans one screen in local
            // units; for example, a 1920x1080 screen at scale 2 gives 960x540 cells.
            gridLayoutGroup.cellSize = new Vector2(Screen.width / gridLayoutGroup.transform.lossyScale.x,
                Screen.height / gridLayoutGroup.transform.lossyScale.x);
			// Cells get their positions now, and disabling the group afterwards keeps it from
			// repositioning pages that the tweens move.
			LayoutRebuilder.ForceRebuildLayoutImmediate(gridLayoutGroup.GetComponent<RectTransform>());
            gridLayoutGroup.enabled = false;
            
            foreach (OnboardingPage onboardingPage in onboardingPages)
            {
                // TakeUntilDestroy ends each subscription when its page is destroyed.
                onboardingPage.SubmitPageRX.TakeUntilDestroy(onboardingPage).Subscribe((OnboardingPage) =>
                {
                    HandlePageSubmit(OnboardingPage);
                });
                onboardingPage.gameObject.SetActive(false);
            }

            onboardingIndex = 0;
            // The first page is entered directly, without any tween.
            OnEnterPage(onboardingPages[onboardingIndex]);
        }

        public void OnConfirmAvatar()
        {
            AvatarConfirmed?.Invoke();
        }

        public string GetOnboardingPageName() => onboardingPages[currentPage].PageName;

        public void OnCloseButtonPressed()
        {
            CloseButtonClicked?.Invoke();
        }

        private void HandlePageSubmit(OnboardingPage page)
        {
            PageSubmittedRx.OnNext(page);
        }

        /// <summary>
        /// Returns null when no page has that name.
        /// </summary>
        public OnboardingPage GetPageByName(string name)
        {
            return onboardingPages.Find(p => p.PageName == name);
        }

        /// <summary>
        /// screenTarget must be a valid index into onboardingPages, because the list indexer throws
        /// otherwise.
        /// </summary>
        public void GotoPage(int screenTarget = 1, bool instant = false)
        {
            Debug.Log($"Go To Screen {screenTarget}");
            int prevPage = currentPage;
            currentPage = screenTarget;
            float speed = 0.5f;
            int offX = 500;
            
            // Slides from x=500 when fromSide and otherwise stays at 0, over 0.425s, fading in
            // over 0.27625s. The page is activated and announced on EnterPageRx only when the
            // tween starts after its delay.
            Action<OnboardingPage, float, bool> slideIn = (page, delay, fromSide) =>
            {
                // Show Page
                page.transform.DOLocalMoveX(0, speed * 0.85f).From(fromSide ? offX : 0, true).SetEase(Ease.OutQuad).SetDelay(delay).OnStart(() =>
                {
                    OnEnterPage(page);
                });

                // fade
                page.GetComponent<CanvasGroup>().DOFade(1, speed * 0.65f * 0.85f).From(0, true).SetEase(Ease.OutQuad).SetDelay(delay);
            };
            // Moves the page to x=-500 over 0.5s and fades it over 0.325s, deactivating it once
            // the fade completes.
            Action<OnboardingPage> slideOut = (page) =>
            {
                // slide off screen
                page.transform.DOLocalMoveX(-offX, speed).SetEase(Ease.InSine);
                page.GetComponent<CanvasGroup>().DOFade(0, speed * 0.65f).SetEase(Ease.InQuad).OnComplete(() =>
                {
                    page.gameObject.SetActive(false);
                });
            };

            // Handle Page Transition
            if (currentPage == 0)
            {
                // Going to page 0 slides the previous page out only if it was a different page,
                // and page 0 comes in without delay.
                if (prevPage != 0 && prevPage != -1)
                {
                    slideOut(onboardingPages[prevPage]);
                }
                slideIn(onboardingPages[currentPage], 0, !instant);
            }
            else
            {
                // Other targets delay the incoming page by 0.4s unless instant, so it arrives
                // after the outgoing fade (0.325s) has ended.
                if (prevPage != -1)
                {
                    slideOut(onboardingPages[prevPage]);
                }

                // show next page
                slideIn(onboardingPages[currentPage], instant ? 0f : 0.4f, !instant);
            }
            
            // DOComplete jumps the previous page's tweens to their end, so its fade-out callback
            // deactivates it at once.
            if (instant && prevPage != -1)
            {
                var prevPageObject = onboardingPages[prevPage];
                prevPageObject.transform.DOComplete();
                prevPageObject.GetComponent<CanvasGroup>().DOComplete();
            }
        }

        void OnEnterPage(OnboardingPage page)
        {
            page.gameObject.SetActive(true);
            EnterPageRx.OnNext(page);
        }

        public void GotoPage(string name, bool instant = false)
        {
            GotoPageByName(name, instant);
        }

        /// <summary>
        /// Linear search taking the first matching name; an unknown name leaves the current page
        /// unchanged.
        /// </summary>
        public void GotoPageByName(string name, bool instant = false)
        {
            int index = -1;
            
            for (int i = 0; i < onboardingPages.Count; i++)
                if (onboardingPages[i].PageName == name)
                {
                    index = i;
                    break;
                }

            if (index != -1)
                GotoPage(index, instant);
        }

        /// <summary>
        /// Moves relative to the current page; from page 2, next = -1 goes to page 1.
        /// </summary>
        public void NextPage(int next = 1, bool instant = false)
        {
            GotoPage(currentPage + next, instant);
        }
    }
}
