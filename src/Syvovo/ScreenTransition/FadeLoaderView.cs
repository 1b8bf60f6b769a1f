/*
 * Shows and hides a loader by tweening a CanvasGroup's alpha with DOTween. targetObject is
 * activated before a fade-in and deactivated only after a fade-out has finished, so the fade stays
 * visible. StateRX publishes progress. FadeToAsync tweens to any alpha, and the obsolete FadeTo
 * wraps it as an RSG promise. Every fade kills the canvas group's running tween first, so a new
 * request replaces the old fade rather than fighting it for alpha.
 */
using System;
using UniRx;
using UnityEngine;
using RSG;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using PromiseExtensions;

namespace Syvovo.ScreenTransition
{
    public class FadeLoaderView : LoaderView
    {
        [Header("Note: Target Object determines the object to be enabed/disabled when animate in/out")]
        [SerializeField] protected GameObject targetObject;

        [SerializeField] protected CanvasGroup canvasGroup;
        [SerializeField] protected float fadeInDuration = 0.5f;
        [SerializeField] protected Ease fadeInEase = Ease.OutCubic;
        [SerializeField] protected float fadeOutDuration = 0.5f;
        [SerializeField] protected Ease fadeOutEase = Ease.OutCubic;

        /// <summary>
        /// Set to Animating while a fade tween runs, and to Shown when any fade, show or hide call
        /// finishes, the hide call included.
        /// </summary>
        public IReactiveProperty<FadeLoaderState> StateRX { get; } = new ReactiveProperty<FadeLoaderState>();

        [Obsolete("Use the async/await compatible FadeToAsync method instead")]
        public IPromise FadeTo(float alpha, float duration = -1f)
        {
            return FadeToAsync(alpha, duration).AsTask().AsPromise();
        }

        public async UniTask FadeToAsync(float alpha, float duration = -1f)
        {
            // -1 means "use fadeInDuration". For example, FadeToAsync(0.2f) with the default 0.5
            // fades over 0.5 seconds. The ease is always fadeInEase.
            if (duration == -1f)
            {
                duration = fadeInDuration;
            }

            StateRX.Value = FadeLoaderState.Animating;
            canvasGroup.DOKill();

            // The target is activated even when fading to 0, so it stays active after
            // FadeToAsync(0f).
            targetObject.SetActive(true);
            await canvasGroup.DOFade(alpha, duration).SetEase(fadeInEase);

            StateRX.Value = FadeLoaderState.Shown;
        }

        protected override async UniTask AnimateShowAsync(bool instant = false, float delay = 0f)
        {
            canvasGroup.DOKill();

            targetObject.SetActive(true);

            if (instant)
            {
                // An instant show sets alpha directly and skips the Animating state.
                canvasGroup.alpha = 1f;
            }
            else
            {
                StateRX.Value = FadeLoaderState.Animating;
                // SetDelay holds the tween for delay seconds before alpha starts changing.
                await canvasGroup.DOFade(1f, fadeInDuration).SetDelay(delay).SetEase(fadeInEase);
            }

            StateRX.Value = FadeLoaderState.Shown;
        }

        protected override async UniTask AnimateHideAsync(bool instant = false, float delay = 0f)
        {
            canvasGroup.DOKill();

            if (instant)
            {
                // An instant hide zeroes alpha and deactivates the target without passing through
                // Animating.
                canvasGroup.alpha = 0f;
            }
            else
            {
                StateRX.Value = FadeLoaderState.Animating;
                await canvasGroup.DOFade(0f, fadeOutDuration).SetDelay(delay).SetEase(fadeOutEase);
            }

            targetObject.SetActive(false);
            StateRX.Value = FadeLoaderState.Shown;
        }

        public void KillFade()
        {
            canvasGroup.DOKill();
        }
    }
}
