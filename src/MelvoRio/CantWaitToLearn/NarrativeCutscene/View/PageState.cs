namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.View
{
    public enum PageState {
        None, // Not animated yet
        /// <summary>
        /// While Animating, the page is between Visible and Hidden; other requests may need to wait
        /// until it settles.
        /// </summary>
        Animating, // Currently animating to or from Visible/Hidden other state
        Hidden, // Is hidden, some things are hidden so once can keep playing the video if needed.
        Visible,
    }
}
