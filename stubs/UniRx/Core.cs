// Stand-in for UniRx core types (UniRx): Unit, ISubject/Subject, Pair and the disposables; subjects hand on to System.Reactive.
using System;
using System.Collections.Generic;

namespace UniRx
{
    [Serializable]
    public readonly struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();

        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
        public static bool operator ==(Unit first, Unit second) => true;
        public static bool operator !=(Unit first, Unit second) => false;
    }

    public interface ISubject<TSource, TResult> : IObserver<TSource>, IObservable<TResult>
    {
    }

    public interface ISubject<T> : ISubject<T, T>
    {
    }

    public sealed class Subject<T> : ISubject<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    public readonly struct Pair<T> : IEquatable<Pair<T>>
    {
        public Pair(T previous, T current)
        {
            Previous = previous;
            Current = current;
        }

        public T Previous { get; }
        public T Current { get; }

        public bool Equals(Pair<T> other) => EqualityComparer<T>.Default.Equals(Previous, other.Previous) && EqualityComparer<T>.Default.Equals(Current, other.Current);
        public override bool Equals(object obj) => obj is Pair<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Previous, Current);
        public override string ToString() => $"({Previous}, {Current})";
    }

    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();

        public int Count => inner.Count;
        public bool IsReadOnly => false;

        public void Add(IDisposable item) => inner.Add(item);
        public bool Remove(IDisposable item) => inner.Remove(item);
        public void Clear() => inner.Clear();
        public bool Contains(IDisposable item) => inner.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
        public void Dispose() => inner.Dispose();
        public IEnumerator<IDisposable> GetEnumerator() => inner.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class SerialDisposable : IDisposable
    {
        private readonly System.Reactive.Disposables.SerialDisposable inner = new System.Reactive.Disposables.SerialDisposable();

        /// <summary>Setting a new one disposes the previous one.</summary>
        public IDisposable Disposable
        {
            get => inner.Disposable;
            set => inner.Disposable = value;
        }

        public void Dispose() => inner.Dispose();
    }
}
