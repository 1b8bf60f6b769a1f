/*
 * Event payload for entering a bubble, carrying its id, type, prior completion flag and lesson,
 * with no duration.
 */
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerStartedBubbleEvent : AbstractEvent, IExperienceApiEvent
    {
        public string BubbleId { get; set; }
        public string BubbleType { get; set; }
        public bool PreviouslyCompleted { get; set; }
        public Lesson Lesson { get; set; }
    }
}
