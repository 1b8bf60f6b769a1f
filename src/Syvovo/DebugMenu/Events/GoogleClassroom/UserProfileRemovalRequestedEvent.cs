using Syvovo.Events;

namespace Syvovo.DebugMenu.Events.GoogleClassroom
{
    /// <summary>
    ///     Class UserProfileRemovalRequestedEvent.
    /// </summary>
    /// <seealso cref="Syvovo.Events.AbstractEvent" />
    public class UserProfileRemovalRequestedEvent : AbstractEvent
    {
    }
}
