/*
 * Builds one lesson progression row per student, colours it from a repeating palette, and forwards
 * per-lesson results and exercise checkmark layouts to the rows of matched players. Populate links
 * each student to a player guid by comparing external ids with the profile list, and the position
 * of the matching profile picks the row colour. SetUserResult, ShowExerciseCheckmarks and
 * HideExerciseCheckmarks only reach rows registered in that mapping.
 */
using IEnumerableExtensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Models;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class LessonResultsView : MonoBehaviour
    {
        [Inject] private DiContainer container = null;

        [SerializeField] private StudentLessonProgressionView studentLessonProgressionItemTemplate = null;
        [SerializeField] private RectTransform studentProgressionParent = null;

        [SerializeField] private Color[] alternatingColorSequence = null;

        private Dictionary<Guid, StudentLessonProgressionView> studentProgressions = new Dictionary<Guid, StudentLessonProgressionView>();

        private void Start ()
        {
            studentLessonProgressionItemTemplate.gameObject.SetActive(false);
        }

        public void Populate (IEnumerable<UserProfileData> profileDataByUsers, List<StudentData> studentsData)
        {
            foreach (var student in studentsData)
            {
                var studentProgresion = container.InstantiatePrefabForComponent<StudentLessonProgressionView>(studentLessonProgressionItemTemplate, studentProgressionParent);
                studentProgresion.gameObject.SetActive(true);
                // Provisional colour, replaced below once the matching profile's position is
                // known.
                studentProgresion.SetBackgroundColor(GetColorForIndex(0));

                // Both keep their defaults when no profile matches, giving Guid.Empty and colour
                // index 0; with several matches the last one wins.
                var user = default(Guid);
                var userIndex = 0;
                foreach ((var profile, int index) in profileDataByUsers.WithIndex())
                {
                    if (profile.ExternalServiceId.Value != student.Id)
                    {
                        continue;
                    }

                    user = profile.PlayerGuid.Value;
                    userIndex = index;
                }

                // The colour follows the profile's position in the profile list, not the student's
                // position in studentsData.
                studentProgresion.SetBackgroundColor(GetColorForIndex(userIndex));

                // Unmatched students keep a visible row that never receives results.
                // Dictionary.Add throws if two students resolve to one guid.
                if (user != Guid.Empty)
                {
                    studentProgressions.Add(user, studentProgresion);
                }
            }
        }

        /// <summary>
        /// Unknown guids are ignored. Otherwise three updates run on the same row: lesson progress
        /// first, then the starting-point and before-starting-point markers.
        /// </summary>
        public void SetUserResult (Guid userId, Lesson curriculumLesson, LessonProgress lessonProgress, bool lastPlayedLesson, bool isStartingPoint, bool isBeforeStartingPoint)
        {
            if(!studentProgressions.ContainsKey(userId))
            {
                return;
            }

            var studentProgressionView = studentProgressions[userId];
            studentProgressionView.SetProgress(curriculumLesson, lessonProgress, lastPlayedLesson);
            studentProgressionView.ShowAsStartingPoint(isStartingPoint);
            studentProgressionView.ShowAsBeforeStartingPoint(isBeforeStartingPoint);
        }

        public void SetHeight (float height)
        {
            studentProgressionParent.sizeDelta = new Vector2(studentProgressionParent.sizeDelta.x, height);
            LayoutRebuilder.ForceRebuildLayoutImmediate(studentProgressionParent);
        }

        public void ShowExerciseCheckmarks (float topMargin, Dictionary<string, float> heightsByExerciseId)
        {
            foreach (var studentProgression in studentProgressions)
            {
                studentProgression.Value.ShowExerciseCheckmarks(topMargin, heightsByExerciseId);
            }
        }
        
        public void HideExerciseCheckmarks ()
        {
            foreach (var studentProgression in studentProgressions)
            {
                studentProgression.Value.HideExerciseCheckmarks();
            }
        }

        /// <summary>
        /// Wraps the index around the palette: with two colours, indices 0, 1, 2, 3 map to colours
        /// 0, 1, 0, 1.
        /// </summary>
        private Color GetColorForIndex (int index)
        {
            return alternatingColorSequence[index % alternatingColorSequence.Length];
        }
    }
}
