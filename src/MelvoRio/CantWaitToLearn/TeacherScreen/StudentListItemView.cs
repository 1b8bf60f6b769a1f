/*
 * Displays one row of the teacher's student list: name, grade, total play time and grade progress,
 * plus a button and a selection toggle whose events are passed on with the player's Guid. The
 * four-argument Populate fills the row from profile and progress data. The StudentData-only
 * overload fills it from roster data and shows dashes in place of the missing values.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
	public class StudentListItemView : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI nameLabel;
		[SerializeField] private TextMeshProUGUI gradelabel;
		[SerializeField] private TextMeshProUGUI timePlayedLabel;
		[SerializeField] private Slider progression;
		[SerializeField] private Button userButton;
		[SerializeField] private Toggle selectionToggle;
		public Action<Guid> OnItemClicked;
		public Action<Guid, bool, Toggle> OnSelectionValueChanged { get; set; }

		private UserProfileData userData;
		private UserProgressData userProgressData;

		public StudentData StudentData { get; private set; }
		public string UserGoogleId => StudentData.Id;
		public bool IsSelected => selectionToggle.isOn;

		/// <summary>
		/// Reads the profile given to the four-argument Populate. The StudentData-only overload
		/// does not set it.
		/// </summary>
		public Guid PlayerGuid => userData.PlayerGuid.Value;
		public string PlayerName => userData.PlayerName.Value;

		private void Start()
		{
			userButton.onClick.AddListener(UserButtonClicked);
			selectionToggle.onValueChanged.AddListener(OnSelectionChanged);
		}

		private void UserButtonClicked()
		{
			OnItemClicked?.Invoke(userData.PlayerGuid.Value);
		}

		private void OnSelectionChanged(bool value)
		{
			OnSelectionValueChanged(userData.PlayerGuid.Value, value, selectionToggle);
		}

		public void Populate(UserProfileData userData, UserProgressData userProgressData, StudentData studentData, PlacementData placementData)
		{
			StudentData = studentData;

			this.userData = userData;
			// Falls back to the roster name when the profile has no player name.
			if (string.IsNullOrEmpty(userData.PlayerName.Value))
			{
				nameLabel.text = studentData.Name;
			}
			else
			{
				nameLabel.text = userData.PlayerName.Value;
			}
			this.userProgressData = userProgressData;

			if (this.userProgressData != null)
			{
				gradelabel.text = userProgressData.PlayerGrade.Value.ToString();
				var totalPlaytime = userProgressData.TotalPlaytime.Value;
				// Hours are the truncated total hours and minutes are the 0–59 component, so 1 day
				// 2 h 5 m gives "26h 5m".
				timePlayedLabel.text = string.Format("{0}h {1}m", (int)totalPlaytime.TotalHours, totalPlaytime.Minutes);
				// Without grades the slider shows 0 and GetCurrentGradeProgress is not called.
				progression.value = userProgressData.HasGrades ? userProgressData.GetCurrentGradeProgress() : 0f;
			}
			else
			{
				timePlayedLabel.text = "0h 0m";
				progression.value = 0f;
			}
		}

		public void Populate(StudentData studentData)
		{
			StudentData = studentData;
			nameLabel.text = studentData.Name;
			timePlayedLabel.text = "-";
			gradelabel.text = "-";
			progression.value = 0f;
		}

		public void SetSelection(bool value, bool notify = false)
		{
			if (notify)
			{
				// Setting isOn fires onValueChanged, which reaches OnSelectionChanged and the
				// parent's handler. The other branch changes the toggle silently.
				selectionToggle.isOn = value;
			}
			else
			{
				selectionToggle.SetIsOnWithoutNotify(value);
			}
		}
	}
}
