/*
 * Event that carries whether feedback reports success, plus optional completion and cancellation
 * callbacks.
 */
using System;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Events
{
    public class FeedbackEvent : AbstractEvent
    {
        public bool Success;
        public Action OnCompleted;
        public Action OnCancelled;

        public FeedbackEvent(bool success, Action onCompleted = null, Action onCancelled = null)
        {
            Success = success;
            OnCompleted = onCompleted;
            OnCancelled = onCancelled;
        }

        /// <summary>
        /// The copy keeps Success but has neither callback.
        /// </summary>
        public override AbstractEvent Clone()
        {
            return new FeedbackEvent(Success, null, null);
        }
    }
}
