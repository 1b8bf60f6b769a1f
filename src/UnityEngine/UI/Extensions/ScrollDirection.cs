/*
 * Scroll axis, vertical or horizontal; Vertical is the zero default value.
 */
namespace UnityEngine.UI.Extensions
{
    public enum ScrollDirection
    {
        Vertical,
        Horizontal,
    }
}
