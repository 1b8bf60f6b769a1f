/*
 * Scores finished minigame runs and tracks star progress, unlock state and completion state for
 * exercises and neighborhoods of the overworld. UpdateMinigameProgression turns a run into an
 * ExerciseScoreData with points and stars and appends it to a queue that callers can read.
 * UpdateStars writes stars into the user's progress Stars dictionary, compares unlock and
 * completion state from before and after that write, and publishes the differences through
 * OnScoreUpdate. Exercise lookups use a dictionary built lazily from the overworld config on the
 * first GetExerciseInfo call. The lesson and stage helpers read the player's grade and current
 * building from user progress and the injected grade data, and treat assessment lessons as the
 * boundaries between stages.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Overworld;
using MelvoRio.CantWaitToLearn.User.Services;
using UniRx;
using UnityEngine.Assertions;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Score
{
    public class ScoreService : IScoreService
    {
        /// <summary>
        /// Used only to compute the maximum stars a neighborhood can hold: five exercises give 5 *
        /// 3 = 15.
        /// </summary>
        private const int MaxStarsPerExercise = 3;
        private IUserService userService;
        private OverworldConfigProvider overworldConfigProvider;
        private ExerciseConfigProvider exerciseConfigProvider;
        /// <summary>
        /// Flat reward for each non-optional exercise. It is used both for a single run's score and
        /// for the stage total, so the two stay on the same scale.
        /// </summary>
        private int pointsPerExercise = 400;
        
        /// <summary>
        /// Stays null until the first GetExerciseInfo call. It is then built once from the
        /// overworld config and never rebuilt, so later config changes are not reflected here.
        /// </summary>
        private Dictionary<string, ExerciseInfo> exerciseInfoById;

        /// <summary>
        /// Field injection fills this after the constructor runs, so only the stage and lesson
        /// methods can rely on it, not the constructor.
        /// </summary>
        [Inject]
        private IGradeDataProvider gradeDataProvider;
        
        /// <summary>
        /// Re-fetched from the provider on every access instead of being cached.
        /// </summary>
        protected OverworldConfig OverworldConfig => overworldConfigProvider.GetConfig();
        
        /// <summary>
        /// UpdateStars pushes exactly one result per call, including an empty result when the
        /// exercise belongs to no neighborhood.
        /// </summary>
        public ISubject<ScoreUpdateResult> OnScoreUpdate { get; } = new Subject<ScoreUpdateResult>();

        public List<ExerciseScoreData> QueuedMinigameProgression => queuedMinigameProgression;

        /// <summary>
        /// Only ever appended to here. The property exposes this same list instance, so whatever a
        /// caller clears or reads acts on the live queue.
        /// </summary>
        private List<ExerciseScoreData> queuedMinigameProgression = new List<ExerciseScoreData>();

        /// <summary>
        /// Ties an exercise id to the location that hosts it and to the neighborhood holding that
        /// location, so dependency checks need a single lookup.
        /// </summary>
        protected class ExerciseInfo
        {
            public string ExerciseId { get; set; }
            public ExerciseLocationConfig LocationConfig { get; set; }
            public NeighborhoodConfig NeighborhoodConfig { get; set; }
        }
        
        [Inject]
        public ScoreService(IUserService userService, 
                            OverworldConfigProvider overworldConfigProvider,
                            ExerciseConfigProvider exerciseConfigProvider)
        {
            this.userService = userService;
            this.overworldConfigProvider = overworldConfigProvider;
            this.exerciseConfigProvider = exerciseConfigProvider;
        }

        /// <summary>
        /// No duplicate check is made, so queuing the same data twice leaves two entries.
        /// </summary>
        public void QueueMinigameProgression(ExerciseScoreData scoreData)
        {
            queuedMinigameProgression.Add(scoreData);
        }

        /// <summary>
        /// Builds and queues the result but does not write stars into user progress. Storing them
        /// is left to UpdateStars.
        /// </summary>
        public ExerciseScoreData UpdateMinigameProgression(string exerciseId, string buildingId,string[] internalId,int finishedInteractions, int incorrectInteractions, bool isAssessment)
        {
            var score = 0;
            var stars = 0;

            // The as cast gives null both when no config is found and when the config is another
            // type. In either case score and stars stay 0.
            var exercise = exerciseConfigProvider.GetExerciseConfig(exerciseId) as OrderedExerciseConfig;

            if (exercise != null)
            {
                score = GetScoreForExercise(finishedInteractions, exercise, incorrectInteractions);
                
                stars = GetStars(incorrectInteractions, exercise, isAssessment);
            }
            
            var minigameProgression = new ExerciseScoreData
            {
                ExerciseId = exerciseId,
                RewardId = internalId,
                Score = score,
                Stars = stars
            };
            
            QueueMinigameProgression(minigameProgression);
            
            return minigameProgression;
        }

        /// <summary>
        /// Returns 0 for optional exercises and pointsPerExercise (400) for all others, matching
        /// how GetTotalPointsCurrentStage values each config.
        /// </summary>
        private int GetScoreForExercise(int finishedInteractions, OrderedExerciseConfig exercise, int incorrectInteractions)
        {
            if (exercise.IsOptional )
            {
                return 0;
            }
             
            return pointsPerExercise;
        }

        /// <summary>
        /// Finds the first assessment that is not completed, then walks back to the previous
        /// assessment and returns the earliest lesson id after it. For [L0, A1 done, L2, L3, A4
        /// open] the forward loop stops at index 4, and the backward loop sets L3, then L2, then
        /// breaks on A1, returning L2.
        /// </summary>
        public string GetFirstLessonIdForCurrentBuildingStage(Building building)
        {

            string firstLessonId = string.Empty;
            int firstLessonIndex = 0;
            string lastLessonId = string.Empty;

            var lessonIndex = 0;
            foreach (Lesson lesson in building.Lessons)
            {
                                
                // Only an assessment that is not completed can end the forward scan. Completed
                // assessments and ordinary lessons just advance the index.
                if (lesson.IsAssessment && !lesson.IsCompleted)
                {
                    firstLessonId = lesson.LessonId;
                    firstLessonIndex = lessonIndex;
                    break;
                }
                else
                {
                    lessonIndex++;
                    
                }
            }

            // No open assessment remains. firstLessonIndex is then still 0, the backward loop does
            // not run, and an empty string is returned.
            if (string.IsNullOrEmpty(firstLessonId))
            {
                Debug.Log("REACHED THE END OF THE BUILDING -> UNLOCK NEXT BUILDING");
            }
            
            // Starts just before the open assessment. An open assessment at index 0 also yields an
            // empty result.
            for (int i = firstLessonIndex - 1; i >= 0; i--)
            {
                if ( building.Lessons[i].IsAssessment)
                {
                    break;
                }
                else
                {
                    lastLessonId = building.Lessons[i].LessonId;
                }
                
            }

            return lastLessonId;

        }

        /// <summary>
        /// Returns the lessons from the current stage's first lesson up to and including the
        /// assessment that closes the stage.
        /// </summary>
        public List<Lesson> GetCurrentStageLessons()
        {
            
            var currentGradeId = userService.Progress.PlayerGrade.Value; 
            // List.Find returns null when no grade or building matches, and the chained member
            // access then throws.
            var currentBuilding = gradeDataProvider.Grades.Find(x => x.GradeId.Equals(Grade.IdFromNumber(currentGradeId)))
                .Buildings.Find(x => x.BuildingId.Equals(userService.Progress.PlayerCurrentBuilding.Value));
            var firstLessonOfTheStage = GetFirstLessonIdForCurrentBuildingStage(currentBuilding);

            var lessonsOfCurrentStageList = new List<Lesson>();
            
            // Starting at Count means the second loop adds nothing when no lesson id matches the
            // stage start, so the result is empty. The first loop has no break, so the last
            // matching index wins.
            var indexLesson = currentBuilding.Lessons.Count;
            for (int i = 0; i < currentBuilding.Lessons.Count; i++)
            {
                if (currentBuilding.Lessons[i].LessonId.Equals(firstLessonOfTheStage))
                {
                    indexLesson = i;
                }
            }
            
            // Continuing the example above, this collects [L2, L3, A4]. The closing assessment is
            // included and then ends the loop.
            for (int i = indexLesson; i < currentBuilding.Lessons.Count; i++)
            {
                if (!currentBuilding.Lessons[i].IsAssessment)
                {
                    lessonsOfCurrentStageList.Add(currentBuilding.Lessons[i]);
                }
                else
                {
                    lessonsOfCurrentStageList.Add(currentBuilding.Lessons[i]);
                    break;
                }
                
            }
            
            return lessonsOfCurrentStageList;
        }
        
        /// <summary>
        /// Sums currentProgress over every ButtonConfig of the lessons before the first assessment.
        /// This uses the same cut-off as GetTotalPointsCurrentStage, so the two values describe the
        /// same lessons.
        /// </summary>
        public int GetProgressPointsCurrentStage(List<Lesson> currentStageLessonsList)
        {
            var xp = 0;
            for (int i = 0; i < currentStageLessonsList.Count; i++)
            {
                    var lesson = currentStageLessonsList[i];
                    if (lesson.IsAssessment)
                    {
                        return xp;
                    }
                    
                    foreach (ButtonConfig val in lesson.Configuration)
                    {
                        xp += val.currentProgress;
                    }
                    
            }
            
            return xp;
        }
        
        /// <summary>
        /// With the list [L2, L3, A4], where L2 has two required configs and L3 has one required
        /// and one optional, the total is 3 * 400 = 1200. The assessment and everything after it
        /// are ignored.
        /// </summary>
        public int GetTotalPointsCurrentStage(List<Lesson> currentStageLessonsList)
        {
            return currentStageLessonsList
                .TakeWhile(l => !l.IsAssessment)
                .SelectMany(l => l.Configuration)
                .Sum(b => b.IsOptional ? 0 : pointsPerExercise);
        }
            
        
        /// <summary>
        /// Returns the index of the first lesson whose configuration contains the last played
        /// exercise id. Returning 0 when nothing matches makes that case look the same as a match
        /// at index 0.
        /// </summary>
        public int GetCurrentLessonIndex()
        {
            
            var currentGradeNumber = userService.Progress.PlayerGrade.Value;
            var currentBuilding = gradeDataProvider.Grades.Find(x => x.GradeId.Equals(Grade.IdFromNumber(currentGradeNumber)))
                                                   .Buildings.Find(x => x.BuildingId.Equals(userService.Progress.PlayerCurrentBuilding.Value));
            var lastMinigameId = userService.LastExerciseId;
            var currentLessonIndex = 0;

            for (int i = 0; i < currentBuilding.Lessons.Count; i++)
            {
                if (currentBuilding.Lessons[i].Configuration.FirstOrDefault(x => x.ExerciseId.Equals(lastMinigameId)) != null)
                {
                    currentLessonIndex = i;
                    break;
                }
            }

            return currentLessonIndex;
        }
        
        /// <summary>
        /// Every outcome is at least 1 star. Assessments are graded on absolute mistakes: 0 gives
        /// 3, 1 gives 2, and 2 or more give 1.
        /// </summary>
        private int GetStars(int incorrectInteractions, OrderedExerciseConfig config, bool isAssessment)
        {
            int stars = 1;
            if (isAssessment)
            {
                if (incorrectInteractions == 0)
                {
                    stars = 3;
                }
                else if (incorrectInteractions == 1)
                {
                    stars = 2;
                }
                else if (incorrectInteractions == 2)
                {
                    stars = 1;
                }
            }
            else 
            {
                // Other exercises are graded against their interaction count. With 10
                // interactions, under 2 mistakes gives 3 stars, 2 to 4 gives 2, and 5 or more
                // gives 1. With 0 interactions both tests fail, so the result is 1 star.
                if (incorrectInteractions < config.Interactions.Length * 0.2f)
                {
                    stars = 3;
                }
                else if (incorrectInteractions < config.Interactions.Length * 0.5f)
                {
                    stars = 2;
                }
                else
                {
                    stars = 1;
                }
            }

            return stars;
        }
        
        /// <summary>
        /// Update amount of stars for the given exercise.
        /// </summary>
        /// <returns>An object describing which neighbrohoods + exercises became unlocked (newly unlocked neighborhoods + exercises in the neighbourhood)</returns>
        public ScoreUpdateResult UpdateStars(string exerciseId, int stars, bool force = false)
        {
            // GetExerciseInfo returns null for ids not placed in any neighborhood. Such exercises
            // still get their stars stored, but no unlock or completion tracking is done for them.
            var neighborhood = GetExerciseInfo(exerciseId)?.NeighborhoodConfig;
            var result = new ScoreUpdateResult();

            if (neighborhood == null)
            {
                SetStars(exerciseId, stars, force);
            }
            else
            {
                // Neighborhoods that are dependent on the given neighborhood
                var initialDependentNeighborhoods = OverworldConfig.Neighborhoods.Where(n =>
                        n.DependsOnNeighborhoods.Any(dependency => dependency.NeighborhoodId == neighborhood.NeighborhoodId))
                    .Where(n => !IsNeighborhoodUnlocked(n.NeighborhoodId))
                    .ToList();

                // Exercises that are dependent on the given exercise
                var initialDependentExercises = neighborhood.ExerciseLocations
                    .Where(l => l.ExerciseDependencies.Any(d => d.ExerciseId == exerciseId) && !IsExerciseUnlocked(l.AssignedExerciseId))
                    .ToList();

                // Check if exercise and neighborhood were completed
                var wasExerciseCompleted = IsExerciseCompleted(exerciseId);
                // These snapshots and the candidate lists above must be taken before SetStars.
                // Computing them afterwards would show nothing as newly unlocked or completed.
                // Only direct dependents of this neighborhood and this exercise are considered
                // candidates.
                var wasNeighborhoodCompleted = IsNeighborhoodCompleted(neighborhood.NeighborhoodId);
                
                // Actually update the score
                SetStars(exerciseId, stars, force);

                // Get lists of dependent neighborhoods and exersices that are now unlocked
                var nowUnlockedNeighborhoodDependencies = initialDependentNeighborhoods
                    .Select(n => n.NeighborhoodId)
                    .Where(neighborhoodId => IsNeighborhoodUnlocked(neighborhoodId))
                    .ToList();

                // Candidates were locked before the write, so any that pass now were unlocked by
                // this update.
                var nowUnlockedExercises = initialDependentExercises
                    .Select(location => location.AssignedExerciseId)
                    .Where(h => IsExerciseUnlocked(h))
                    .ToList();

                result.NewlyUnlockedNeighborhoods.AddRange(nowUnlockedNeighborhoodDependencies);
                result.NewlyUnlockedExercises.AddRange(nowUnlockedExercises);

                // Was this exercise/neighborhood completed?
                if (!wasExerciseCompleted && IsExerciseCompleted(exerciseId))
                {
                    result.NewlyCompletedExercises.Add(exerciseId);
                }
                
                // Lower stars written with force can make a neighborhood incomplete again, but
                // that change is not reported in the result.
                if (!wasNeighborhoodCompleted && IsNeighborhoodCompleted(neighborhood.NeighborhoodId))
                {
                    result.NewlyCompletedNeighborhoods.Add(neighborhood.NeighborhoodId);
                }
            }

            // Published for both branches, so subscribers see every call, even those that changed
            // nothing.
            OnScoreUpdate.OnNext(result);

            return result;
        }

        /// <summary>
        /// Counts GetAllExerciseIds for the neighborhood, so the total is the star cap times that
        /// count, not a sum of stars actually won.
        /// </summary>
        public int GetTotalStarsInNeighbourhood(string neighbourhoodId)
        {
            // If neighborhoods are missing in the config, crash and burn
            var config = OverworldConfig.GetNeighborhoodConfig(neighbourhoodId);
            var exerciseCount = config.GetAllExerciseIds().Count();
            var starCount = exerciseCount * MaxStarsPerExercise;

            return starCount;
        }

        /// <summary>
        /// Gets the amount of stars won in a neighbourhood.
        /// </summary>
        /// <returns>The amount of stars won in the neighbourhood.</returns>
        public int GetStarsWonInNeighbourhood(string neighbourhoodId)
        {
            var starCount = 0;
            
            var config = OverworldConfig.GetNeighborhoodConfig(neighbourhoodId);
            
            foreach (var location in config.ExerciseLocations)
            {
                var assignedExercise = exerciseConfigProvider.GetExerciseConfig(location.AssignedExerciseId);
                starCount += GetStarsWonInExercise(location.AssignedExerciseId);
            } 
            
            return starCount;
        }

        /// <summary>
        /// Gets the amount of stars won in an exercise.
        /// </summary>
        /// <param name="exerciseId">The id of the exercise.</param>
        /// <returns>The amount of stars won in the exercise.</returns>
        public int GetStarsWonInExercise(string exerciseId)
        {
            // A missing key counts as 0 stars rather than throwing.
            return userService.Progress.Stars.TryGetValue(exerciseId, out var starsWon) ? starsWon : 0;
        }

        /// <summary>
        /// Checks if an exercise is unlocked.
        /// </summary>
        /// <returns>Whether the exercise is unlocked.</returns>
        public bool IsExerciseUnlocked(string exerciseId)
        {
            // An exercise with no dependencies is unlocked, because All over an empty list is
            // true. An id missing from the lookup makes GetExerciseInfo return null, and the
            // LocationConfig access then throws.
            return GetExerciseInfo(exerciseId).LocationConfig.ExerciseDependencies
                .All(d => IsExerciseCompleted(d.ExerciseId));
        }
        
        /// <summary>
        /// Checks if an exercise is completed.
        /// An exercise is completed when at least 1 star was achieved in it.
        /// </summary>
        /// <returns>Whether the exercise is completed.</returns>
        public bool IsExerciseCompleted(string exerciseId)
        {
            // Since SetStars only raises stored stars unless forced, an exercise stays completed
            // unless a forced write stores 0.
            return GetStarsWonInExercise(exerciseId) >= 1;
        }
        
        /// <summary>
        /// Checks if a neighborhood is completed.
        /// A neighborhood is completed when at least 1 star was achieved in all of its exercises.
        /// </summary>
        /// <returns>Whether the neighborhood is completed.</returns>
        public bool IsNeighborhoodCompleted(string neighborhoodId)
        {
            var config = OverworldConfig.GetNeighborhoodConfig(neighborhoodId);

            // IsExerciseBonusLevel returns false here, so every location needs at least one star.
            // A neighborhood with no locations counts as completed.
            return config.ExerciseLocations
                .All(location => IsExerciseBonusLevel(location.AssignedExerciseId) || IsExerciseCompleted(location.AssignedExerciseId));
        }

        /// <summary>
        /// Checks if a neighborhood is unlocked.
        /// A neighborhood is unlocked when all dependent neighborhoods are completed.
        /// </summary>
        /// <returns>Whether the neighborhood is unlocked.</returns>
        public bool IsNeighborhoodUnlocked(string neighborhoodId)
        {
            var config = OverworldConfig.GetNeighborhoodConfig(neighborhoodId);
            
            // Only completion of the direct dependencies is checked, not whether those
            // dependencies are unlocked. A neighborhood with no dependencies is always unlocked.
            return config.DependsOnNeighborhoods.All(dependency => IsNeighborhoodCompleted(dependency.NeighborhoodId));
        }
        
        /// <summary>
        /// Returns if a neighborhood has been unlocked but not yet has any stars. (show a fancy unlock view)
        /// </summary>
        public bool IsNewNeighborhood(string neighborhoodId)
        {
            // Any stored star in any of the neighborhood's exercises makes this false.
            return IsNeighborhoodUnlocked(neighborhoodId) && GetStarsWonInNeighbourhood(neighborhoodId) <= 0; // Hasn't completed anything yet
        }

        /// <summary>
        /// The first neighborhood that lists an exercise keeps it. Later duplicates are logged and
        /// dropped, so their location and neighborhood are never returned by GetExerciseInfo.
        /// </summary>
        protected void InitializeExercisesInfo()
        {
            var neighborhoods = OverworldConfig.Neighborhoods;
            
            // Organize exercises into a dictionary for querying.
            exerciseInfoById = new Dictionary<string, ExerciseInfo>();

            foreach (var neighborhood in neighborhoods)
            {
                // Query all exercises and add them to the dictionary.
                var exerciseInfoPerNeighborhood = neighborhood.ExerciseLocations
                    .Select(location =>
                        new ExerciseInfo
                        {
                            ExerciseId = location.AssignedExerciseId,
                            LocationConfig = location,
                            NeighborhoodConfig = neighborhood
                        })
                    .ToList();

                exerciseInfoPerNeighborhood.ForEach(info =>
                {
                    // Check if a duplicate exercise doesn't exist already.
                    if (exerciseInfoById.ContainsKey(info.ExerciseId))
                    {
                        Debug.LogError(
                            $"[{GetType().Name}] Error: found exercise used more than once! The exercise '{info.ExerciseId}' in neighborhood '{info.NeighborhoodConfig.NeighborhoodId}' assigned to POI '{info.LocationConfig.AssignedPoiId}' has already been assigned");
                    }
                    else
                    {
                        exerciseInfoById.Add(info.ExerciseId, info);
                    }
                });
            }
        }
        
        /// <summary>
        /// Returns null for unknown ids. Callers such as UpdateStars check for that, but
        /// IsExerciseUnlocked does not.
        /// </summary>
        protected ExerciseInfo GetExerciseInfo(string exerciseId)
        {
            // Lazy initialization.
            if (exerciseInfoById == null)
            {
                InitializeExercisesInfo();
            }

            exerciseInfoById.TryGetValue(exerciseId, out var exerciseInfo);
            
            return exerciseInfo;
        }

        protected bool IsExerciseBonusLevel(string exerciseId)
        {
            return false;
        }
        
        /// <summary>
        /// Keeps the best result. If 2 stars are stored, a new 1 leaves 2 and a new 3 stores 3.
        /// force overwrites in either direction, and a first entry is added whatever its value.
        /// </summary>
        protected void SetStars(string exerciseId, int stars, bool force = false)
        {
            if (userService.Progress.Stars.ContainsKey(exerciseId))
            {
                if (force || userService.Progress.Stars[exerciseId] < stars)
                {
                    userService.Progress.Stars[exerciseId] = stars;
                }
            }
            else
            {
                userService.Progress.Stars.Add(exerciseId, stars);
            }
        }
    }
    
    /// <summary>
    /// All four lists start empty, so a call that changes nothing still produces a non-null result
    /// with empty lists.
    /// </summary>
    [System.Serializable]
    public class ScoreUpdateResult
    {
        /// <summary>
        /// List of neighborhoodIds that became playable (unlocked) by playing the given exercise.
        /// </summary>
        public List<string> NewlyUnlockedNeighborhoods = new List<string>();

        /// <summary>
        /// List of neighborhoodIds that became completed (all exercises completed) by playing the given exercise.
        /// </summary>
        public List<string> NewlyCompletedNeighborhoods = new List<string>();

        /// <summary>
        /// List of exerciseIds that became playable (unlocked) by playing the given exercise.
        /// </summary>
        public List<string> NewlyUnlockedExercises = new List<string>();

        /// <summary>
        /// List of exerciseIds that weren't completed before but that are completed after the given exercise has been played.
        /// </summary>
        public List<string> NewlyCompletedExercises = new List<string>();
    }
}
