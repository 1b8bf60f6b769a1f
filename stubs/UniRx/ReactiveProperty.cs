// Stand-in for UniRx ReactiveProperty (UniRx): a value whose changes are pushed; subscribers get the current value first.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    public interface IReactiveProperty<T> : IObservable<T>
    {
        T Value { get; set; }
    }

    /// <summary>Only Value is public state, so Newtonsoft (de)serialises it as {"Value": ...}.</summary>
    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        private readonly BehaviorSubject<T> subject;
        private T value;

        public ReactiveProperty()
            : this(default(T))
        {
            HasValue = false;
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
            subject = new BehaviorSubject<T>(initialValue);
            HasValue = true;
        }

        /// <summary>True once a value was given, by the constructor or the setter.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasValue { get; private set; }

        public T Value
        {
            get => value;
            set
            {
                var had = HasValue;
                HasValue = true;
                if (had && EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                if (!subject.IsDisposed) subject.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (subject.IsDisposed)
            {
                observer.OnCompleted();
                return System.Reactive.Disposables.Disposable.Empty;
            }
            return subject.Subscribe(observer);
        }

        public void Dispose()
        {
            if (subject.IsDisposed) return;
            subject.OnCompleted();
            subject.Dispose();
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }
}
