/*
 * Names the four swipe directions, with Left at 0.
 */
namespace MelvoRio.CantWaitToLearn.Interactions.Shared.SwipeRecognizer
{
    public enum SwipeDirection
    {
        Left,
        Right,
        Up,
        Down
    }
}
