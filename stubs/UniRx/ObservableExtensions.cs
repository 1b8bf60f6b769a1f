// Stand-in for UniRx's Subscribe overloads and AddTo (UniRx.ObservableExtensions, DisposableExtensions).
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Files that also import System get System.Reactive's System.ObservableExtensions.Subscribe, which does the same.
    /// The trailing optional parameter makes that one the better overload there, so the call is not ambiguous.
    /// </summary>
    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError = null, Action onCompleted = null, bool _ = false)
            => source.Subscribe(System.Reactive.Observer.Create(onNext, onError ?? Rethrow, onCompleted ?? Nothing));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted, bool _ = false)
            => source.Subscribe(System.Reactive.Observer.Create(onNext, Rethrow, onCompleted));

        private static void Rethrow(Exception error) => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();

        private static void Nothing()
        {
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>Disposed when the GameObject is destroyed (at once if it already is), active or not.</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.AddDisposableOnDestroy(disposable);
            // The trigger of an object that is not active has not woken, and gets no OnDestroy if it never does:
            // its destruction is looked for at the start of each frame, before any timer ticks, until it wakes.
            if (!trigger.awoken)
                PlayerLoopRunner.Add(PlayerLoopTiming.EarlyUpdate, () =>
                {
                    if (gameObject == null) disposable.Dispose();
                    else if (!trigger.awoken) return true;
                    return false;
                });
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null)
            {
                disposable.Dispose();
                return disposable;
            }
            return AddTo(disposable, component.gameObject);
        }
    }
}
