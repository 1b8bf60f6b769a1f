/*
 * Links DOTween tweens to RSG promises: the promise resolves when the tween completes, or when it
 * is killed first, so waiting code is released either way. The overload without a promise creates
 * one and returns it.
 */
using UnityEngine;
using DG.Tweening;
using RSG;


namespace Syvovo.Utils
{
    public static class DOTweenPromiseExtension
    {
        public static T ResolvePromiseOnComplete<T>(this T tween, Promise promise) where T : Tween
        {
            tween.OnComplete(() => promise.Resolve());

            tween.OnKill(() =>
           {
               if (promise.CurState == PromiseState.Pending)
                   promise.Resolve();
           });

            return tween;
        }

        public static IPromise ResolvePromiseOnComplete<T>(this T tween) where T : Tween
        {
            Promise promise = new Promise();

            tween.ResolvePromiseOnComplete(promise);

            return promise;
        }
    }
}
