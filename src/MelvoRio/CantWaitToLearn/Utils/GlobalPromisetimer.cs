/*
 * Wraps an RSG PromiseTimer in a MonoBehaviour so that waits created through the IPromiseTimer
 * interface advance with Unity's frame time. Every call forwards to the single inner timer.
 */
using RSG;
using System;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public class GlobalPromisetimer : MonoBehaviour, IPromiseTimer
    {
        protected PromiseTimer promiseTimer = new PromiseTimer();

        /// <summary>
        /// Unity calls this each frame, and feeding Time.deltaTime in here is what lets pending
        /// WaitFor, WaitUntil and WaitWhile promises progress; while the component is disabled,
        /// only a direct Update(float) call advances them.
        /// </summary>
        protected void Update()
        {
            Update(Time.deltaTime);
        }

        public IPromise WaitFor(float seconds)
        {
            return promiseTimer.WaitFor(seconds);
        }

        public IPromise WaitUntil(Func<TimeData, bool> predicate)
        {
            return promiseTimer.WaitUntil(predicate);
        }

        public IPromise WaitWhile(Func<TimeData, bool> predicate)
        {
            return promiseTimer.WaitWhile(predicate);
        }

        public void Update(float deltaTime)
        {
            promiseTimer.Update(deltaTime);
        }

        public bool Cancel(IPromise promise)
        {
            return promiseTimer.Cancel(promise);
        }
    }
}
