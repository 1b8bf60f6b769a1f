/*
 * Saved progress for one grade, with buildings keyed by id and runtime links to the owning user
 * progress and the curriculum grade; Id throws until CurriculumGrade is set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    [Serializable]
    public class GradeProgress
    {
        public bool IsCompleted { get; set; }

        public Dictionary<string,BuildingProgress> Buildings = new Dictionary<string, BuildingProgress>();
        
        [JsonIgnore]
        public UserProgressData UserProgressData { get; set; }
        
        [JsonIgnore]
        public MelvoRio.CantWaitToLearn.Grades.Grade CurriculumGrade { get; set; }
        
        [JsonIgnore]
        public string Id => CurriculumGrade.GradeId;

    }
}
