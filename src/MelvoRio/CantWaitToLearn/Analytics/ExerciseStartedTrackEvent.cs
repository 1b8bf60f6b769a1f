/*
 * Analytics event for the start of an exercise, with its ids, its type name and whether it was
 * already completed.
 */
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class ExerciseStartedTrackEvent : TrackCustomEvent
    {
        public ExerciseStartedTrackEvent(string exerciseId, string neighborhoodId, ExerciseType exerciseType, bool isAlreadyCompleted) : base("exercise_started")
        {
            SetParameter("exercise_id", exerciseId);
            SetParameter("exercise_type", exerciseType.ToString());
            SetParameter("neighborhood_id", neighborhoodId);
            // isAlreadyCompleted is sent under the key already_cleared.
            SetParameter("already_cleared", isAlreadyCompleted);
        }
    }
}
