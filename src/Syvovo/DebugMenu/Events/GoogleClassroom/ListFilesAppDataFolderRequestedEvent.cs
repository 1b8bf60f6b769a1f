using Syvovo.Events;

namespace Syvovo.DebugMenu.Events.GoogleClassroom
{
    /// <summary>
    ///     Class ListFilesAppDataFolderRequestedEvent.
    /// </summary>
    /// <seealso cref="Syvovo.Events.AbstractEvent" />
    public class ListFilesAppDataFolderRequestedEvent : AbstractEvent
    {
    }
}
