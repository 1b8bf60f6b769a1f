/*
 * Event payload naming the learner's GUID, the programme and the grade started, with a flag for
 * the initial starting grade.
 */
using System;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerStartedGradeEvent : AbstractEvent, IExperienceApiEvent
    {
        public Guid PlayerGuid { get; set; }
        public CantWaitToLearn.Programme.Model.Programme Programme { get; set; }
        public string GradeId { get; set; }
        public bool IsInitialStartingGrade { get; set; }
    }
}
