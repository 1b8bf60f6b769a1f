/*
 * Declares star scoring and progression: stars for each exercise and neighbourhood, unlock and
 * completion checks, minigame progression updates with a queue, and lesson points for the current
 * stage. UpdateStars returns a ScoreUpdateResult, and OnScoreUpdate is a UniRx subject that can be
 * subscribed to or pushed into.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Helper;
using UniRx;
using MelvoRio.CantWaitToLearn.Exercise;

namespace MelvoRio.CantWaitToLearn.Score
{
    public interface IScoreService
    {
        UniRx.ISubject<ScoreUpdateResult> OnScoreUpdate { get; }
        List<ExerciseScoreData> QueuedMinigameProgression { get; }

        ScoreUpdateResult UpdateStars(string exerciseId, int stars, bool force = false);
        int GetTotalStarsInNeighbourhood(string neighbourhoodId);
        int GetStarsWonInNeighbourhood(string neighbourhoodId);
        bool IsNewNeighborhood(string neighborhoodId);
        int GetStarsWonInExercise(string exerciseId);
        bool IsExerciseUnlocked(string exerciseId);
        bool IsExerciseCompleted(string exerciseId);
        bool IsNeighborhoodUnlocked(string neighborhoodId);
        bool IsNeighborhoodCompleted(string neighborhoodId);
        /// <summary>
        /// Takes the finished and incorrect interaction counts separately, an array of reward ids,
        /// and an assessment flag, and returns the ExerciseScoreData it produces.
        /// </summary>
        ExerciseScoreData UpdateMinigameProgression(string exerciseId, string buildingId, string[] rewardId, int finishedInteractions, int incorrectInteractions, bool isAssessment);
        string GetFirstLessonIdForCurrentBuildingStage(Building building);
        List<Lesson> GetCurrentStageLessons();
        /// <summary>
        /// Both point methods take a lesson list of the type that GetCurrentStageLessons returns.
        /// </summary>
        int GetProgressPointsCurrentStage(List<Lesson> currentStageLessonsList);
        int GetTotalPointsCurrentStage(List<Lesson> currentStageLessonsList);
        int GetCurrentLessonIndex();
    }
}
