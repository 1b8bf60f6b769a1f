/*
 * Fades a panel's CanvasGroup in and out with DOTween. Interaction is enabled when a show starts
 * and disabled when a hide starts. The GameObject is deactivated only when the fade-out completes.
 */
using DG.Tweening;
using UnityEngine;

namespace Syvovo.UIPanel.Animators
{
    [RequireComponent(typeof(CanvasGroup))]
    public class BasicUIPanelAnimator : MonoBehaviour, IPanelAnimator
    {
        [Header("Fade Animation Properties")]
        public float FadeInAnimationTime = 0.5f;
        public Ease FadeInAnimationEase = Ease.Linear;
        public float FadeOutAnimationTime = 0.5f;
        public Ease FadeOutAnimationEase = Ease.Linear;

        private CanvasGroup _panelCanvasGroup;
        protected CanvasGroup PanelCanvasGroup
        {
            get
            {
                // Looked up once, on first use.
                return _panelCanvasGroup ??= GetComponent<CanvasGroup>();
            }
        }

        public void ShowAnimated()
        {
            // Killing the tween without completing it also drops a pending hide's OnComplete, so
            // that callback can't deactivate the panel after it is reshown.
            PanelCanvasGroup.DOKill();
            PanelCanvasGroup.interactable = true;
            gameObject.SetActive(true);
            // Every show starts from fully transparent, even when it interrupts a half-finished
            // fade-out.
            PanelCanvasGroup.alpha = 0f;
            PanelCanvasGroup.DOFade(1.0f, FadeInAnimationTime).SetEase(FadeInAnimationEase);
        }

        public void HideAnimated()
        {
            PanelCanvasGroup.DOKill();
            PanelCanvasGroup.interactable = false;
            PanelCanvasGroup.DOFade(0f, FadeOutAnimationTime).SetEase(FadeOutAnimationEase).OnComplete(() => gameObject.SetActive(false));
        }
    }
}
