/*
 * Tracks one exercise's progress: ordinary exercises fill CurrentProgress toward MaxProgress,
 * while assessments complete on any report and keep a star count.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    [Serializable]
    public class ExerciseProgress
    {
        public const int NumberOfRewardsperAssessment = 3;
        
        public bool IsAssessment;
        public string Id;
        public string[] Rewards = new string[NumberOfRewardsperAssessment];
        public bool IsCompleted;
        public int CurrentProgress;
        public int MaxProgress = 400;

        [JsonIgnore] public LessonProgress LessonProgress { get; set; }
        public bool IsLocked;

        public string[] Competencies;

        public int currentInteraction;
        public int accumulatedTotalLives;
        public int mistakesMade;
        public int Stars;
        public int incorrectIteractions;
        public Dictionary<string, object> migrationData = new Dictionary<string, object>();
        
        /// <summary>
        /// For ordinary exercises, adds amount and clamps it: 300 plus 150 with MaxProgress 400
        /// gives 400 and completes, and later calls change nothing. Assessments ignore amount, keep
        /// the higher of the old and new stars, and complete.
        /// </summary>
        public void AddProgress( int amount, int stars )
        {
            if (!IsCompleted && !IsAssessment)
            {
                CurrentProgress += amount;
                if (CurrentProgress > MaxProgress)
                    CurrentProgress = MaxProgress;
                IsCompleted = CurrentProgress >= MaxProgress;
            }
            else if (IsAssessment)
            {
                Stars = ((stars > Stars) ? stars : Stars);
                IsCompleted = true;
            }
        }
        
        /// <summary>
        /// Overwrites without clamping, so a lower amount can turn a completed exercise back to
        /// incomplete; assessments take the given stars even if lower.
        /// </summary>
        public void SetProgress( int amount, int stars )
        {
            if (!IsAssessment)
            {
                CurrentProgress = amount;
                IsCompleted = CurrentProgress >= MaxProgress;
            }
            else
            {
                Stars = stars;
                IsCompleted = true;
            }

        }
    }
}
