namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Model
{
    /// <summary>
    /// The typ of narrative cutscene that can be shown
    /// </summary>
    public enum NarrativeCutsceneType
    {
        /// <summary>
        /// Default is 0, so an unset value is a normal cutscene.
        /// </summary>
        Default = 0,
        Onboarding = 1
    }
}
