/*
 * Event carrying the name of a screen to be tracked; the name is fixed at construction.
 */
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class TrackScreenEvent : AbstractEvent
    {
        public string ScreenName { get; private set; }

        public TrackScreenEvent(string screenName)
        {
            ScreenName = screenName;
        }
    }
}
