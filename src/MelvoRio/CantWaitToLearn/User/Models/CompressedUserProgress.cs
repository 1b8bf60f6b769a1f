using System;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    /// <summary>
    /// Flattened form of the player's progress that keeps only ids and counters.
    /// </summary>
    [Serializable]
    public class CompressedUserProgress
    {
        /// <summary>
        /// Bind to the Player but nit required inside this json. 
        /// </summary>
        public Guid PlayerGuid { get; set; }
        
        /// <summary>
        /// We store just the root programme ID here, we can extract all we need to know from that
        /// </summary>
        public string ProgrammeId { get; set; }
        
        /// <summary>
        /// The total time played by the player to track the session
        /// </summary>
        public TimeSpan TotalPlaytime { get; set; }
        
        /// <summary>
        /// A plain grade number, kept apart from the lists of completed grade ids.
        /// </summary>
        public int PlayerGrade { get; set; }
        
        /// <summary>
        /// Only saved when the grade is completed. 
        /// </summary>
        public List<string> CompletedGradeIds { get; set; } = new List<string>();
        
        /// <summary>
        /// All the completed exercises
        /// </summary>
        public List<string> CompletedExerciseIds { get; set; }
        
        public List<string> GradeIdsWithAwardedDiploma { get; set; }
        
        /// <summary>
        /// Holds at most one entry per assessment exercise and is null until assigned.
        /// </summary>
        public List<AssessmentProgress> AssessmentProgress { get; set; }
    }
}
