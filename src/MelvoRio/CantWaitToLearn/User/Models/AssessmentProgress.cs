/*
 * Serializable record of one assessment exercise's remaining attempts and the competencies the
 * player failed in it.
 */
using System;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    [Serializable]
    public class AssessmentProgress
    {
        public string ExerciseId { get; set; }
        public int RemainingAttempts { get; set; }
        public List<string> FailedCompetencies { get; set; }
    }
}
