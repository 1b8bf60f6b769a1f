/*
 * Works out lock, unlock and completion flags for a building's lessons and exercises. It merges
 * the Building config with the user's saved grade progress, writes changes back into that progress
 * and saves it. GetBuildingConfig starts from the user's current building and recurses through
 * PreviousBuilding, so earlier buildings are refreshed first. Lessons open while the preceding
 * lessons, or the previous building's last assessment, are completed, and each lesson opened from
 * a locked state is reported through the event dispatcher. The Building objects are changed in
 * place and then returned.
 */
using System;
using System.Linq;
using IEnumerableExtensions;
using MelvoRio.CantWaitToLearn.ExperienceApi.Events;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public class GamesPerBuildingConfigProvider : IGamesPerBuildingProvider
    {
        [Inject] private IUserService userService;
        [Inject] private IUserDataProvider userDataProvider;
        [Inject] private IGradeDataProvider gradeDataProvider;
        [Inject] private IEventDispatcher eventDispatcher;
        

        /// <summary>
        /// Lower-cases the lesson type before it goes into the event; the ids come from the
        /// lesson's building and grade.
        /// </summary>
        public void ReportLessonUnlocked(Lesson lesson)
        {
            eventDispatcher.DispatchEvent(new LearnerUnlockedLessonEvent
            {
                LessonId = lesson.LessonId,
                LessonType = lesson.LessonType.ToLower(),
                BuildingId = lesson.Building.BuildingId,
                GradeId = lesson.Building.Grade.GradeId
            });
        }

        public Building GetBuildingConfig()
        {
            return GetBuildingConfig(userService.CurrentBuildingConfig);
        }

        private Building GetBuildingConfig(Building currentBuilding)
        {
            // Refreshes and saves the earlier buildings first, so their lessons are updated before
            // this one reads its predecessor. The return value is ignored because the Building
            // objects are changed in place, and every building in the chain saves progress once.
            if (currentBuilding.PreviousBuilding != null)
            {
                GetBuildingConfig(currentBuilding.PreviousBuilding);
            }

            // Both flags cover this building only. The first records whether an assessment
            // exercise has been met yet; the second records whether the last assessment exercise
            // processed was completed.
            bool isPreviousGameCompleted = false;
            bool isPreviousAssessmentCompleted = false;

            // A building present in the config but missing from the saved grade progress aborts
            // the whole refresh with an exception.
            if (!userService.CurrentGradeProgress.Buildings.TryGetValue(currentBuilding.BuildingId,
                out BuildingProgress thisBuilding))
            {
                throw new Exception("Building $" + currentBuilding.BuildingId + ", which exists in the config, is not reflected in the user's save game.");
            }

            // Throws only when the previous building exists and its Lessons list exists and is
            // empty. A missing building or a null list compares as not equal to 0 and passes.
            if (currentBuilding.PreviousBuilding?.Lessons?.Count == 0)
            {
                throw new Exception("Building $" + currentBuilding.PreviousBuilding?.BuildingId +
                                    " exists, but doesn't contain any lessons.");
            }
            
            // Starts open when there is no previous building or it has no assessments; otherwise
            // it follows whether that building's last assessment is completed. It then acts as the
            // gate for each following lesson in the loop.
            var isPreviousAssessmentCompletedBoolean =
                currentBuilding.PreviousBuilding?.Assessments.LastOrDefault()?.IsCompleted ?? true;

            foreach (var (lesson, lessonIndex) in currentBuilding.Lessons.WithIndex())
            {
                LessonProgress lessonProgress = thisBuilding.Lessons[lesson.LessonId];
                // An open gate unlocks the lesson on both the config and the saved progress. Only
                // a lesson that was locked until now is reported and marked JustUnlocked.
                if (isPreviousAssessmentCompletedBoolean)
                {
                    if (lesson.IsLocked)
                    {
                        ReportLessonUnlocked(lesson);
                        lesson.JustUnlocked = true;
                    }
                    else
                    {
                        lesson.JustUnlocked = false;
                    }
                    lesson.IsLocked = false;
                    lessonProgress.IsLocked = false;
                }
                else
                {
                    // With the gate closed, the saved lock state decides, so a lesson unlocked on
                    // an earlier refresh stays unlocked.
                    lesson.IsLocked = lessonProgress.IsLocked;
                    lesson.JustUnlocked = false;
                }
                
                // The RecentlyAdded flag reaches the config once and is then cleared in the
                // progress, so it shows only on the first refresh after being set.
                lesson.RecentlyAdded = lessonProgress.RecentlyAdded;
                lessonProgress.RecentlyAdded = false;
                
                // A lesson with no exercises, or only optional ones, counts as completed.
                bool isLessonCompleted = true;
                foreach (var exercise in lesson.Configuration)
                {
                    // The values left on the config by the previous refresh are compared with the
                    // new ones to set JustCompleted and JustUnlocked.
                    var wasLocked = exercise.IsLocked;
                    var wasCompleted = exercise.IsCompleted;
                    ExerciseProgress eProgress = lessonProgress.Games[exercise.ExerciseId];
                    exercise.currentProgress = eProgress.CurrentProgress;
                    exercise.IsCompleted = eProgress.IsCompleted;
                    exercise.JustCompleted = !wasCompleted && exercise.IsCompleted;
                    exercise.IsLocked = lesson.IsLocked;
                    exercise.JustUnlocked = wasLocked && !exercise.IsLocked;
                    if (lesson.IsAssessment)
                    {
                        // The first assessment exercise met in this building is always unlocked,
                        // together with its lesson.
                        if (!isPreviousGameCompleted)
                        {
                            exercise.IsLocked = false;
                            lesson.IsLocked = false;
                            isPreviousGameCompleted = true;
                        }
                        else if (lessonProgress.IsLocked)
                        {
                            // Later assessment exercises still locked in the saved progress open
                            // only if the assessment exercise before them is completed.
                            exercise.IsLocked = !isPreviousAssessmentCompleted;
                            lesson.IsLocked = !isPreviousAssessmentCompleted;
                        }
                        
                        exercise.Rewards = eProgress.Rewards;
                        exercise.Stars = eProgress.Stars;
                        isPreviousAssessmentCompleted = eProgress.IsCompleted;

                        // A completed assessment exercise unlocks, on the config objects only, its
                        // own lesson and every lesson back to the previous assessment lesson. For
                        // example, with L0, L1, A2, L3, A4 and A4 completed, A4 and L3 are
                        // unlocked and the walk stops at A2. JustUnlocked was set earlier, so
                        // these unlocks are not flagged.
                        if (isPreviousAssessmentCompleted)
                        {
                            for (int i = lessonIndex; i >= 0; i--)
                            {
                                if (i != lessonIndex && currentBuilding.Lessons[i].IsAssessment) break;
                                currentBuilding.Lessons[i].IsLocked = false;
                                foreach (var ex in currentBuilding.Lessons[i].Configuration)
                                {
                                    ex.IsLocked = false;
                                }
                            }    
                        }
                    }
                    
                    if (!exercise.IsOptional && !exercise.IsCompleted)
                        isLessonCompleted = exercise.IsCompleted;
                }

                // The gate changes only while it is open or on an assessment lesson. With A done,
                // B not done, C an assessment that is done, and D, the gate is open for A and B
                // and closes after B. It stays closed into C, and C's completion reopens it for D.
                lesson.IsCompleted = isLessonCompleted;
                
                // Unlock next lesson when the previous one is completed
                if (isPreviousAssessmentCompletedBoolean || lesson.IsAssessment)
                    isPreviousAssessmentCompletedBoolean = lesson.IsCompleted;
            }

            // Persists the progress changes made above, including unlocked lessons and cleared
            // RecentlyAdded flags.
            userDataProvider.SaveUserProgress(userService.Profile.PlayerGuid.Value, userService.Progress);
            return currentBuilding;
        }
    }
}
