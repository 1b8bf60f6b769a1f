/*
 * Choice between automatic and manual navigation, with Auto as the zero default.
 */
namespace UnityEngine.UI.Extensions
{
    public enum NavigationMode
    {
        Auto,
        Manual,
    }
}
