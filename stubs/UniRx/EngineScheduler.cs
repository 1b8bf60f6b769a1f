// Stand-in for UniRx's main-thread scheduler (UniRx.Scheduler.MainThread): a System.Reactive IScheduler on engine time, run each frame.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Time is the engine's (Time.time, or Time.unscaledTime when ignoring time scale); due work runs from
    /// EngineLoop.Update on the main thread, so Rx time operators tick with the frames.
    /// </summary>
    internal sealed class EngineScheduler : IScheduler
    {
        public static readonly EngineScheduler MainThread = new EngineScheduler(false);
        public static readonly EngineScheduler MainThreadIgnoreTimeScale = new EngineScheduler(true);

        private static readonly DateTimeOffset Origin = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        private readonly bool ignoreTimeScale;
        private readonly object gate = new object();
        private readonly List<Item> items = new List<Item>();
        private long sequence;

        private EngineScheduler(bool ignoreTimeScale)
        {
            this.ignoreTimeScale = ignoreTimeScale;
            EngineLoop.Update += Tick;
            EngineLoop.Resetting += () =>
            {
                lock (gate) items.Clear();
            };
        }

        /// <summary>Engine time rounded to the millisecond, so float drift does not push work a frame late.</summary>
        private double Seconds => Math.Round(ignoreTimeScale ? Time.unscaledTime : Time.time, 3);

        public DateTimeOffset Now => Origin + TimeSpan.FromSeconds(Seconds);

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
            => Schedule(state, TimeSpan.Zero, action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
            => Schedule(state, dueTime - Now, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var item = new Item(Seconds + Math.Max(0, dueTime.TotalSeconds), () => action(this, state));
            lock (gate)
            {
                item.Sequence = sequence++;
                items.Add(item);
            }
            return item;
        }

        /// <summary>Runs, in due order, the work that was due and queued before this frame's pass began.</summary>
        private void Tick()
        {
            List<Item> due;
            var now = Seconds + 1e-4;
            lock (gate)
            {
                if (items.Count == 0) return;
                due = items.FindAll(i => i.DueSeconds <= now);
                if (due.Count == 0) return;
                items.RemoveAll(i => i.DueSeconds <= now);
            }
            due.Sort((a, b) => a.DueSeconds != b.DueSeconds ? a.DueSeconds.CompareTo(b.DueSeconds) : a.Sequence.CompareTo(b.Sequence));
            foreach (var item in due) item.Run();
        }

        private sealed class Item : IDisposable
        {
            private readonly Func<IDisposable> work;
            private readonly SingleAssignmentDisposable result = new SingleAssignmentDisposable();
            private bool disposed;

            public Item(double dueSeconds, Func<IDisposable> work)
            {
                DueSeconds = dueSeconds;
                this.work = work;
            }

            public double DueSeconds { get; }
            public long Sequence { get; set; }

            public void Run()
            {
                if (disposed) return;
                try
                {
                    result.Disposable = work() ?? System.Reactive.Disposables.Disposable.Empty;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            public void Dispose()
            {
                disposed = true;
                result.Dispose();
            }
        }
    }
}
