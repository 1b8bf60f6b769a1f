/*
 * Drives the teacher's student overview panel. It builds one StudentListItemView per roster
 * student and passes class, programme, refresh, placement, grade and row clicks to outside
 * listeners through its Action fields. Selection uses two lists. studentListItemViews backs
 * select-all and GetSelectedStudents. toggles holds the select-all toggle plus every row toggle
 * that has changed at least once, and it decides whether the edit placement button is
 * interactable. Class, programme and refresh changes notify listeners first and then clear the
 * selection. Clear destroys the row objects, which PopulateUsers does not do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
	public class StudentOverviewView : MonoBehaviour
	{
		public Action<int> ProgrammeSelected;
		public Action<int> ClassSelected;
		public Action PanelEnabled;
		public Action RefreshButtonClicked;
		public Action EditPlacementButtonClicked;
		public Action SetGradeButtonClicked;
		public Action<Guid> StudentListItemClicked;

		[SerializeField] private Transform studentListContent;
		[SerializeField] private GameObject studentItemPrefab;
		[SerializeField] private ClassProgrammeSelectionView classProgrammeSelectionView;
		[SerializeField] private GameObject setGradeWarningPanel;
		[SerializeField] private GameObject loading;
		[SerializeField] private Button setGradeButton;
		[SerializeField] private GameObject loadingPanel;
		[SerializeField] private GameObject placeholderPanel;
		[SerializeField] private GameObject noStudentsWarningPanel;
		[SerializeField] private Button refreshButton;
		[SerializeField] private Button editPlacementButton;
		[SerializeField] private Toggle selectAllStudentsToggle;
		/// <summary>
		/// Injected by Zenject. Start reads it, so injection has to happen before Start runs.
		/// </summary>
		[Inject] private readonly FeatureFlags featureFlags;

		/// <summary>
		/// Only toggles in this list affect the edit placement button. Row toggles are added when
		/// they first change, in OnStudentListItemSelectionChanged.
		/// </summary>
		private List<Toggle> toggles = new List<Toggle>();
		private List<StudentListItemView> studentListItemViews = new List<StudentListItemView>();

		public void OnEnable()
		{
			PanelEnabled?.Invoke();
		}

		private void Start()
		{
			classProgrammeSelectionView.ProgrammeButtonClicked += OnProgrammeSelected;
			classProgrammeSelectionView.ClassSelectionChanged += OnClassSelectionChanged;

			refreshButton.onClick.AddListener(OnRefreshButtonClicked);
			editPlacementButton.onClick.AddListener(OnEditPlacementButtonClicked);
			selectAllStudentsToggle.onValueChanged.AddListener(OnSelectAllStudentsToggleClicked);
			setGradeButton.onClick.AddListener(OnSetGradeButtonClicked);

			
			// Highlights the first programme button without animation.
			classProgrammeSelectionView.HighlightButton(0, false);

			// The select-all toggle is tracked from the start, so turning it on enables the edit
			// placement button even before any row toggle has been added.
			toggles.Add(selectAllStudentsToggle);
			selectAllStudentsToggle.onValueChanged.AddListener((a) => 
			{
				UpdateButtonInteractability();
			});

			// Stays disabled until a tracked toggle is on.
			editPlacementButton.interactable = false;

			if (featureFlags.EnablePlacementFeature == false)
			{
				selectAllStudentsToggle.gameObject.SetActive(false);
				editPlacementButton.gameObject.SetActive(false);
			}
		}

		public IEnumerable<StudentData> GetSelectedStudents()
		{
			// The query is lazy, so it reads each row's toggle when enumerated, not when this
			// method is called.
			return studentListItemViews.Where(studentListItemView => studentListItemView.IsSelected)
				.Select(studentListItemView => studentListItemView.StudentData);
		}

		public void ShowPlaceholderPanel(bool show)
		{
			if (placeholderPanel != null)
			{
				placeholderPanel.SetActive(show);
			}
		}

		public void ShowNoStudentsWarningPanel(bool show)
		{
			if (noStudentsWarningPanel != null)
			{
				noStudentsWarningPanel.SetActive(show);
			}
		}

		public void ShowGradeWarningPanel(bool show)
		{
			if (setGradeWarningPanel != null)
			{
				setGradeWarningPanel.SetActive(show);
			}
		}

		private void OnSetGradeButtonClicked()
		{
			SetGradeButtonClicked?.Invoke();
		}

		private void OnStudentListItemClicked(Guid userId)
		{
			StudentListItemClicked?.Invoke(userId);
		}

		private void OnStudentListItemSelectionChanged(Guid userId, bool selected, Toggle newToggle)
		{
			// Any manual change to a row turns off select-all without firing its listeners.
			selectAllStudentsToggle.SetIsOnWithoutNotify(false);

			// The first change of a row's toggle adds it to toggles. Its new listener only fires
			// from the next change on, so interactability is updated directly here.
			if (!toggles.Contains(newToggle))
			{
				toggles.Add(newToggle);

				newToggle.onValueChanged.AddListener((a) =>
				{
					UpdateButtonInteractability();
				});

				UpdateButtonInteractability();
			}
		}

		private void OnProgrammeSelected(int index)
		{
			ProgrammeSelected?.Invoke(index);
			// The selection is cleared after the listeners have run.
			SetSelectionOfAllStudents(false);
		}

		private void OnRefreshButtonClicked()
		{
			RefreshButtonClicked?.Invoke();
			SetSelectionOfAllStudents(false);
		}

		private void OnEditPlacementButtonClicked()
		{
			EditPlacementButtonClicked?.Invoke();
		}

		private void OnSelectAllStudentsToggleClicked(bool selected)
		{
			SetSelectionOfAllStudents(selected);
		}

		private void OnClassSelectionChanged(int index)
		{
			ClassSelected?.Invoke(index);
			SetSelectionOfAllStudents(false);
		}

		private void SetSelectionOfAllStudents(bool selected)
		{
			foreach (var student in studentListItemViews)
			{
				// Rows change silently, so OnStudentListItemSelectionChanged does not run for them
				// and none of them is added to toggles. The edit button follows the select-all
				// toggle instead.
				student.SetSelection(selected);
			}
			selectAllStudentsToggle.SetIsOnWithoutNotify(selected);
		}

		public void Clear()
		{
			SetSelectionOfAllStudents(false);
			// Remove all items
			foreach (Transform child in studentListContent.transform)
			{
				// Destroy takes effect at the end of the frame, and studentListItemViews still
				// refers to these rows until the next PopulateUsers.
				Destroy(child.gameObject);
			}

			ShowNoStudentsWarningPanel(false);
			ShowPlaceholderPanel(true);
		}

		public void PopulateClassSelection(List<CourseData> courseData)
		{
			classProgrammeSelectionView.PopulateClassSelection(courseData);
		}

		public void PopulateUsers(List<UserProfileData> users, Dictionary<Guid, UserProgressData> progressData, 
			List<StudentData> Studentsdata, IEnumerable<PlacementData> programmePlacementDatas)
		{
			// Only the list is reset. Earlier row objects stay under studentListContent unless
			// Clear destroyed them.
			studentListItemViews.Clear();

			foreach (var student in Studentsdata)
			{
				StudentListItemView entry = Instantiate(studentItemPrefab, studentListContent).GetComponent<StudentListItemView>();

				UserProfileData userProfileData = new UserProfileData();

				// The last user whose external id matches the student and who has a progress entry
				// wins. With no match the row gets a new UserProfileData.
				foreach (var user in users)
				{
					if (user.ExternalServiceId.Value == student.Id && progressData.ContainsKey(user.PlayerGuid.Value))
					{
						userProfileData = user;
					}
				}

				var studentPlacementData = programmePlacementDatas != null ? programmePlacementDatas
					.FirstOrDefault(placementData => placementData.PlayerId == student.Id) : null;

				UserProgressData userProgressData = null;
				// TryGetValue leaves userProgressData null when there is no entry, and Populate
				// then shows zero play time and zero progress.
				progressData.TryGetValue(userProfileData.PlayerGuid.Value, out userProgressData);

				entry.Populate(userProfileData, userProgressData, student, studentPlacementData);

				entry.OnItemClicked = OnStudentListItemClicked;
				entry.OnSelectionValueChanged = OnStudentListItemSelectionChanged;
				studentListItemViews.Add(entry);
			}
		}

		public void HighlightProgrammeSelection(int index, bool useAnimation)
		{
			classProgrammeSelectionView.HighlightButton(index, useAnimation);
		}

		public void PopulateProgrammeButtons(List<Programme.Model.Programme> programmes)
		{
			classProgrammeSelectionView.Populate(programmes);
		}

		public void UpdateSelectionState(bool isInteractable)
		{
			classProgrammeSelectionView.UpdateInteractionState(isInteractable);
			selectAllStudentsToggle.interactable = isInteractable;
			loadingPanel.SetActive(!isInteractable);

			// The edit button changes only if some tracked toggle is on, and then it follows
			// isInteractable. Otherwise it keeps its current state.
			foreach (var toggle in toggles)
			{
				if (toggle.isOn)
				{
					editPlacementButton.interactable = isInteractable;
					break;
				}
			}
		}

		public void SelectClassByIndex(int index)
		{
			classProgrammeSelectionView.SelectClassByIndex(index);
		}

		private void UpdateButtonInteractability()
		{
			// Enables the edit button when any tracked toggle is on, including select-all.
			foreach (var toggle in toggles)
			{
				if (toggle.isOn)
				{
					editPlacementButton.interactable = true;
					return;
				}
			}

			editPlacementButton.interactable = false;
		}
	}
}
