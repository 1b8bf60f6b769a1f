/*
 * How movement past the bounds is treated: unrestricted, elastic or clamped.
 */
namespace UnityEngine.UI.Extensions
{
    public enum MovementType
    {
        Unrestricted,
        Elastic,
        Clamped,
    }
}
