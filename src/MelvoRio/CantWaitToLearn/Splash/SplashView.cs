/*
 * Fades the splash in from transparent over fadeDuration using fadeEase, then starts loading the
 * Startup scene asynchronously when the fade completes.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace MelvoRio.CantWaitToLearn.Splash
{
    public class SplashView : MonoBehaviour
    {
        #region fields

        [SerializeField]
        private CanvasGroup canvasGroup;
        
        [SerializeField]
        private float fadeDuration = 0.5f;
        
        [SerializeField]
        private Ease fadeEase = Ease.OutCubic;
        
        #endregion
        
        protected void Start()
        {
            // Set to 0 so the fade always starts from transparent.
            canvasGroup.alpha = 0f;

            canvasGroup.DOFade(1f, fadeDuration)
                .SetEase(fadeEase)
                .OnComplete(() => { SceneManager.LoadSceneAsync("Startup"); });
        }
    }
}
