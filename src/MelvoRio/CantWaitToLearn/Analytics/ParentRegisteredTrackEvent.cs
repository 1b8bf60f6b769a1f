/*
 * Analytics event for a parent registering; it carries no parameters.
 */
namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class ParentRegisteredTrackEvent : TrackCustomEvent
    {
        public ParentRegisteredTrackEvent() : base("parent_registered") { }
    }
}
