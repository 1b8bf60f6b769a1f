// Stand-in for UniRx.Triggers: small trigger MonoBehaviours added to a GameObject that turn its engine messages into observables.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        private Subject<Unit> onDestroy;
        private bool destroyed;

        public IObservable<Unit> OnDestroyAsObservable()
        {
            if (destroyed || this == null) return System.Reactive.Linq.Observable.Return(Unit.Default);
            return onDestroy ??= new Subject<Unit>();
        }

        protected virtual void OnDestroy()
        {
            destroyed = true;
            onDestroy?.OnNext(Unit.Default);
            onDestroy?.OnCompleted();
            RaiseOnCompletedOnDestroy();
        }

        protected abstract void RaiseOnCompletedOnDestroy();
    }

    public class ObservableDestroyTrigger : ObservableTriggerBase
    {
        // Not serialized, as in UniRx: a copy made by Instantiate starts without the original's disposables.
        [NonSerialized] private List<IDisposable> disposables;
        private bool isDestroyed;

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (isDestroyed)
            {
                disposable.Dispose();
                return;
            }
            (disposables ??= new List<IDisposable>()).Add(disposable);
        }

        /// <summary>
        /// UniRx disposes the registered disposables before pushing the destroy notice. This stub
        /// pushes the notice through the base class first and disposes them afterwards, so
        /// subscribers to OnDestroyAsObservable run while those disposables are still live.
        /// </summary>
        protected override void OnDestroy()
        {
            if (isDestroyed) return;
            isDestroyed = true;
            base.OnDestroy();
            if (disposables == null) return;
            foreach (var disposable in disposables) disposable.Dispose();
            disposables = null;
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
        }
    }

    public class ObservablePointerClickTrigger : ObservableTriggerBase, IPointerClickHandler
    {
        private Subject<PointerEventData> onPointerClick;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => onPointerClick?.OnNext(eventData);

        public IObservable<PointerEventData> OnPointerClickAsObservable() => onPointerClick ??= new Subject<PointerEventData>();

        protected override void RaiseOnCompletedOnDestroy() => onPointerClick?.OnCompleted();
    }

    public class ObservablePointerDownTrigger : ObservableTriggerBase, IPointerDownHandler
    {
        private Subject<PointerEventData> onPointerDown;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => onPointerDown?.OnNext(eventData);

        public IObservable<PointerEventData> OnPointerDownAsObservable() => onPointerDown ??= new Subject<PointerEventData>();

        protected override void RaiseOnCompletedOnDestroy() => onPointerDown?.OnCompleted();
    }

    public class ObservablePointerUpTrigger : ObservableTriggerBase, IPointerUpHandler
    {
        private Subject<PointerEventData> onPointerUp;

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) => onPointerUp?.OnNext(eventData);

        public IObservable<PointerEventData> OnPointerUpAsObservable() => onPointerUp ??= new Subject<PointerEventData>();

        protected override void RaiseOnCompletedOnDestroy() => onPointerUp?.OnCompleted();
    }

    public class ObservablePointerExitTrigger : ObservableTriggerBase, IPointerExitHandler
    {
        private Subject<PointerEventData> onPointerExit;

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => onPointerExit?.OnNext(eventData);

        public IObservable<PointerEventData> OnPointerExitAsObservable() => onPointerExit ??= new Subject<PointerEventData>();

        protected override void RaiseOnCompletedOnDestroy() => onPointerExit?.OnCompleted();
    }

    public static class ObservableTriggerExtensions
    {
        private static T GetOrAdd<T>(GameObject gameObject) where T : Component
        {
            var trigger = gameObject.GetComponent<T>();
            return trigger != null ? trigger : gameObject.AddComponent<T>();
        }

        public static IObservable<Unit> OnDestroyAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return System.Reactive.Linq.Observable.Return(Unit.Default);
            return GetOrAdd<ObservableDestroyTrigger>(gameObject).OnDestroyAsObservable();
        }

        public static IObservable<Unit> OnDestroyAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return System.Reactive.Linq.Observable.Return(Unit.Default);
            return OnDestroyAsObservable(component.gameObject);
        }

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this Component component)
            => component == null ? System.Reactive.Linq.Observable.Empty<PointerEventData>() : GetOrAdd<ObservablePointerClickTrigger>(component.gameObject).OnPointerClickAsObservable();

        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component)
            => component == null ? System.Reactive.Linq.Observable.Empty<PointerEventData>() : GetOrAdd<ObservablePointerDownTrigger>(component.gameObject).OnPointerDownAsObservable();

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component)
            => component == null ? System.Reactive.Linq.Observable.Empty<PointerEventData>() : GetOrAdd<ObservablePointerUpTrigger>(component.gameObject).OnPointerUpAsObservable();

        public static IObservable<PointerEventData> OnPointerExitAsObservable(this Component component)
            => component == null ? System.Reactive.Linq.Observable.Empty<PointerEventData>() : GetOrAdd<ObservablePointerExitTrigger>(component.gameObject).OnPointerExitAsObservable();
    }
}
