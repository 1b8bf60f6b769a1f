// Stand-in for UniTask's factory methods (Cysharp.Threading.Tasks.UniTask): waits counted in engine frames and engine time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = new UniTask(Task.CompletedTask);

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        internal static UniTask FromCanceled(CancellationToken cancellationToken = default) => new UniTask(Task.FromCanceled(Canceled(cancellationToken)));

        private static CancellationToken Canceled(CancellationToken token) => token.IsCancellationRequested ? token : new CancellationToken(true);

        // ---- frame and time waits ----

        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Wait(timing, cancellationToken, () => true);

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => DelayFrame(1, timing, cancellationToken);

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var startFrame = Time.frameCount;
            return Wait(delayTiming, cancellationToken, () => Time.frameCount - startFrame >= delayFrameCount);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        public static UniTask Delay(int millisecondsDelay, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), delayType, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var seconds = (float)delayTimeSpan.TotalSeconds;
            var startFrame = Time.frameCount;
            if (delayType == DelayType.Realtime)
            {
                var start = Time.realtimeSinceStartup;
                return Wait(delayTiming, cancellationToken, () => Time.frameCount != startFrame && Time.realtimeSinceStartup - start + 1e-4f >= seconds);
            }
            var elapsed = 0f;
            return Wait(delayTiming, cancellationToken, () =>
            {
                if (Time.frameCount == startFrame) return false;
                elapsed += delayType == DelayType.UnscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed + 1e-4f >= seconds;
            });
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Wait(timing, cancellationToken, predicate);

        /// <summary>Completes at the first pass of the timing's frame hook where done() holds.</summary>
        internal static UniTask Wait(PlayerLoopTiming timing, CancellationToken cancellationToken, Func<bool> done)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var source = new TaskCompletionSource<bool>();
            var registration = cancellationToken.CanBeCanceled
                ? cancellationToken.Register(() => source.TrySetCanceled(cancellationToken))
                : default;
            PlayerLoopRunner.Add(timing, () =>
            {
                if (source.Task.IsCompleted) return false;
                bool finished;
                try
                {
                    finished = done();
                }
                catch (Exception e)
                {
                    registration.Dispose();
                    source.TrySetException(e);
                    return false;
                }
                if (!finished) return true;
                registration.Dispose();
                source.TrySetResult(true);
                return false;
            });
            return new UniTask(source.Task);
        }

        // ---- combinators ----

        public static UniTask WhenAll(params UniTask[] tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.InnerTask)));

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.InnerTask)));

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) => new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.InnerTask)));

        public static UniTask<T[]> WhenAll<T>(IEnumerable<Task<T>> tasks) => new UniTask<T[]>(Task.WhenAll(tasks));

        /// <summary>Index of the first task to complete.</summary>
        public static async UniTask<int> WhenAny(params UniTask[] tasks)
        {
            var inner = tasks.Select(t => t.InnerTask).ToArray();
            var first = await Task.WhenAny(inner);
            await first;
            return Array.IndexOf(inner, first);
        }

        // ---- threads ----

        public static async UniTask RunOnThreadPool(Action action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Run(action, cancellationToken).ConfigureAwait(configureAwait);
        }

        public static async UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return await Task.Run(func, cancellationToken).ConfigureAwait(configureAwait);
        }

        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default) => new SwitchToMainThreadAwaitable(cancellationToken);

        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() => default;
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        private readonly CancellationToken cancellationToken;

        public SwitchToMainThreadAwaitable(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        public Awaiter GetAwaiter() => new Awaiter(cancellationToken);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly CancellationToken cancellationToken;

            public Awaiter(CancellationToken cancellationToken)
            {
                this.cancellationToken = cancellationToken;
            }

            public bool IsCompleted => Environment.CurrentManagedThreadId == EngineLoop.MainThreadId;

            public void GetResult() => cancellationToken.ThrowIfCancellationRequested();

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation)
            {
                var context = EngineLoop.Context;
                // With no engine context, the continuation runs inline on the calling thread, so
                // the await never reaches the main thread; UniTask always queues it to the
                // main-thread player loop.
                if (context == null) continuation();
                else context.Post(_ => continuation(), null);
            }
        }
    }

    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
        }
    }
}
