/*
 * Presents cutscene pages. NarrativeCutsceneView switches between a default layout with left and
 * right pages and an onboarding layout with one page, sets the shade colour and routes each page's
 * data to a page view. The page views animate their elements with DOTween, mark the page Visible
 * when it is ready for input, and call back once hidden so the controller can advance.
 */
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Model;
using MelvoRio.CantWaitToLearn.Audio;
using UniRx;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Controller;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.View
{
    #region View Pages

    public class NarrativeCutsceneView : MonoBehaviour
    {
        [SerializeField] Image shade;

        [Header("Default Variant")]
        [SerializeField] GameObject defaultWrapper;
        [SerializeField] Color defaultShadeColor;
        [SerializeField] Button backButton;
        [SerializeField] BaseCutscenePageView pageLeft;
        [SerializeField] BaseCutscenePageView pageRight;

        [Header("Onboarding Variant")]
        [SerializeField] GameObject onboardingWrapper;
        [SerializeField] Color onboardingShadeColor;
        [SerializeField] BaseCutscenePageView onboardingPage;

        [SerializeField] GameObject gradient;

        /// <summary>
        /// The controller hides the current page when this turns true.
        /// </summary>
        public ReactiveProperty<bool> endCurrentCutsceneRX = new ReactiveProperty<bool>();

        Canvas canvas;
        CanvasGroup canvasGroup;

        NarrativeCutsceneData data;
        NarrativeCutsceneType currentCutsceneType;

        public Image Shade => shade;
        public Button BackButton => backButton;
        public Canvas Canvas => canvas;
        public CanvasGroup CanvasGroup => canvasGroup;
        public BaseCutscenePageView CurrentPage { get; private set; }

        void Awake()
        {
            // The Canvas and CanvasGroup must sit on this same object. The canvas starts off until
            // the controller enables it.
            canvas = GetComponent<Canvas>();
            canvasGroup = GetComponent<CanvasGroup>();
            canvas.enabled = false;
        }

        public void SetType(NarrativeCutsceneType type)
        {
            currentCutsceneType = type;
            // Default shows only defaultWrapper and Onboarding shows only onboardingWrapper. Any
            // other type shows neither but gets the onboarding shade colour.
            defaultWrapper.SetActive(type == NarrativeCutsceneType.Default);
            onboardingWrapper.SetActive(type == NarrativeCutsceneType.Onboarding);
            shade.color = type == NarrativeCutsceneType.Default ? defaultShadeColor : onboardingShadeColor;
        }

        public void SetGradient(bool enable)
        {
            gradient.SetActive(enable);
        }

        public void ShowPage(NarrativePageData pageData, bool isLastPage)
        {
            // Default pages go to pageLeft for Left and to pageRight for any other position. Every
            // other type uses the onboarding page. SetType must run first.
            if (currentCutsceneType == NarrativeCutsceneType.Default)
            {
                CurrentPage = pageData.CharacterPosition == NarrativeHeroScreenPosition.Left ? pageLeft : pageRight;
            }
            else
            {
                CurrentPage = onboardingPage;
            }
            
            // CurrentPage is replaced before the show, so later shade clicks and hides act on this
            // page.
            CurrentPage.ShowWithData(pageData, isLastPage);
        }
    }
    #endregion

    #region Default Pages
    /// <summary>
    /// Default page, one on each side of the screen. The group fades in as the hero and the bubble
    /// pop in; then the page is Visible and the voice plays. Out, the group fades away and the page
    /// is reset before the callback.
    /// </summary>
    public class DefaultCutscenePageView : BaseCutscenePageView
    {
        /// <summary>
        /// The hero, bubble and group tweens all last 0.4 s, so the page becomes Visible as the
        /// pop-in ends.
        /// </summary>
        protected override void AnimateElementsIn()
        {
            base.AnimateElementsIn();

            // Killing first stops an unfinished tween on the same target from fighting the new
            // one.
            hero.transform.DOKill();
            hero.transform.DOScale(defaultHeroScale, 0.4f).SetEase(Ease.OutBack);

            speechBubble.DOKill();
            speechBubble.DOScale(1f, 0.4f).SetEase(Ease.OutBack);

            canvasGroup.DOKill();
            canvasGroup.DOFade(1f, 0.4f).OnComplete(() =>
            {
                State = PageState.Visible;
                TryPlayPageAudio();
            });
        }

        /// <summary>
        /// The next page can be this same object when two pages sit on the same side, so it must be
        /// back at its start state before ShowPage runs again.
        /// </summary>
        protected override void AnimateElementsOut(System.Action onComplete = null)
        {
            canvasGroup.DOKill();
            canvasGroup.DOFade(0f, 0.3f).OnComplete(() =>
            {
                Reset();
                onComplete?.Invoke();
            });
        }
    }
    #endregion

    #region Onboarding Pages
    public class OnboardingCutscenePageView : BaseCutscenePageView
    {
        /// <summary>
        /// Rest X positions that the slides return to; slides start or end 500 units to the left of
        /// them.
        /// </summary>
        private float speechBubbleDefaultPosX;
        private float heroDefaultPosX;

        void Start()
        {
            // These positions are captured once from the layout, before any slide has moved the
            // elements.
            speechBubbleDefaultPosX = speechBubble.transform.localPosition.x;
            heroDefaultPosX = hero.transform.localPosition.x;
        }

        protected override void AnimateElementsIn()
        {
            base.AnimateElementsIn();

            // The text fades in from 0.7 s to 1.7 s, and only then is the page Visible, so earlier
            // shade clicks are ignored.
            speechText.DOKill();
            speechText
                .DOFade(1f, 1f)
                .From(0f)
                .SetDelay(0.7f)
                .OnComplete(() =>
                {
                    State = PageState.Visible;
                });

            // An empty sequence acts as a 0.7 s timer, so the voice starts as the speech text
            // begins to appear.
            DOTween.Sequence()
                .SetDelay(0.7f)
                .OnComplete(() =>
                {
                    TryPlayPageAudio();
                });

            // Action text defaults to hidden...
            actionText.DOKill();
            // Action text starts fading in at 3 s and is fully shown at 4 s.
            actionText
                .DOFade(1f, 1f)
                .From(0f)
                .SetDelay(3f);

            // When the character changes, the whole page slides in. Otherwise only the bubble pops
            // in again.
            if(hasCharacterChanged)
            {
                PlayFirstPageAnimationIn();
            }
            else
            {
                PlaySubsequentPagesAnimationIn();
            }
        }

        protected override void AnimateElementsOut(System.Action onComplete = null)
        {
            speechBubble.DOKill();
            // On a non-last page the callback runs after the 0.3 s bubble shrink. On the last page
            // it waits for the 0.8 s wrapper fade instead, so it runs once either way.
            speechBubble.DOScale(0f, 0.3f).From(1f).SetEase(Ease.OutExpo).OnComplete(()=>{ if(!isLastPage) onComplete?.Invoke(); });

            actionText.DOKill();
            actionText.DOFade(0f, 0.3f);

            speechText.DOKill();
            speechText.DOFade(0f, 0.3f);

            if(!isLastPage){ return; }
            PlayLastPageAnimationOut(onComplete);
            
        }

        void PlayFirstPageAnimationIn()
        {

            // Make outer wrapper visible...
            canvasGroup.DOKill();
            canvasGroup.DOFade(1f, 0.8f).From(0f);

            // Speech bubble animation...
            speechBubble.DOKill();
            speechBubble.localScale = Vector3.one;
            // Scale is forced to one because the previous page's hide may have shrunk the bubble
            // to 0. The bubble slides in over 0.6 s, and the hero follows 0.2 s later.
            speechBubble.DOLocalMoveX(speechBubbleDefaultPosX, 0.6f).From(speechBubbleDefaultPosX - 500f).SetEase(Ease.InSine);

            // Hero animation...
            hero.transform.DOKill();
            hero.transform.localScale = Vector3.one;
            hero.transform.DOLocalMoveX(heroDefaultPosX, 0.6f).From(heroDefaultPosX - 500f).SetDelay(0.2f).SetEase(Ease.InSine);
        }

        void PlaySubsequentPagesAnimationIn()
        {
            // Speech bubble...
            speechBubble.DOKill();
            // The bubble grows back from 0 after the previous page's hide shrank it.
            speechBubble.DOScale(1f, 0.5f).From(0f).SetDelay(0.2f).SetEase(Ease.OutBack);
        }

        void PlayLastPageAnimationOut(System.Action onComplete = null)
        {
            // Hide outer wrapper...
            canvasGroup.DOKill();
            // At 0.8 s this fade outlasts both slides (0.1 + 0.6 s for the bubble, 0.6 s for the
            // hero), so Reset runs after they finish.
            canvasGroup.DOFade(0f, 0.8f).From(1f).OnComplete(()=>
            {
                Reset();
                onComplete?.Invoke();
            });

            // Speech bubble...
            speechBubble.DOKill();
            // Killing the bubble stops the shrink that AnimateElementsOut just started, and the
            // scale is restored so the bubble slides out at full size.
            speechBubble.localScale = Vector3.one;
            speechBubble.DOLocalMoveX(speechBubbleDefaultPosX - 500f, 0.6f).From(speechBubbleDefaultPosX).SetDelay(0.1f).SetEase(Ease.InSine);

            // Hero animation...
            hero.transform.DOKill();
            hero.transform.DOLocalMoveX(heroDefaultPosX - 500f, 0.6f).From(heroDefaultPosX).SetEase(Ease.InSine);
        }
    }
    #endregion
}
