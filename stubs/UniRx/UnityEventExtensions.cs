// Stand-in for UniRx's UnityEvent and uGUI extensions (UniRx): UnityEvent.AsObservable, Button.OnClickAsObservable, Toggle.OnValueChangedAsObservable.
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class UnityEventExtensions
    {
        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent)
        {
            return Rx.Create<Unit>(observer =>
            {
                UnityAction handler = () => observer.OnNext(Unit.Default);
                unityEvent.AddListener(handler);
                return System.Reactive.Disposables.Disposable.Create(() => unityEvent.RemoveListener(handler));
            });
        }

        public static IObservable<T> AsObservable<T>(this UnityEvent<T> unityEvent)
        {
            return Rx.Create<T>(observer =>
            {
                UnityAction<T> handler = observer.OnNext;
                unityEvent.AddListener(handler);
                return System.Reactive.Disposables.Disposable.Create(() => unityEvent.RemoveListener(handler));
            });
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) => button.onClick.AsObservable();

        /// <summary>The toggle's current state first, then each change.</summary>
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle)
            => Rx.Defer(() => Rx.StartWith(toggle.onValueChanged.AsObservable(), toggle.isOn));
    }
}
