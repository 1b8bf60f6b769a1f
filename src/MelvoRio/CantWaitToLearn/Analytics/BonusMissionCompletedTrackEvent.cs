/*
 * Analytics event for a finished bonus mission, tagged with the exercise and neighborhood ids
 * under snake_case keys.
 */
namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class BonusMissionCompletedTrackEvent : TrackCustomEvent
    {
        public BonusMissionCompletedTrackEvent(string exerciseId, string neighborhoodId) : base("bonus_mission_completed")
        {
            SetParameter("exercise_id", exerciseId);
            SetParameter("neighborhood_id", neighborhoodId);
        }
    }
}
