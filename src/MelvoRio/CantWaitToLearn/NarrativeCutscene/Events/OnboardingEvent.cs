/*
 * Announces that an onboarding cutscene has started or completed. The controller dispatches it,
 * and HideDuringOnboardingComponent toggles objects on its state.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Events
{
    public class OnboardingEvent : AbstractEvent
    {
        public string CutsceneId;
        public OnboardingEventState State;

        public OnboardingEvent(string cutsceneId, OnboardingEventState state)
        {
            CutsceneId = cutsceneId;
            State = state;
        }

        public override AbstractEvent Clone()
        {
            return new OnboardingEvent(CutsceneId, State);
        }
    }
}
