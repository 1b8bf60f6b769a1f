/*
 * Payload-free event that the celebration view dispatches when its close button is pressed.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Celebration
{
    public class CelebrationClosedEvent : AbstractEvent
    {
    }
}
