/*
 * Event payload carrying the age, year of birth and gender entered when onboarding finishes.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Events
{
    public class LearnerCompletedOnboardingEvent : AbstractEvent, IExperienceApiEvent
    {
        public int Age { get; set; }
        public int YearOfBirth { get; set; }
        public string Gender { get; set; }
    }
}
