using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    // Animation for phase 2, animating in phase two.
    // Phase two is where a multiply number is asked for.
    public class AnimatedPhaseTwoSubview : BaseAnimatedSubview
    {
        [SerializeField] private CanvasGroup canvasGroup;

        private void Awake()
        {
            // Starts hidden and blocks no input until AnimateIn completes.
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        public override UniTask AnimateIn()
        {
            // Input is enabled only after the fade finishes, so nothing can be typed mid-fade.
            return canvasGroup.DOFade(1, 1).OnComplete(() =>
            {
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            })
            .ToUniTask();
        }
    }
}
