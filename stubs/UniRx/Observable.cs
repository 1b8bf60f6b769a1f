// Stand-in for UniRx's Observable (UniRx): sources and operators handed on to System.Reactive; time and frames are the engine's.
using System;
using Cysharp.Threading.Tasks;
using UniRx.Triggers;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // ---- sources ----

        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, EngineScheduler.MainThread);

        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, EngineScheduler.MainThread);

        /// <summary>Emits a running count once per frame, from the next frame's update on.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return Rx.Create<long>(observer =>
            {
                var disposed = false;
                long count = 0;
                var startFrame = Time.frameCount;
                PlayerLoopRunner.Add(PlayerLoopTiming.Update, () =>
                {
                    if (disposed) return false;
                    if (Time.frameCount == startFrame) return true;
                    observer.OnNext(count++);
                    return !disposed;
                });
                return System.Reactive.Disposables.Disposable.Create(() => disposed = true);
            });
        }

        /// <summary>Emits 0 and completes once the given number of frames has passed.</summary>
        public static IObservable<long> TimerFrame(int dueTimeFrameCount)
        {
            return Rx.Create<long>(observer =>
            {
                var disposed = false;
                var startFrame = Time.frameCount;
                PlayerLoopRunner.Add(PlayerLoopTiming.Update, () =>
                {
                    if (disposed) return false;
                    if (Time.frameCount - startFrame < dueTimeFrameCount) return true;
                    observer.OnNext(0L);
                    observer.OnCompleted();
                    return false;
                });
                return System.Reactive.Disposables.Disposable.Create(() => disposed = true);
            });
        }

        public static IObservable<Unit> NextFrame() => Rx.Select(TimerFrame(1), _ => Unit.Default);

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(sources);

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            var all = new IObservable<T>[seconds.Length + 1];
            all[0] = first;
            Array.Copy(seconds, 0, all, 1, seconds.Length);
            return Rx.Merge(all);
        }

        // ---- operators ----

        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => Rx.AsObservable(source);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);

        /// <summary>The first value, then completes; errors if the source completes empty.</summary>
        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.FirstAsync(source, predicate);

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, EngineScheduler.MainThread);

        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Throttle(source, dueTime, EngineScheduler.MainThread);

        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source)
            => Rx.Select(Rx.Where(Rx.Buffer(source, 2, 1), b => b.Count == 2), b => new Pair<T>(b[0], b[1]));

        /// <summary>Each notification is passed on after the given number of frames.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount)
        {
            // A negative frameCount is accepted here and acts like zero, so each notification is
            // passed on the first time its update callback runs. UniRx instead throws
            // ArgumentOutOfRangeException for a negative count.
            return Rx.Create<T>(observer =>
            {
                var disposed = false;
                void Later(Action action)
                {
                    var startFrame = Time.frameCount;
                    PlayerLoopRunner.Add(PlayerLoopTiming.Update, () =>
                    {
                        if (disposed) return false;
                        if (Time.frameCount - startFrame < frameCount) return true;
                        action();
                        return false;
                    });
                }
                var subscription = source.Subscribe(Observer<T>(
                    value => Later(() => observer.OnNext(value)),
                    error => Later(() => observer.OnError(error)),
                    () => Later(observer.OnCompleted)));
                return new System.Reactive.Disposables.CompositeDisposable(subscription, System.Reactive.Disposables.Disposable.Create(() => disposed = true));
            });
        }

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target) => Rx.TakeUntil(source, target.OnDestroyAsObservable());

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, GameObject target) => Rx.TakeUntil(source, target.OnDestroyAsObservable());

        /// <summary>Awaiting an observable gives its last value once it completes.</summary>
        public static System.Reactive.Subjects.AsyncSubject<T> GetAwaiter<T>(this IObservable<T> source) => Rx.GetAwaiter(source);

        /// <summary>Emits the operation once it is done (checked each frame), then completes.</summary>
        public static IObservable<AsyncOperation> AsAsyncOperationObservable(this AsyncOperation asyncOperation, IProgress<float> progress = null)
        {
            return Rx.Create<AsyncOperation>(observer =>
            {
                var disposed = false;
                bool Check()
                {
                    if (disposed) return false;
                    progress?.Report(asyncOperation.progress);
                    if (!asyncOperation.isDone) return true;
                    observer.OnNext(asyncOperation);
                    observer.OnCompleted();
                    return false;
                }
                if (Check()) PlayerLoopRunner.Add(PlayerLoopTiming.Update, Check);
                return System.Reactive.Disposables.Disposable.Create(() => disposed = true);
            });
        }

        private static IObserver<T> Observer<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted)
            => System.Reactive.Observer.Create(onNext, onError, onCompleted);
    }
}
