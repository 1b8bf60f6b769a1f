// Stand-in for UniTask's player-loop hooks (Cysharp.Threading.Tasks): per-frame work run from UnityEngine.EngineLoop's events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Runs registered steps at a frame hook until each returns false.</summary>
    internal static class PlayerLoopRunner
    {
        private static readonly object gate = new object();
        private static readonly List<Func<bool>>[] pending = { new List<Func<bool>>(), new List<Func<bool>>(), new List<Func<bool>>(), new List<Func<bool>>() };
        private static readonly List<Func<bool>>[] running = { new List<Func<bool>>(), new List<Func<bool>>(), new List<Func<bool>>(), new List<Func<bool>>() };

        static PlayerLoopRunner()
        {
            EngineLoop.EarlyUpdate += () => Run(0);
            EngineLoop.Update += () => Run(1);
            EngineLoop.LateUpdate += () => Run(2);
            EngineLoop.EndOfFrame += () => Run(3);
            EngineLoop.Resetting += Clear;
        }

        /// <summary>Adds a step; it first runs at the next pass of its hook. Return false to stop.</summary>
        public static void Add(PlayerLoopTiming timing, Func<bool> step)
        {
            var slot = Slot(timing);
            lock (gate) pending[slot].Add(step);
        }

        /// <summary>
        /// The sixteen timings collapse onto four hooks: FixedUpdate and PreUpdate run with Update,
        /// and Initialization and TimeUpdate run with EarlyUpdate. UniTask runs each timing at its
        /// own player-loop stage, with FixedUpdate inside the physics step.
        /// </summary>
        private static int Slot(PlayerLoopTiming timing)
        {
            switch (timing)
            {
                case PlayerLoopTiming.Initialization:
                case PlayerLoopTiming.LastInitialization:
                case PlayerLoopTiming.EarlyUpdate:
                case PlayerLoopTiming.LastEarlyUpdate:
                case PlayerLoopTiming.TimeUpdate:
                case PlayerLoopTiming.LastTimeUpdate:
                    return 0;
                case PlayerLoopTiming.PreLateUpdate:
                case PlayerLoopTiming.LastPreLateUpdate:
                case PlayerLoopTiming.PostLateUpdate:
                    return 2;
                case PlayerLoopTiming.LastPostLateUpdate:
                    return 3;
                default:
                    return 1;
            }
        }

        private static void Run(int slot)
        {
            var list = running[slot];
            lock (gate)
            {
                list.AddRange(pending[slot]);
                pending[slot].Clear();
            }
            if (list.Count == 0) return;
            var keep = new List<Func<bool>>();
            foreach (var step in list)
            {
                bool again;
                try
                {
                    again = step();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    again = false;
                }
                if (again) keep.Add(step);
            }
            list.Clear();
            lock (gate) pending[slot].InsertRange(0, keep);
        }

        private static void Clear()
        {
            lock (gate)
            {
                for (var i = 0; i < pending.Length; i++)
                {
                    pending[i].Clear();
                    running[i].Clear();
                }
            }
        }
    }
}
