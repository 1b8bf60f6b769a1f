/*
 * Event payload for finishing a bubble, with its id and type, success, mistakes made, prior
 * completion, lesson and play duration, but no interaction fields.
 */
using System;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerCompletedBubbleEvent : AbstractEvent , IExperienceApiEvent
    {
        public string BubbleId { get; set; }
        public string BubbleType { get; set; }
        public bool IsSuccess { get; set; }
        public int MistakesMade { get; set; }
        public bool PreviouslyCompleted { get; set; }
        public Lesson Lesson { get; set; }
        public TimeSpan PlayDuration { get; set; }
    }
}
