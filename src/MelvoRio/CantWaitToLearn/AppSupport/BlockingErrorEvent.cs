/*
 * Event asking AppSupportController to show a dialog with the given title, message and
 * closability.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.AppSupport
{
    public class BlockingErrorEvent : AbstractEvent
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool CanClose { get; private set; }

        /// <summary>
        /// With no arguments the event uses the generic title and message and is not closable.
        /// </summary>
        public BlockingErrorEvent(string title = "generic-error-title", string message = "generic-error-message", bool canClose = false)
        {
            Title = title;
            Message = message;
            CanClose = canClose;
        }
    }
}
