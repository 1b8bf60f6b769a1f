/*
 * Event payload for leaving a bubble, carrying its id and type, prior completion, lesson and play
 * duration, without success or mistake fields.
 */
using System;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerExitedBubbleEvent : AbstractEvent, IExperienceApiEvent
    {
        public string BubbleId { get; set; }
        public string BubbleType { get; set; }
        public bool PreviouslyCompleted { get; set; }
        public Lesson Lesson { get; set; }
        public TimeSpan PlayDuration { get; set; }
    }
}
