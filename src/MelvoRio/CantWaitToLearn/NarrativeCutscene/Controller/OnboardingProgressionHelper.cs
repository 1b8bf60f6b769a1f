namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Controller
{
    public static class OnboardingProgressionHelper
    {
        // Triggers the cutscene when given to UpdateCutscenes, if cutscene is not played before
        public const string IntroductionOnboardingAtHandOff = "cutscene-onboarding-000";

        // Triggers the cutscene when given to UpdateCutscenes, if cutscene is not played before
        public const string IntroductionOnboardingComplete = "cutscene-onboarding-001";

        // Triggers the cutscene when given to UpdateCutscenes, if cutscene is not played before
        public const string GameworldOnboardingComplete = "cutscene-onboarding-002";
    }
}
