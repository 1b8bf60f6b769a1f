/*
 * Converts between the full nested progress tree and a flat save record of completed grade and
 * exercise ids plus per-assessment attempt data. PopulateUserProgressData first rebuilds the tree
 * from the curriculum through a fresh PopulateProgressDataCommand, then overlays the saved ids on
 * it. GetCompressedUserProgress walks grades, buildings, lessons and exercises to produce the
 * record. A failed assessment is saved among the completed ids with its remaining attempts, and
 * loading turns it back into an uncompleted exercise when those attempts are zero or fewer.
 */
namespace MelvoRio.CantWaitToLearn.User.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Programme.Model;
    using UniRx;
    using UnityEngine;
    using Zenject;
    using Models;
    using Helper;

    public class CompressedUserProgressTranslator
    {
        /// <summary>
        /// Zenject factory; each Create call yields a new command with its own injected providers.
        /// </summary>
        [Inject]
        private readonly PopulateProgressDataCommand.Factory populateProgressDataCommandFactory;

        /// <summary>
        /// Mistake count at which an unfinished assessment counts as failed when saving, and the
        /// base from which loaded mistake counts are rebuilt.
        /// </summary>
        private const int NumberOfMistakesToFailAssessments = 3;

        /// <summary>
        /// Order matters: the tree must exist before saved ids can be looked up in it, so the
        /// populate command runs first and everything after only changes flags on nodes it created
        /// or kept.
        /// </summary>
        public void PopulateUserProgressData(UserProgressData progressData,
            CompressedUserProgress compressedProgrammeProgress, Programme programme)
        {
            // The returned UniTask is not awaited; Execute does all its work synchronously and
            // returns an already-completed task, so the tree is ready on the next line.
            this.populateProgressDataCommandFactory.Create().Execute(progressData, programme);
            
            // Accumulated data for the user
            progressData.TotalPlaytime.Value = compressedProgrammeProgress.TotalPlaytime;
            progressData.PlayerGrade.Value = compressedProgrammeProgress.PlayerGrade;

            // A missing diploma list in the save becomes an empty reactive collection rather than
            // null.
            progressData.GradeIdsWithAwardedDiploma = new ReactiveCollection<string>(compressedProgrammeProgress.GradeIdsWithAwardedDiploma ?? new List<string>());
            
            // Going through each completed grade to mark it in the player's progress
            foreach (string gradeId in compressedProgrammeProgress.CompletedGradeIds)
            {
                progressData.GetGradeProgress(gradeId).IsCompleted = true;
            }
            foreach (string exerciseId in compressedProgrammeProgress.CompletedExerciseIds)
            {
                ExerciseProgress exercise = progressData.GetExerciseProgress(exerciseId);

                // Ids of exercises no longer in the curriculum find no node and are dropped.
                if (exercise == null)
                {
                    continue;
                }

                exercise.IsCompleted = true;
                exercise.IsLocked = false;

                // Linear search of the saved assessment records; the first record for this
                // exercise is used.
                AssessmentProgress assessment =
                    compressedProgrammeProgress.AssessmentProgress.Find(ap => ap.ExerciseId == exerciseId);

                if (assessment != null)
                {
                    exercise.IsAssessment = true;                    
                    
                    // Remaining attempts become stars again, mirroring how saving writes Stars
                    // into RemainingAttempts.
                    exercise.Stars = assessment.RemainingAttempts;

                    // Failed assessment
                    if (assessment.RemainingAttempts <= 0)
                    {
                        // Rebuilds the mistake count from the threshold: 0 remaining gives 3
                        // incorrect interactions, -1 gives 4. The exercise was listed as completed
                        // only so this record would be reached, and is reverted to not completed
                        // here.
                        exercise.incorrectIteractions = NumberOfMistakesToFailAssessments - assessment.RemainingAttempts;
                        exercise.IsCompleted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that takes the player id from the profile's reactive value.
        /// </summary>
        public CompressedUserProgress GetCompressedUserProgress(UserProfileData profileData, UserProgressData progressData)
        {
            return GetCompressedUserProgress(profileData.PlayerGuid.Value, progressData);
        }

        public CompressedUserProgress GetCompressedUserProgress(Guid playerGuid, UserProgressData progressData)
        {
            // Completed grade ids are collected up front, in the order the grades dictionary
            // enumerates them.
            List<string> completedGradeIds = progressData.Grades.Where(gradeById => gradeById.Value.IsCompleted).Select(gradeById => gradeById.Key).ToList();
            CompressedUserProgress ret = new CompressedUserProgress
            {
                PlayerGuid = playerGuid,
                PlayerGrade = progressData.PlayerGrade.Value,
                TotalPlaytime = progressData.TotalPlaytime.Value,
                CompletedExerciseIds = new List<string>(),
                AssessmentProgress = new List<AssessmentProgress>(),
                CompletedGradeIds = completedGradeIds,
                GradeIdsWithAwardedDiploma = progressData.GradeIdsWithAwardedDiploma.ToList()
            };

            foreach (GradeProgress grade in progressData.Grades.Values)
            {
                foreach (BuildingProgress building in grade.Buildings.Values)
                {
                    foreach (LessonProgress lesson in building.Lessons.Values)
                    {
                        foreach (ExerciseProgress exercise in lesson.Games.Values)
                        {
                            // A record is built for every exercise but kept only when the check
                            // further down passes, so unfilled records are discarded.
                            AssessmentProgress assessmentProgress = new AssessmentProgress();
                            if (exercise.IsCompleted)
                            {
                                // Normal gameplay
                                ret.CompletedExerciseIds.Add(exercise.Id);
                                // A completed assessment keeps its star count as remaining
                                // attempts, e.g. 2 stars saves RemainingAttempts = 2.
                                if (exercise.IsAssessment)
                                {
                                    assessmentProgress.ExerciseId = exercise.Id;
                                    assessmentProgress.RemainingAttempts = exercise.Stars;
                                }
                            }
                            else if (exercise.IsAssessment && exercise.mistakesMade >= NumberOfMistakesToFailAssessments)
                            {
                                // Failed 1st assessment
                                ret.CompletedExerciseIds.Add(exercise.Id);
                                
                                // An unfinished assessment with three or more mistakes is saved as
                                // completed along with its current stars, which lets loading find
                                // it and, with zero or fewer attempts left, mark it failed again.
                                assessmentProgress.ExerciseId = exercise.Id;
                                assessmentProgress.RemainingAttempts = exercise.Stars;
                                // Only the mistakes map entry for this exercise ends up on this
                                // record.
                                foreach (var kv in progressData.AssessmentInteractionMistakes)
                                {
                                    if (kv.Key.Equals(exercise.Id))
                                    {
                                        assessmentProgress.FailedCompetencies = kv.Value;
                                    }
                                }
                            }

                            // User has either failed a first assessment, or completed the game and the assessment
                            if (exercise.mistakesMade >= NumberOfMistakesToFailAssessments || exercise.IsCompleted && exercise.IsAssessment)
                            {
                                ret.AssessmentProgress.Add(assessmentProgress);
                            }
                        }
                    }
                }
            }

            // Exercise ids appear in walk order: grade, building, lesson, then game.
            return ret;
        }
    }
}
