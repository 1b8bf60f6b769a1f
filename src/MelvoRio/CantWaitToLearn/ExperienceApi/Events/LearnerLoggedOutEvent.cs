/*
 * Event payload recording only the moment the learner logged out.
 */
using System;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerLoggedOutEvent : AbstractEvent, IExperienceApiEvent
    {
        public DateTime At { get; set; }
    }
}
