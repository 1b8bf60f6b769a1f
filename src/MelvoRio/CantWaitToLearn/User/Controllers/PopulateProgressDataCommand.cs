/*
 * Builds or refreshes the user's progress tree so that it mirrors the curriculum: grades, then
 * buildings, lessons and exercise entries, then the major and minor upgrades of each building.
 * Missing nodes are created with default lock states. Existing nodes keep their saved state but
 * get fresh back-references to the curriculum objects and to their parent progress nodes.
 * Exercises that moved to another lesson are carried over from their old location and removed
 * there. Assessment exercises get distinct random fruit reward ids from the reward provider, while
 * other exercises have their rewards cleared.
 */
namespace MelvoRio.CantWaitToLearn.User.Controllers
{
    using System.Linq;
    using Cysharp.Threading.Tasks;
    using Grades;
    using Programme.Model;
    using Exercise.Model;
    using Helper;
    using IEnumerableExtensions;
    using Models;
    using UnityEngine;
    using Zenject;

    public class PopulateProgressDataCommand
    {
        /// <summary>
        /// Zenject placeholder factory; Create returns a new command with the grade data provider
        /// and reward provider injected.
        /// </summary>
        public class Factory : PlaceholderFactory<PopulateProgressDataCommand>
        {
        }

        [Inject] private readonly IGradeDataProvider gradeDataProvider;
        [Inject] private readonly RewardProvider rewardProvider;

        public UniTask Execute(UserProgressData userProgressData, Programme programme = null)
        {
            // Shared across every grade and building of the run: it stays true only until the
            // first assessment lesson is met. After that, any newly created assessment lesson at
            // index 0 of a building starts locked.
            bool isAssessmentUnlocked = true;
            var grades = gradeDataProvider.Grades;
            // Without a programme, every grade the provider holds is processed; with one, only
            // that programme's grades are.
            if (programme != null)
            {
                grades = gradeDataProvider.GetGradesOfProgramme(programme).Grades;
            }

            // Grade levels
            foreach (Grade grade in grades)
            {
                // Grade progression
                if (!userProgressData.Grades.ContainsKey(grade.GradeId))
                {
                    userProgressData.Grades.Add(grade.GradeId, new GradeProgress());
                }

                GradeProgress gradeProgress = userProgressData.Grades[grade.GradeId];
                // Back-references are reassigned on every run, so nodes loaded from a save become
                // linked to the current curriculum objects.
                gradeProgress.UserProgressData = userProgressData;
                gradeProgress.CurriculumGrade = grade;
                // Location
                foreach ((Building providedBuilding, int index) in grade.Buildings.WithIndex())
                {
                    if (!gradeProgress.Buildings.ContainsKey(providedBuilding.BuildingId))
                    {
                        // Every new building starts locked, and only the first of a grade may be
                        // unlocked, e.g. index 0 gets IsUnlockable true and index 1 gets false.
                        gradeProgress.Buildings.Add(providedBuilding.BuildingId, new BuildingProgress
                        {
                            Grade = grade.GradeId,
                            IsLocked = true,
                            IsUnlockable = index == 0
                        });
                    }

                    BuildingProgress buildingProgress = gradeProgress.Buildings[providedBuilding.BuildingId];
                    buildingProgress.CurriculumBuilding = providedBuilding;
                    buildingProgress.GradeProgress = gradeProgress;
                    foreach ((Lesson providedLesson, int lessonIndex) in providedBuilding.Lessons.WithIndex())
                    {
                        if (!buildingProgress.Lessons.ContainsKey(providedLesson.LessonId))
                        {
                            // A new lesson starts unlocked only when it is first in its building
                            // and is not a gated assessment; an assessment lesson is marked
                            // recently added only on the run that creates it.
                            buildingProgress.Lessons.Add(providedLesson.LessonId,
                                new LessonProgress
                                {
                                    // locked if it's not the first, or it's an assessment and we're gated by remainders
                                    IsLocked = lessonIndex != 0 || providedLesson.IsAssessment && !isAssessmentUnlocked,
                                    RecentlyAdded = providedLesson.IsAssessment,
                                    IsAssessment  = providedLesson.IsAssessment
                                });
                        }
                        else
                        {
                            // Lessons that already existed lose the recently-added mark on the
                            // next run.
                            buildingProgress.Lessons[providedLesson.LessonId].RecentlyAdded = false;
                        }

                        // Uses the stored lesson's flag, so an assessment lesson created on an
                        // earlier run also closes the gate for the lessons that follow.
                        if (buildingProgress.Lessons[providedLesson.LessonId].IsAssessment)
                        {
                            isAssessmentUnlocked = false;
                        }
                        
                        // Let the lesson progress know about the curriculum and vice versa
                        LessonProgress lessonProgress = buildingProgress.Lessons[providedLesson.LessonId];
                        lessonProgress.CurriculumLesson = providedLesson;
                        lessonProgress.BuildingProgress = buildingProgress;

                        // Exercises, e.g. Minigame Cookie for lesson one
                        foreach (ButtonConfig gameConfiguration in providedLesson.Configuration)
                        {
                            // Register game progress per lesson
                            if (!lessonProgress.Games.ContainsKey(gameConfiguration.ExerciseId))
                            {
                                // GetExerciseProgress searches the whole user tree, so a hit here
                                // means the exercise was saved under another lesson and is being
                                // moved into this one.
                                ExerciseProgress oldGameProgress = 
                                    userProgressData.GetExerciseProgress(gameConfiguration.ExerciseId);
                                ExerciseProgress progress = new()
                                {
                                    LessonProgress = lessonProgress
                                };

                                if (oldGameProgress != null)
                                {
                                    progress.Id = gameConfiguration.ExerciseId;
                                    // Copies progress, completion, lock and assessment flags. The
                                    // old record's own assessment flag, not the current lesson's,
                                    // decides how rewards are handled.
                                    progress.CurrentProgress = oldGameProgress.CurrentProgress;
                                    progress.MaxProgress = oldGameProgress.MaxProgress;
                                    progress.IsCompleted = oldGameProgress.IsCompleted;
                                    progress.IsLocked = oldGameProgress.IsLocked;
                                    progress.IsAssessment = oldGameProgress.IsAssessment;

                                    // Keep rewards for assessments, but reset for non-assessments as they won't get rewards
                                    if (progress.IsAssessment)
                                    {
                                        progress.Rewards = oldGameProgress.Rewards;
                                    }
                                    else
                                    {
                                        progress.Rewards = null;
                                    }


                                    // The old entry is removed so that, after the move, the
                                    // exercise lives in only one lesson.
                                    userProgressData.RemoveMinigameProgress(oldGameProgress.Id);
                                }
                                else
                                {
                                    progress.Id = gameConfiguration.ExerciseId;
                                    // A brand-new exercise starts locked, with its maximum
                                    // progress taken from the button configuration.
                                    progress.IsLocked = true;
                                    progress.IsAssessment = providedLesson.IsAssessment;
                                    progress.MaxProgress = gameConfiguration.MaxProgress;

                                    if (progress.IsAssessment)
                                    {
                                        // Randomize assessment rewards
                                       for (int g = 0; g < progress.Rewards.Length; g++)
                                       {
                                           // Each slot of the existing Rewards array gets a fruit
                                           // id that is redrawn while it already sits in the
                                           // array, so the ids end up distinct. The provider must
                                           // offer at least as many different fruits as there are
                                           // slots, or the redraw loop never ends.
                                           var newFruitReward = rewardProvider.GetRandomFruit();
                                           
                                           // Dont actually give a reward if the user already has it for this assessment
                                           while (progress.Rewards.Contains(newFruitReward.RewardId))
                                           {
                                               newFruitReward = rewardProvider.GetRandomFruit();
                                           }
                                           progress.Rewards[g] = newFruitReward.RewardId;
                                       }
                                    }
                                    else
                                    {
                                        progress.Rewards = null;
                                    }
                                }

                                lessonProgress.Games.Add(gameConfiguration.ExerciseId, progress);
                            }
                            else if (providedLesson.IsAssessment)
                            {
                                // Ensure we have rewards available for assessments that were previously saved
                                string[] previousRewards = lessonProgress.Games[gameConfiguration.ExerciseId].Rewards;
                                // Saved assessment rewards are regenerated in full when they are
                                // missing, hold a null slot or are not exactly three long, e.g. a
                                // saved array with a null middle slot is replaced by three new ids
                                // and none of the old ones is kept.
                                if (previousRewards == null || previousRewards.Contains(null) || 
                                    previousRewards.Length != 3)
                                {
                                    var progress = lessonProgress.Games[gameConfiguration.ExerciseId];
                                    progress.Rewards = new string[3];
                                    for (int g = 0; g < progress.Rewards.Length; g++)
                                    {
                                        var newFruitReward = rewardProvider.GetRandomFruit();
                                        
                                        // Dont actually give a reward if the user already has it for this assessment
                                        while(System.Array.IndexOf(progress.Rewards, newFruitReward.RewardId) >= 0)
                                        {
                                            newFruitReward = rewardProvider.GetRandomFruit();
                                        }
                                        progress.Rewards[g] = newFruitReward.RewardId;
                                    }
                                }
                            }
                            else
                            {
                                // Existing non-assessment exercises never keep rewards.
                                lessonProgress.Games[gameConfiguration.ExerciseId].Rewards = null;
                            }

                            if (lessonProgress.Games.ContainsKey(gameConfiguration.ExerciseId))
                            {
                                // Every exercise of the lesson, new or kept, is pointed back at
                                // this lesson node.
                                lessonProgress.Games[gameConfiguration.ExerciseId].LessonProgress = lessonProgress;
                            }
                        }
                    }

                    foreach (var (providedMajorUpgrade, upgradeIndex) in providedBuilding.MajorUpgrades.WithIndex())
                    {
                        if (!buildingProgress.MajorUpgrades.ContainsKey(providedMajorUpgrade.MajorUpgradeId))
                        {
                            // Only the first major upgrade of a building starts unlocked; later
                            // ones start locked.
                            var progress = new MajorUpgradeProgress()
                            {
                                IsLocked = upgradeIndex != 0,
                                MajorUpgradeId = providedMajorUpgrade.MajorUpgradeId
                            };
                            buildingProgress.MajorUpgrades.Add(progress.MajorUpgradeId, progress);
                            // The progress node is also attached to the curriculum upgrade, so the
                            // curriculum object carries the user's state.
                            providedMajorUpgrade.Progress = progress;
                            providedMajorUpgrade.Progress.IsLocked = progress.IsLocked;
                        }
                        else
                        {
                            // Looks up the stored entry by key and links it to the curriculum
                            // object, which keeps its saved lock state.
                            var majorUpgradePair = buildingProgress.MajorUpgrades.FirstOrDefault(x =>
                                x.Key.Equals(providedMajorUpgrade.MajorUpgradeId));
                            providedMajorUpgrade.Progress = majorUpgradePair.Value;
                            providedMajorUpgrade.Progress.IsLocked = majorUpgradePair.Value.IsLocked;
                        }
                        
                        foreach (var providedMinorUpgrade in providedMajorUpgrade.MinorUpgrades)
                        {
                            // Minor upgrades are keyed per building, not per major upgrade, so one
                            // id under two major upgrades shares a single node. Each new one
                            // starts locked.
                            if (!buildingProgress.MinorUpgrades.ContainsKey(providedMinorUpgrade.MinorUpgradeId))
                            {
                                var progress = new MinorUpgradeProgress()
                                {
                                    IsLocked = true,
                                    MinorUpgradeId = providedMinorUpgrade.MinorUpgradeId
                                };
                                buildingProgress.MinorUpgrades.Add(providedMinorUpgrade.MinorUpgradeId, progress);
                                providedMinorUpgrade.Progress = progress;
                                providedMinorUpgrade.Progress.IsLocked = true;
                            }
                            else
                            {
                                var majorUpgradePair = buildingProgress.MinorUpgrades.FirstOrDefault(x =>
                                    x.Key.Equals(providedMinorUpgrade.MinorUpgradeId));
                                providedMinorUpgrade.Progress = majorUpgradePair.Value;
                                providedMinorUpgrade.Progress.IsLocked = majorUpgradePair.Value.IsLocked;
                            }
                        }
                    }
                }
            }

            // Nothing above is awaited, so the returned task is already complete.
            return UniTask.CompletedTask;
        }
    }
}
