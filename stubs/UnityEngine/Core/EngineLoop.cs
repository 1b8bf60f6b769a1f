// Stand-in for the engine's player loop (UnityEngine): the one frame loop of the headless engine.
// The host and the tests call Init once, then Step/Run/RunUntil; the library stand-ins hook the events.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Runs first in each frame, after Time advanced and posted continuations ran.</summary>
        public static event Action EarlyUpdate;
        /// <summary>MonoBehaviour Update time: behaviours' Update, then this (UniTask/UniRx/DOTween).</summary>
        public static event Action Update;
        /// <summary>After MonoBehaviour LateUpdate.</summary>
        public static event Action LateUpdate;
        /// <summary>End of frame, before destroyed objects go.</summary>
        public static event Action EndOfFrame;
        /// <summary>Engine parts (behaviours, coroutines, scenes) plug their per-frame work in here.</summary>
        internal static event Action BehaviourStart, BehaviourUpdate, BehaviourLateUpdate, BehaviourEndOfFrame, FrameCleanup;
        /// <summary>Clears all engine state (objects, scenes, time): for a new test or run.</summary>
        public static event Action Resetting;

        public static MainLoopSynchronizationContext Context { get; private set; }
        public static int MainThreadId { get; private set; }
        public static float DefaultDeltaTime = 1f / 60f;

        /// <summary>Makes the calling thread the engine's main thread and installs the loop's synchronization context.</summary>
        public static void Init()
        {
            Context ??= new MainLoopSynchronizationContext();
            MainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
            World.Hook();
        }

        public static void Reset()
        {
            Init();
            Resetting?.Invoke();
            Context.Clear();
        }

        public static void Step() => Step(DefaultDeltaTime);

        public static void Step(float deltaTime)
        {
            if (SynchronizationContext.Current != Context) Init();
            Time.Advance(deltaTime);
            Context.Drain();
            EarlyUpdate?.Invoke();
            BehaviourStart?.Invoke();
            BehaviourUpdate?.Invoke();
            Update?.Invoke();
            Context.Drain();
            BehaviourLateUpdate?.Invoke();
            LateUpdate?.Invoke();
            BehaviourEndOfFrame?.Invoke();
            EndOfFrame?.Invoke();
            FrameCleanup?.Invoke();
            Context.Drain();
        }

        public static void Run(int frames)
        {
            for (var i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs frames until the condition holds; false if it still fails after maxFrames.
        /// Waits briefly between frames while work from other threads (HTTP, files) is pending.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
                Context.WaitForWork(TimeSpan.FromMilliseconds(1));
            }
            return condition();
        }
    }

    /// <summary>Continuations posted here run on the main thread during the frame loop.</summary>
    public sealed class MainLoopSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private readonly SemaphoreSlim signal = new SemaphoreSlim(0);

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Enqueue((d, state));
            signal.Release();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == EngineLoop.MainThreadId) d(state);
            else
            {
                using var done = new ManualResetEventSlim();
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was posted, including what those callbacks post, up to a bound.</summary>
        public void Drain()
        {
            for (var n = 0; n < 100000 && queue.TryDequeue(out var item); n++)
            {
                try
                {
                    item.Item1(item.Item2);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void WaitForWork(TimeSpan timeout)
        {
            if (queue.IsEmpty) signal.Wait(timeout);
        }

        internal void Clear()
        {
            while (queue.TryDequeue(out _)) { }
        }
    }
}
