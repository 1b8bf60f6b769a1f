namespace MelvoRio.CantWaitToLearn.Service.Base
{
    public enum NavigationMenuStyle
    {
        /// <summary>
        /// The navigation bar is shown; Invisible hides its canvas.
        /// </summary>
        None,
        Invisible,
    }
}
