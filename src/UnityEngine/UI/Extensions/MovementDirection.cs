/*
 * Four movement directions: left, right, up and down, with Left as zero.
 */
namespace UnityEngine.UI.Extensions {
    public enum MovementDirection {
        Left,
        Right,
        Up,
        Down,
    }
}
