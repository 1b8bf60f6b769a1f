/*
 * Analytics event for the end of an exercise, recording its ids, type, outcome, score and lives
 * figures.
 */
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Analytics
{
    public class ExerciseEndedTrackEvent : TrackCustomEvent
    {
        public enum ExerciseOutcome
        {
            Win,
            Fail,
            Quit
        }

        public ExerciseEndedTrackEvent(string exerciseId, string neighborhoodId, ExerciseType exerciseType, ExerciseOutcome outcome, int scoreEarned, bool isFirstTimeWin, int initialScore, int livesCollected) : base("exercise_ended")
        {
            SetParameter("exercise_id", exerciseId);
            SetParameter("exercise_type", exerciseType.ToString());
            SetParameter("neighborhood_id", neighborhoodId);
            // Enums are sent as their names, for example "Win".
            SetParameter("outcome", outcome.ToString());
            // Some keys differ from the argument names: scoreEarned goes out as stars_earned,
            // initialScore as initial_no_of_stars and livesCollected as energy_collected.
            SetParameter("stars_earned", scoreEarned);
            SetParameter("first_time_win", isFirstTimeWin);
            SetParameter("initial_no_of_stars", initialScore);
            SetParameter("energy_collected", livesCollected);
        }
    }
}
