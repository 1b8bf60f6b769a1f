namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.Model
{
    /// <summary>
    /// The screen position on which a hero (character) is to be shown
    /// </summary>
    public enum NarrativeHeroScreenPosition
    {
        /// <summary>
        /// Values are fixed so serialized positions stay stable.
        /// </summary>
        Left = 0,
        Right = 1
    }
}
