namespace MelvoRio.CantWaitToLearn.Service.Base
{
    public enum NavigationMenuStyle
    {
        /// <summary>
        /// The navigation bar is left as it is; Invisible hides its canvas.
        /// </summary>
        None,
        Invisible,
    }
}
