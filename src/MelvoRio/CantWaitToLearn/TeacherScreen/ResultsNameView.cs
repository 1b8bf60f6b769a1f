/*
 * Sets a student's result label to the student's name, then replaces it with the player name from
 * the profile whose external id matches, when that name is not empty; with several matches the
 * last non-empty name is shown.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class ResultsNameView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI userLabel = null;

        public void Populate (StudentData student, IEnumerable<UserProfileData> users)
        {
            userLabel.text = student.Name;

            foreach (var user in users)
            {
                if (student.Id == user.ExternalServiceId.Value && !string.IsNullOrEmpty(user.PlayerName.Value))
                {
                    userLabel.text = user.PlayerName.Value;
                }
            }
        }
    }
}
