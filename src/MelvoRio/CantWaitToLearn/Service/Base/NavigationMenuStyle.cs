namespace MelvoRio.CantWaitToLearn.Service.Base
{
    public enum NavigationMenuStyle
    {
        /// <summary>
        /// Only None exists.
        /// </summary>
        None,
    }
}
