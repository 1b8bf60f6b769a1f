// Stand-in for RSG promises (C-Sharp-Promise): PromiseTimer, waits resolved from the owner's Update(deltaTime).
using System;
using System.Collections.Generic;

namespace RSG
{
    public struct TimeData
    {
        public float elapsedTime;
        public float deltaTime;
        public int elapsedUpdates;
    }

    public interface IPromiseTimer
    {
        IPromise WaitFor(float seconds);
        IPromise WaitUntil(Func<TimeData, bool> predicate);
        IPromise WaitWhile(Func<TimeData, bool> predicate);
        void Update(float deltaTime);
        bool Cancel(IPromise promise);
    }

    public class PromiseTimer : IPromiseTimer
    {
        private sealed class Wait
        {
            public Func<TimeData, bool> predicate;
            public Promise promise;
            public TimeData timeData;
        }

        private readonly List<Wait> waits = new List<Wait>();

        public IPromise WaitFor(float seconds) => WaitUntil(t => t.elapsedTime >= seconds);

        public IPromise WaitWhile(Func<TimeData, bool> predicate) => WaitUntil(t => !predicate(t));

        /// <summary>Resolves on the first Update in which the predicate holds (time counted from this call).</summary>
        public IPromise WaitUntil(Func<TimeData, bool> predicate)
        {
            var promise = new Promise();
            waits.Add(new Wait { predicate = predicate, promise = promise });
            return promise;
        }

        public bool Cancel(IPromise promise)
        {
            var index = waits.FindIndex(w => w.promise == promise);
            if (index < 0) return false;
            var wait = waits[index];
            waits.RemoveAt(index);
            wait.promise.Reject(new PromiseCancelledException("Promise was cancelled by user."));
            return true;
        }

        public void Update(float deltaTime)
        {
            foreach (var wait in waits.ToArray())
            {
                if (!waits.Contains(wait)) continue;
                wait.timeData.deltaTime = deltaTime;
                wait.timeData.elapsedTime += deltaTime;
                wait.timeData.elapsedUpdates++;
                bool done;
                try
                {
                    done = wait.predicate(wait.timeData);
                }
                catch (Exception ex)
                {
                    waits.Remove(wait);
                    wait.promise.Reject(ex);
                    continue;
                }
                if (!done) continue;
                waits.Remove(wait);
                wait.promise.Resolve();
            }
        }
    }
}
