/*
 * Saved state of one lesson: its exercises keyed by id plus completion and lock flags. The owning
 * building and the curriculum lesson are runtime links excluded from JSON. Id reads the lesson id
 * from the curriculum link, so that link must be assigned first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    [Serializable]
    public class LessonProgress
    {
        public Dictionary<string, ExerciseProgress> Games = new Dictionary<string, ExerciseProgress>();
        public bool IsAssessment;
        public bool RecentlyAdded;

        

        public bool IsCompleted;
        public bool IsLocked;

        [JsonIgnore]
        public BuildingProgress BuildingProgress { get; set; }
        
        [JsonIgnore]
        public Lesson CurriculumLesson { get; set; }
        
        [JsonIgnore]
        public string Id => CurriculumLesson.LessonId;
    }
}
