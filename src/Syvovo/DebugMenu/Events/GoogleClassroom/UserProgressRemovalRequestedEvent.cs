using Syvovo.Events;

namespace Syvovo.DebugMenu.Events.GoogleClassroom
{
    /// <summary>
    ///     Class UserProgressRemovalRequestedEvent.
    /// </summary>
    /// <seealso cref="Syvovo.Events.AbstractEvent" />
    public class UserProgressRemovalRequestedEvent : AbstractEvent
    {
    }
}
