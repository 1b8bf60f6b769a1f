/*
 * Holds one user's learning progress as reactive properties, dictionaries and a collection, with a
 * tree under Grades of grade, building, lesson and exercise progress, each level keyed by a string
 * id. ObserveAnyChange merges their change streams into one stream of this object, so a subscriber
 * can persist it after an edit. Lookups such as GetExerciseProgress and GetCurrentGradeProgress
 * walk that tree. SetProgressToBuilding rewrites lock and completion flags in place across the
 * buildings, ordered by grade id and then by each grade's building order, so play resumes at a
 * chosen building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IEnumerableExtensions;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    public class UserProgressData : UserData
    {
        public ReactiveDictionary<string, int> Stars { get; set; } = new ReactiveDictionary<string, int>();
        public ReactiveDictionary<string, bool> OnboardedCutscenes { get; set; } = new ReactiveDictionary<string, bool>();
        public ReactiveDictionary<string, GradeProgress> Grades { get; set; } = new ReactiveDictionary<string, GradeProgress>();
        public ReactiveDictionary<int, List<string>> GradeCompetenciesLearned { get; set; } = new ReactiveDictionary<int, List<string>>();
        public ReactiveProperty<bool> PlayerUnlockedFirstBuilding { get; set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> PlayerUnlockAssessment { get; set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<int> PlayerGrade { get; set; } = new ReactiveProperty<int>();
        public ReactiveProperty<string> PlayerCurrentBuilding { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<TimeSpan> TotalPlaytime { get; set; } = new ReactiveProperty<TimeSpan>();
        public ReactiveDictionary<string, List<string>> AssessmentInteractionMistakes { get; set; } = new ReactiveDictionary<string, List<string>>();

        public PlacementInfo PlacementInfo { get; set; } = new PlacementInfo();
        /// <summary>
        /// Used as a set of grade ids, because MarkDiplomaForGradeAsAwarded adds an id only when it
        /// is absent.
        /// </summary>
        public ReactiveCollection<string> GradeIdsWithAwardedDiploma { get; set; } = new ReactiveCollection<string>();

        [JsonIgnore]
        public bool HasGrades => Grades.Values.Any();

        [JsonIgnore]
        public List<LessonProgress> LessonProgresses => Grades.Values
                                                              .SelectMany(gradeProgress => gradeProgress.Buildings.Values)
                                                              .SelectMany(buildingProgress => buildingProgress.Lessons.Values)
                                                              .ToList();

        [JsonIgnore]
        public List<ExerciseProgress> ExerciseProgresses => LessonProgresses.SelectMany(lessonProgress => lessonProgress.Games.Values).ToList();

        /// <summary>
        /// Emits this object on any change so a subscriber can save it; PlacementInfo is not
        /// merged in, so editing it alone raises nothing here.
        /// </summary>
        public IObservable<UserProgressData> ObserveAnyChange()
        {
            // Each notification is mapped to this object, so subscribers get the whole progress
            // data rather than the individual change event.
            return Observable.Merge(
                Stars.ObserveAnyChange(),
                OnboardedCutscenes.ObserveAnyChange(),
                Grades.ObserveAnyChange(),
                GradeCompetenciesLearned.ObserveAnyChange(),
                PlayerGrade.ObserveAnyChange(),
                PlayerCurrentBuilding.ObserveAnyChange(),
                TotalPlaytime.ObserveAnyChange(),
                AssessmentInteractionMistakes.ObserveAnyChange(),
                PlayerUnlockAssessment.ObserveAnyChange(),
                PlayerUnlockedFirstBuilding.ObserveAnyChange(),
                GradeIdsWithAwardedDiploma.ObserveAnyChange()
            ).Select(_ => this);
        }
        
        /// <summary>
        /// Returns true if all lessons defined in all buildings of the specified grade are completed.
        /// Returns false if any lesson is not completed.
        /// </summary>
        public bool CompletedGrade(string gradeId)
        {
            // Scans the pairs instead of calling ContainsKey, with the same outcome. A missing
            // grade logs a warning and counts as not completed; otherwise the answer is the
            // GradeProgress's own IsCompleted.
            if (!Grades.Any(gradeById => gradeById.Key == gradeId))
            {
                Debug.LogWarning($"[{GetType().Name}] CompletedGrade - No grade found with id: {gradeId}. Considering that grade as not completed.");
                return false;
            }

            return Grades[gradeId].IsCompleted;
        }

        public bool AwardedDiplomaForGrade(string gradeId)
        {
            return GradeIdsWithAwardedDiploma.Contains(gradeId);
        }

        public void MarkDiplomaForGradeAsAwarded(string gradeId)
        {
            // Skipping an existing id keeps the collection free of duplicates and avoids an Add
            // notification that ObserveAnyChange subscribers would receive.
            if (GradeIdsWithAwardedDiploma.Contains(gradeId))
            {
                // Diploma already awarded, nothing to do
                return;
            }
            
            GradeIdsWithAwardedDiploma.Add(gradeId);
        }

        public GradeProgress GetGradeProgress(string gradeId)
        {
            return Grades.ContainsKey(gradeId) ? Grades[gradeId] : null;
        }

        public ExerciseProgress GetExerciseProgress(string id)
        {
            // We'll go through each lesson and check if it contains an exercise with the given id.
            foreach (var grade in Grades.Values)
            {
                foreach (var building in grade.Buildings.Values)
                {
                    foreach (var lesson in building.Lessons.Values)
                    {
                        // Stops at the first lesson holding the id, in the dictionaries'
                        // enumeration order; the null below is reached only when no lesson holds
                        // it.
                        if (lesson.Games.ContainsKey(id))
                            return lesson.Games[id];
                    }
                }
            }

            return null;
        }

        public float GetCurrentGradeProgress()
        {
            // PlayerGrade holds a grade number, and Grade.IdFromNumber turns it into the key used
            // by Grades.
            var gradeIdByGradeNumber = Grade.IdFromNumber(PlayerGrade.Value);

            var gradeProgress = GetGradeProgress(gradeIdByGradeNumber);
            if (gradeProgress is null)
            {
                return 0.0f;
            }

            var exercisesInGrade =
                gradeProgress.Buildings.Values
                    .SelectMany(building => building.Lessons.Values)
                    .SelectMany(lesson => lesson.Games.Values);

            // exercisesInGrade is a deferred query, so the tree is walked once for the total and
            // again for the completed count.
            var totalExercisesInGrade = exercisesInGrade.Count();

            var totalCompletedExercisesInGrade = exercisesInGrade.Where(e => e.IsCompleted).Count();

            // Example: 3 completed out of 12 exercises gives 0.25. A grade with progress but no
            // exercises gives 0f / 0, which is NaN in floating point.
            return (float)totalCompletedExercisesInGrade / totalExercisesInGrade;
        }

        public void RemoveMinigameProgress(string id)
        {
            foreach (var grade in Grades.Values)
            {
                foreach (var building in grade.Buildings.Values)
                {
                    foreach (var (lessonId, lessonProgress) in building.Lessons)
                    {
                        if (lessonProgress.Games.ContainsKey(id))
                        {
                            // Only the first lesson holding the id loses it; if that leaves the
                            // lesson with no exercises, the lesson is removed from its building
                            // too.
                            lessonProgress.Games.Remove(id);
                            if (lessonProgress.Games.Count == 0)
                            {
                                building.Lessons.Remove(lessonId);
                            }

                            // Returning straight after the removal means the loops never continue
                            // over a dictionary they have just changed, and later lessons with the
                            // same id are left alone.
                            return;
                        }
                    }
                }
            }
        }

        public void SetProgressToBuilding(string targetBuildingId, int gradeNumber)
        {
            // Order matters here. The first call resets the target and every building after it.
            // UnlockAllUpToBuilding then fully opens the buildings taken before the target and
            // resets the last building taken as unlockable.
            RemoveProgressForAndAfterBuilding(targetBuildingId);
            UnlockAllUpToBuilding(targetBuildingId);

            PlayerGrade.Value = gradeNumber;
            PlayerCurrentBuilding.Value = targetBuildingId;
        }

        private void UnlockAllUpToBuilding(string targetBuildingId)
        {
            // Grades are ordered by id with the default string comparison, and buildings follow
            // each grade's dictionary order; the TakeWhile overload with the extra argument comes
            // from IEnumerableExtensions.
            var buildingsByOrder = Grades.OrderBy(grade => grade.Key)
                                         .SelectMany(grade => grade.Value.Buildings)
                                         .TakeWhile(buildingById => buildingById.Key != targetBuildingId, true);

            // The query is deferred, so SkipLast and Last each re-run it; Last throws
            // InvalidOperationException when the sequence is empty, for example when Grades holds
            // no buildings.
            var buildingsToUnlockFully = buildingsByOrder.SkipLast(1);
            var buildingToResetProgressOf = buildingsByOrder.Last().Value;

            foreach ((string _, BuildingProgress building) in buildingsToUnlockFully)
            {
                FullyUnlockBuilding(building, unlockMajorUpgrades: true);
            }

            ResetProgressOfBuilding(buildingToResetProgressOf, buildingIsUnlockable: true);
        }

        private void RemoveProgressForAndAfterBuilding(string targetBuildingId)
        {
            // Uses the same ordering as UnlockAllUpToBuilding. SkipWhile drops everything before
            // the target, so the sequence starts at it: buildings A, B, C, D with target C give C,
            // D.
            var buildingsAfterTargetInclusive = Grades.OrderBy(grade => grade.Key)
                                                      .SelectMany(grade => grade.Value.Buildings)
                                                      .SkipWhile(buildingById => buildingById.Key != targetBuildingId);

            var buildingsAfterTargetExclusive = buildingsAfterTargetInclusive.Skip(1);
            // First throws InvalidOperationException when no building has the target id, and it
            // does so before any progress has been changed.
            var nextBuildingByIdToPlay = buildingsAfterTargetInclusive.First();
            BuildingProgress nextBuildingToPlay = nextBuildingByIdToPlay.Value;

            foreach ((string _, BuildingProgress buildingToLock) in buildingsAfterTargetExclusive)
            {
                // Buildings after the target are locked with IsUnlockable false, while the target
                // itself is reset with IsUnlockable true.
                ResetProgressOfBuilding(buildingToLock, buildingIsUnlockable: false);
            }

            ResetProgressOfBuilding(nextBuildingToPlay, buildingIsUnlockable: true);

            // This SkipWhile runs over Grades in its own enumeration order, not the sorted one,
            // and skips leading grades only while they contain the target. Example: with grades
            // g1, g2, g3 enumerated in that order and the target in g1, the first buildings of g2
            // and g3 are marked unlockable if they are locked.
            var gradesAfterNextBuilding = Grades.SkipWhile(gradeById => gradeById.Value.Buildings.ContainsKey(nextBuildingByIdToPlay.Key));

            foreach ((string _, GradeProgress grade) in gradesAfterNextBuilding)
            {
                if (grade.Buildings.Any())
                {
                    KeyValuePair<string, BuildingProgress> firstBuildingInGrade = grade.Buildings.First();
                    var firstBuildingInGradeProgress = firstBuildingInGrade.Value;

                    if (firstBuildingInGradeProgress.IsLocked)
                    {
                        firstBuildingInGradeProgress.IsUnlockable = true;
                    }
                }
            }
        }

        private void FullyUnlockBuilding(BuildingProgress targetBuilding, bool unlockMajorUpgrades)
        {
            // An opened building is neither locked nor unlockable; completion flags and
            // assessments are left as they are.
            targetBuilding.IsUnlockable = false;
            targetBuilding.IsLocked = false;

            // We unlock all lessons
            var lessonsToUnlock = targetBuilding.Lessons;
            foreach ((string _, LessonProgress lessonToUnlock) in lessonsToUnlock)
            {
                lessonToUnlock.IsLocked = false;
            }

            // Unlock all exercises
            foreach ((string _, ExerciseProgress exerciseToUnlock) in lessonsToUnlock.SelectMany(lessonById => lessonById.Value.Games))
            {
                exerciseToUnlock.IsLocked = false;
            }

            // Unlock all major upgrades
            if (unlockMajorUpgrades)
            {
                // Upgrades are opened only when unlockMajorUpgrades is true, and the flag covers
                // minor upgrades as well; the one caller here passes true.
                foreach ((string _, MajorUpgradeProgress majorUpgradeById) in targetBuilding.MajorUpgrades)
                {
                    {
                        majorUpgradeById.IsLocked = false;
                    }
                }

                // Unlock all minor upgrades
                foreach ((string _, MinorUpgradeProgress minorUpgradeById) in targetBuilding.MinorUpgrades)
                {
                    minorUpgradeById.IsLocked = false;
                }
            }
        }

        private void ResetProgressOfBuilding(BuildingProgress targetBuilding, bool buildingIsUnlockable)
        {
            // Loop through the building's lessons, locking every lesson and resetting it's progress
            var lessonsToReset = targetBuilding.Lessons;
            foreach ((string _, LessonProgress lessonToReset) in lessonsToReset)
            {
                // Completion is cleared and every lesson is locked before the first lesson is
                // reopened below.
                lessonToReset.IsCompleted = false;
                lessonToReset.IsLocked = true;
            }

            var exercisesInLessons = lessonsToReset.SelectMany(lessonById => lessonById.Value.Games);
            foreach ((string _, ExerciseProgress exerciseInLesson) in exercisesInLessons)
            {
                // Every exercise in every lesson is reset and locked, including those of the first
                // lesson, which are unlocked again afterwards.
                ResetProgressOfExercise(exerciseInLesson);
            }

            // Loop through the building's major upgrades
            foreach ((string _, MajorUpgradeProgress majorUpgradeToReset) in targetBuilding.MajorUpgrades)
            {
                majorUpgradeToReset.IsLocked = true;
            }

            foreach ((string _, MinorUpgradeProgress minorUpgradeToReset) in targetBuilding.MinorUpgrades)
            {
                minorUpgradeToReset.IsLocked = true;
            }

            // Reset building
            targetBuilding.IsUnlockable = buildingIsUnlockable;
            // The building is locked whatever the flag; the flag only feeds IsUnlockable, which is
            // true for the target and false for buildings after it.
            targetBuilding.IsLocked = true;

            // Unlock the first lesson of the building
            var firstLessonInBuilding = targetBuilding.Lessons.First();
            // First uses the lessons' enumeration order and has no emptiness check, unlike the
            // assessment step, so a building without lessons makes it throw
            // InvalidOperationException.
            LessonProgress firstLessonToUnlock = firstLessonInBuilding.Value;
            firstLessonToUnlock.IsLocked = false;

            var exercisesInFirstLesson = firstLessonToUnlock.Games;
            foreach ((string _, ExerciseProgress exerciseToUnlock) in exercisesInFirstLesson)
            {
                exerciseToUnlock.IsLocked = false;
            }

            // Unlock the first assessments of the building
            if (targetBuilding.Assessments.Any())
            {
                // Only the first assessment and its exercises are opened; the Any check lets a
                // building without assessments skip this step.
                var firstAssessmentInBuilding = targetBuilding.Assessments.First();
                firstAssessmentInBuilding.IsLocked = false;

                var exercisesInFirstAssessment = firstAssessmentInBuilding.Games;
                foreach ((string _, ExerciseProgress exerciseToUnlock) in exercisesInFirstAssessment)
                {
                    exerciseToUnlock.IsLocked = false;
                }
            }

            // Unlock the first major upgrade of the building
            var firstMajorUpgradeInBuilding = targetBuilding.MajorUpgrades.First();
            // MajorUpgrades.First has no emptiness check either, so it throws for a building
            // without major upgrades.
            firstMajorUpgradeInBuilding.Value.IsLocked = false;
        }

        private void ResetProgressOfExercise(ExerciseProgress exerciseProgress)
        {
            // Clears the completion flag, counters and stars of one exercise and locks it; callers
            // then reopen the exercises that should be playable.
            exerciseProgress.IsCompleted = false;
            exerciseProgress.CurrentProgress = 0;
            exerciseProgress.IsLocked = true;
            exerciseProgress.currentInteraction = 0;
            exerciseProgress.accumulatedTotalLives = 0;
            exerciseProgress.mistakesMade = 0;
            exerciseProgress.Stars = 0;
            exerciseProgress.incorrectIteractions = 0;
        }
    }
}
