/*
 * Holds a player's saved progress for one building: its lessons with their exercises, and its
 * minor and major upgrade states. Runtime links to the curriculum building and the owning grade
 * are left out of JSON. Exercise updates find the game by id across the lessons, change it, then
 * rerun that lesson's completion check, which records newly finished lessons and can mark the
 * grade complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    [Serializable]
    public class BuildingProgress
    {
        
        public bool IsUnlockable;
        public bool IsLocked = true;
        
        /// <summary>
        /// Collects ids of lessons that went from incomplete to complete; nothing here clears it,
        /// and it is not serialized.
        /// </summary>
        [JsonIgnore]
        public List<string> RecentlyCompletedLessonIds { get; set; } = new List<string>();

        public string Grade;
        public Dictionary<string, LessonProgress> Lessons = new Dictionary<string, LessonProgress>();
        public Dictionary<string, MinorUpgradeProgress> MinorUpgrades = new Dictionary<string, MinorUpgradeProgress>();
        public Dictionary<string, MajorUpgradeProgress> MajorUpgrades = new Dictionary<string, MajorUpgradeProgress>();

        public IEnumerable<LessonProgress> Assessments => Lessons.Values.Where(lesson => lesson.IsAssessment);

        [JsonIgnore]
        public Building CurriculumBuilding { get; set; }
        
        [JsonIgnore]
        public GradeProgress GradeProgress { get; set; }

        /// <summary>
        /// Throws if CurriculumBuilding has not been assigned, since that link is not restored from
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public string Id => CurriculumBuilding.BuildingId;
        
        /// <summary>
        /// Updates the first lesson whose games contain the id and returns that exercise; returns
        /// null when no lesson has it.
        /// </summary>
        public ExerciseProgress AddGameProgress( string id, int progress, int stars )
        {
            foreach ( var (key, lesson) in Lessons )
            {
                var gameList = Lessons[key].Games;
                if( !gameList.ContainsKey( id ) )
                    continue;

                gameList[ id ].AddProgress( progress, stars );
                CheckLessonCompleted( lesson );
                return Lessons[ key ].Games[ id ];
            }

            return null;
        }

        /// <summary>
        /// Directly set failed for assessment games
        /// </summary>
        /// <param name="id"></param>
        public void SetAssessementFailed(string id, int mistakesmade)
        {
            // Stops at the first lesson containing the id and only records the mistake count in
            // two fields; completion and stars are left untouched.
            foreach (var lessonKey in Lessons.Keys)
            {
                var lesson = Lessons[lessonKey];
                var gameList = Lessons[lessonKey].Games;
                if (!gameList.ContainsKey(id))
                {
                    continue;
                }

                gameList[id].mistakesMade = mistakesmade;
                gameList[id].incorrectIteractions = mistakesmade;
                break;
            }
        }

        /// <summary>
        /// Same lookup as AddGameProgress but overwrites the progress and returns nothing; an
        /// unknown id does nothing.
        /// </summary>
        public void SetGameProgress( string id, int progress, int stars )
        {
            foreach ( var (key, lesson) in  Lessons)
            {
                var gameList = Lessons[key].Games;
                if( !gameList.ContainsKey( id ) )
                    continue;

                gameList[ id ].SetProgress( progress, stars );
                CheckLessonCompleted( lesson );
                break;
            }
        }

        private void CheckLessonCompleted( LessonProgress lesson )
        {
            //check if the lesson is complete
            var allComplete = true;
            // A lesson with no games leaves allComplete true and so counts as complete.
            foreach ( var key in lesson.Games.Keys )
            {
                var game = lesson.Games[ key ];
                if( game.IsCompleted )
                    continue;

                allComplete = false;
                break;
            }

            var wasAlreadyComplete = lesson.IsCompleted;
            lesson.IsCompleted = allComplete;

            // True only on the false-to-true transition, so a lesson completed again is not
            // recorded twice.
            var isNowComplete = !wasAlreadyComplete && allComplete;

            if ( isNowComplete )
                RecentlyCompletedLessonIds.Add( lesson.Id );

            // Goes through the lesson's own BuildingProgress link, which must be set, to mark that
            // grade complete.
            if( isNowComplete && lesson.CurriculumLesson.IsLastLessonOfTheGrade )
                lesson.BuildingProgress.GradeProgress.IsCompleted = true;

            // Indexes by the lesson's Id, so the lesson must be stored under that key or this
            // throws.
            if ( allComplete )
                Lessons[ lesson.Id ].IsLocked = false;
        }

        public ExerciseProgress GetMinigameProgress( string id )
        {
            foreach ( var key in Lessons.Keys )
            {
                var gameList = Lessons[key].Games;
                if( !gameList.ContainsKey( id ) )
                    continue;

                return Lessons[ key ].Games[ id ];
            }
            
            return null;
        }

        /// <summary>
        /// True when the building has no assessment lessons, since All on an empty sequence is
        /// true.
        /// </summary>
        public bool AreAllAssessmentsCompleted() => Assessments.All(a => a.IsCompleted);
    }
}
