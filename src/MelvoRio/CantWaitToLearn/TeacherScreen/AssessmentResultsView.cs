/*
 * Builds one progression row per student and routes later assessment results to the row of the
 * matching player. Populate clones the hidden template under the parent, resets each clone to the
 * uninitialized look, and maps the student to a player guid through the profile list.
 * SetUserResult then finds the row by that guid. Rows and the mapping are never cleared, so each
 * Populate call adds to the existing set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.User.Models;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class AssessmentResultsView : MonoBehaviour
    {
        [Inject] private DiContainer container = null;

        [SerializeField] private StudentAssessmentProgressionView studentAssessmentProgressionItemTemplate = null;
        [SerializeField] private RectTransform studentProgressionParent = null;

        private Dictionary<Guid, StudentAssessmentProgressionView> studentProgressions = new Dictionary<Guid, StudentAssessmentProgressionView>();

        // Start is called before the first frame update
        private void Start ()
        {
            // The template exists only to be cloned, so hiding it keeps it out of the list; each
            // clone is activated explicitly in Populate.
            studentAssessmentProgressionItemTemplate.gameObject.SetActive(false);
        }

        public void Populate (IEnumerable<UserProfileData> profileDataByUsers, List<StudentData> studentsData)
        {
            foreach (var student in studentsData)
            {
                var studentProgressionTasks = container.InstantiatePrefabForComponent<StudentAssessmentProgressionView>(studentAssessmentProgressionItemTemplate, studentProgressionParent);
                studentProgressionTasks.SetUninitialized();
                studentProgressionTasks.gameObject.SetActive(true);

                // Stays Guid.Empty when no profile's external id equals the student id; if several
                // profiles match, the last one wins because the loop doesn't stop.
                var user = default(Guid);
                foreach (var profile in profileDataByUsers)
                {
                    if (profile.ExternalServiceId.Value != student.Id)
                    {
                        continue;
                    }

                    user = profile.PlayerGuid.Value;
                }

                // Unmatched students still get a visible row, but it is never registered, so it
                // keeps the uninitialized look. Dictionary.Add throws if two students resolve to
                // the same guid.
                if (user != Guid.Empty)
                {
                    studentProgressions.Add(user, studentProgressionTasks);
                }
            }
        }

        /// <summary>
        /// Results for guids with no registered row are ignored.
        /// </summary>
        public void SetUserResult (Guid userId, UserProgressData userProgressData, LessonProgress lessonProgress)
        {
            if (studentProgressions.ContainsKey(userId))
            {
                studentProgressions[userId].SetProgress(userProgressData, lessonProgress);
            }
        }

        public void SetHeight (float height)
        {
            studentProgressionParent.sizeDelta = new Vector2(studentProgressionParent.sizeDelta.x, height);
            LayoutRebuilder.ForceRebuildLayoutImmediate(studentProgressionParent);
        }
    }
}
