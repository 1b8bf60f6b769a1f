using MelvoRio.CantWaitToLearn.Enums;
using MelvoRio.CantWaitToLearn.Neighborhood.Managers;
using MelvoRio.CantWaitToLearn.Networking;

namespace MelvoRio.CantWaitToLearn.Analytics
{
    /// <summary>
    /// A parameterless marker event named "parent_registered".
    /// </summary>
    public class ParentRegisteredTrackEvent : TrackCustomEvent
    {
        public ParentRegisteredTrackEvent() : base("parent_registered") { }
    }
}
