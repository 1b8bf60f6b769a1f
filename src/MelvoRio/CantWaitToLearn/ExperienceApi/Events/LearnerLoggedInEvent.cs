/*
 * Event payload recording only the moment the learner logged in.
 */
using System;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerLoggedInEvent : AbstractEvent, IExperienceApiEvent
    {
        public DateTime At { get; set; }
    }
}
