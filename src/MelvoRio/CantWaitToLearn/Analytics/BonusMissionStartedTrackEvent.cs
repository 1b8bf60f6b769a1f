/*
 * Analytics event for a bonus mission starting, tagged with the exercise and neighborhood ids
 * under snake_case keys.
 */
namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class BonusMissionStartedTrackEvent : TrackCustomEvent
    {
        public BonusMissionStartedTrackEvent(string exerciseId, string neighborhoodId) : base("bonus_mission_started")
        {
            SetParameter("exercise_id", exerciseId);
            SetParameter("neighborhood_id", neighborhoodId);
        }
    }
}
