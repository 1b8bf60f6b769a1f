/*
 * Analytics event for an AR mission starting; it carries no parameters.
 */
namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class ArMissionStartedTrackEvent : TrackCustomEvent
    {
        public ArMissionStartedTrackEvent() : base("ar_mission_started") { }
    }
}
