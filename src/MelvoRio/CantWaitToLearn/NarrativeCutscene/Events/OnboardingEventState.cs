/*
 * Marks an onboarding event as Started, which is 0, or Completed.
 */
namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Events
{
    public enum OnboardingEventState
    {
        Started,
        Completed
    }
}
