/*
 * Slides a panel in and out along SlideDirection by tweening its RectTransform's anchoredPosition.
 * On first use, Initialize records the resting position, computes an off position one panel size
 * away and snaps the panel there. ShowAnimated tweens back to rest. HideAnimated tweens to the off
 * position and deactivates the panel when it arrives. Both call Initialize first, so the first
 * show always slides in from off position.
 */
using DG.Tweening;
using UnityEngine;

namespace Syvovo.UIPanel.Animators
{
    [RequireComponent(typeof(CanvasGroup))]
    public class SlidingPanelAnimator : MonoBehaviour, IPanelAnimator
    {
        public Vector2 SlideDirection = Vector2.up;

        [Header("Slide Animation Properties")]
        public float SlideInAnimationTime = 0.5f;
        public Ease SlideInAnimationEase = Ease.Linear;
        public float SlideOutAnimationTime = 0.5f;
        public Ease SlideOutAnimationEase = Ease.Linear;

        private RectTransform _transform;
        private CanvasGroup _panelCanvasGroup;

        protected Vector2 _initialAnchoredPosition;
        protected Vector2 _slideOffAnchoredPosition;
        protected bool _isInitialized;

        protected RectTransform CachedTransform
        {
            get
            {
                return _transform ??= GetComponent<RectTransform>();
            }
        }

        protected CanvasGroup PanelCanvasGroup
        {
            get
            {
                return _panelCanvasGroup ??= GetComponent<CanvasGroup>();
            }
        }

        public void Initialize()
        {
            // The resting position must be captured only once. Capturing it again while the panel
            // is displaced would record the off position as rest.
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            _initialAnchoredPosition = CachedTransform.anchoredPosition;
            // x adds width times direction and y subtracts height times direction. Example: rest
            // (0,0), size (400,300) and direction up (0,1) give off (0,-300), so the panel rises
            // from below. Direction right gives (400,0). A zero direction normalizes to zero, so
            // off equals rest and nothing moves.
            float x = _initialAnchoredPosition.x + CachedTransform.sizeDelta.x * SlideDirection.normalized.x;
            float y = _initialAnchoredPosition.y - CachedTransform.sizeDelta.y * SlideDirection.normalized.y;
            _slideOffAnchoredPosition = new Vector2(x, y);
            CachedTransform.anchoredPosition = _slideOffAnchoredPosition;
        }

        public void ShowAnimated()
        {
            Initialize();
            // Stops a running slide, along with a pending hide's deactivate callback.
            CachedTransform.DOKill();
            PanelCanvasGroup.interactable = true;
            gameObject.SetActive(true);
            CachedTransform.DOAnchorPos(_initialAnchoredPosition, SlideInAnimationTime).SetEase(SlideInAnimationEase);
        }

        public void HideAnimated()
        {
            Initialize();
            CachedTransform.DOKill();
            PanelCanvasGroup.interactable = false;
            CachedTransform.DOAnchorPos(_slideOffAnchoredPosition, SlideOutAnimationTime).SetEase(SlideOutAnimationEase).OnComplete(() => gameObject.SetActive(false));
        }
    }
}
