/*
 * Event payload identifying a completed lesson by lesson id and type, together with its building
 * and grade ids.
 */
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerCompletedLessonEvent : AbstractEvent, IExperienceApiEvent
    {
        public string LessonId { get; set; }
        public string LessonType { get; set; }
        public string BuildingId { get; set; }
        public string GradeId { get; set; }
    }
}
