/*
 * Event payload for one answer to an interaction inside a bubble. It carries identifiers and
 * types, success, mistake count, whether the item was already completed, the lesson and the play
 * duration.
 */
using System;
using System.Collections.Generic;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerAnsweredInteractionEvent : AbstractEvent, IExperienceApiEvent
    {
        public string AnalyticsId { get; set; }
        public string BubbleId { get; set; }
        public string BubbleType { get; set; }
        public string InteractionId { get; set; }

        public string InteractionType { get; set; }
        public string InteractionCode { get; set; }
        public bool IsSuccess { get; set; }
        public int MistakesMade { get; set; }
        public bool PreviouslyCompleted { get; set; }
        public Lesson Lesson { get; set; }
        public TimeSpan PlayDuration { get; set; }

        /// <summary>
        /// Starts empty rather than null, so senders can add extra keys directly.
        /// </summary>
        public Dictionary<string, object> AdditionalAnalyticsData { get; set; } = new Dictionary<string, object>();
    }
}
