namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    using Cdm.Authentication.Clients;
    using Cysharp.Threading.Tasks;
    using IEnumerableExtensions;
    using Polyglot;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;
    using MelvoRio.CantWaitToLearn.Classroom;
    using MelvoRio.CantWaitToLearn.Grades;
    using MelvoRio.CantWaitToLearn.Localization;
    using MelvoRio.CantWaitToLearn.Programme.Model;
    using MelvoRio.CantWaitToLearn.User.Models;
    using Zenject;

    public class TeacherScreenView : MonoBehaviour
    {
        public Action PanelEnabled;
        public Action RefreshButtonClicked;
        public Action<int> ProgrammeChanged;
        public Action<int> ClassChanged;
        public Action<Grade> gradeChanged;

        /// <summary>
        /// Injected.
        /// </summary>
        [Inject] private DiContainer container;

        /// <summary>
        /// Injected.
        /// </summary>
        [Inject] private LocalizationProvider localizationProvider;

        /// <summary>
        /// Injected.
        /// </summary>
        [Inject] private GradeDataProvider gradeDataProvider;

        /// <summary>
        /// Gets the scrollview
        /// </summary>
        public ScrollRect ResultsScrollView => this.resultsScrollView;

        /// <summary>
        /// Gets the viewport
        /// </summary>
        public RectTransform ResultsViewport => this.resultsViewport;

        [SerializeField] private ClassProgrammeSelectionView programmeSelection;

        [SerializeField] private TMP_Dropdown gradeSelection;

        [SerializeField] private LocalizedTextMeshProUGUI buildingLabel;

        [Space(10)]
        [SerializeField] private LessonResultsView lessonResultsItemTemplate;

        [SerializeField] private AssessmentResultsView assessmentResultsItemTemplate;

        [SerializeField] private BuildingSeparator buildingSeperatorPrefab;

        [Space(10)]
        [SerializeField] private AssessmentItemView assessmentItemTemplate;

        [SerializeField] private LessonItemView lessonItemTemplate;

        [SerializeField] private ResultsNameView studentNameItemPrefab;

        [SerializeField] private ScrollRect resultsScrollView;

        [SerializeField] private RectTransform resultsViewport;

        [SerializeField] private Transform lessonResultsList;

        [SerializeField] private RectTransform lessonList;

        [SerializeField] private Transform studentList;

        [SerializeField] private GameObject noStudentsWarningPanel;

        [SerializeField] private GameObject loadingPanel;

        [SerializeField] private Button refreshButton;

        /// <summary>
        /// All created building separator item views.
        /// </summary>
        private List<BuildingSeparator> buildingSeparators = new List<BuildingSeparator>();

        /// <summary>
        /// Mapping of lesson id -> lesson results view.
        /// </summary>
        /// <typeparam name="string">Lesson id</typeparam>
        /// <typeparam name="LessonResultsView">Instance of the lesson results view</typeparam>
        private Dictionary<string, LessonResultsView> lessonsResultViewsByLessonId = new Dictionary<string, LessonResultsView>();


        /// <summary>
        /// Mapping of lesson id -> assessment results view.
        /// </summary>
        /// <typeparam name="string">Lesson id</typeparam>
        /// <typeparam name="AssessmentResultsView">Instance of the assessment lesson results view</typeparam>
        private Dictionary<string, AssessmentResultsView> assessmentsResultViewsByLessonId = new Dictionary<string, AssessmentResultsView>();

        /// <summary>
        /// Mapping of lesson id -> lesson item view.
        /// </summary>
        /// <typeparam name="string">Lesson id</typeparam>
        /// <typeparam name="LessonItemView">Instance of the lesson item view</typeparam>
        private Dictionary<string, LessonItemView> lessonsItemViewsByLessonId = new Dictionary<string, LessonItemView>();

        /// <summary>
        /// Mapping of lesson id -> assessment item view.
        /// </summary>
        /// <typeparam name="string">Lesson id</typeparam>
        /// <typeparam name="AssessmentItemView">Instance of the lesson item view</typeparam>
        private Dictionary<string, AssessmentItemView> assessmentItemViewsByLessonId = new Dictionary<string, AssessmentItemView>();

        /// <summary>
        /// Mapping of student user id -> results name view.
        /// </summary>
        /// <typeparam name="Guid">The user's guid.</typeparam>
        /// <typeparam name="ResultsNameView">The instance of the name view.</typeparam>
        private Dictionary<Guid, ResultsNameView> resultsNameViewsByUserGuid = new Dictionary<Guid, ResultsNameView>();

        /// <summary>
        /// All results name views for students matched by name.
        /// </summary>
        private List<ResultsNameView> resultsNameByStudentName = new List<ResultsNameView>();

        private IEnumerable<Grade> selectableGrades;


        /// <summary>
        /// Returns the last non-assessment lesson with at least one completed exercise.
        /// </summary>
        /// <param name="progressData">The user's progress data.</param>
        /// <returns>The last played lesson, or an empty lesson progress if it could not be determined.</returns>
        private LessonProgress GetLastPlayedLesson(UserProgressData progressData)
        {
            var lastPlayedLesson = new LessonProgress(); // used to mark the last played lesson

            foreach (GradeProgress grade in progressData.Grades.Values)
            {
                foreach (BuildingProgress building in grade.Buildings.Values)
                {
                    foreach (LessonProgress lesson in building.Lessons.Values)
                    {
                        if (lesson.Games.Any(i => i.Value.IsCompleted) && !lesson.IsAssessment)
                        {
                            lastPlayedLesson = lesson;
                        }
                    }
                }
            }
            return lastPlayedLesson;
        }


        // ---- LIFECYCLE METHODS ---- //

        private void Start()
        {
            this.programmeSelection.ProgrammeButtonClicked += OnProgrammeChanged;
            this.programmeSelection.ClassSelectionChanged += OnClassChanged;
            this.gradeSelection.onValueChanged.AddListener(this.OnGradeDropdownChanged);

            this.refreshButton.onClick.AddListener(this.OnRefreshButtonClicked);

            this.lessonItemTemplate.gameObject.SetActive(false);
            this.assessmentItemTemplate.gameObject.SetActive(false);
            this.lessonResultsItemTemplate.gameObject.SetActive(false);
            this.assessmentResultsItemTemplate.gameObject.SetActive(false);
        }

        private async void OnEnable()
        {
            this.PanelEnabled?.Invoke();

            // do this to prevent the check mark gameobject from being positioned incorrectly
            await this.UpdateLayoutOnNextFrame();
        }

        // ---- UI EVENT LISTENERS ---- //

        private void OnProgrammeChanged(int index)
        {
            this.ProgrammeChanged?.Invoke(index);
        }

        private void OnClassChanged(int index)
        {
            this.ClassChanged?.Invoke(index);
        }

        private void OnRefreshButtonClicked()
        {
            this.RefreshButtonClicked?.Invoke();
        }

        private void OnGradeDropdownChanged(int index)
        {
            // Index refers to the selectable grade list, which holds the same grades as the
            // options; an index past the end gives null.
            var grade = this.selectableGrades.Skip(index).FirstOrDefault();

            // Set value again because of out of bounds check for selecting a grade that can't be selected
            this.gradeSelection.value = index;
            this.gradeSelection.RefreshShownValue();

            this.gradeChanged?.Invoke(grade);
        }


        // ----------- DISPLAY METHODS -------------//

        /// <summary>
        /// Sets the horizontal position of all the student (results) names and the lesson result icons together
        /// </summary>
        /// <param name="posX">The new horizontal position</param>
        public void SetNamesHorizontalPosition(float posX)
        {
            var studentPos = this.studentList.position;
            // Only x is replaced so the vertical placement of the name column stays driven by its
            // own layout.
            studentPos.x = posX;

            this.studentList.position = studentPos;
        }

        /// <summary>
        /// Sets the vertical position of the lesson items
        /// </summary>
        /// <param name="posY">The new vertical position</param>
        public void SetLessonsVerticalPosition(float posY)
        {
            var lessonPos = this.lessonList.position;
            // Only y is replaced so the lesson column keeps its horizontal placement while
            // following the vertical scroll.
            lessonPos.y = posY;

            this.lessonList.position = lessonPos;
        }

        /// <summary>
        /// Shows or hides the panel indicating no students found.
        /// </summary>
        /// <param name="show">True, to show it, false otherwise.</param>
        public void ShowNoStudentsWarningPanel(bool show)
        {
            this.noStudentsWarningPanel.SetActive(show);
        }

        /// <summary>
        /// Updates the current building label with the building's info and index.
        /// </summary>
        /// <param name="building">The building to get the name/desctipion from</param>
        /// <param name="buildingIndex">The index of the building in the grades building list.</param>
        public void UpdateBuildingLabel(Building building, int buildingIndex)
        {
            var buildingName = this.localizationProvider.GetText(building.DescriptionLocalizationKey);

            // The label shows a one-based building number, so index 0 is shown as building 1.
            this.buildingLabel.SetParameters(buildingIndex + 1, buildingName);
        }

        /// <summary>
        /// Returns the relative y position of the building with the given index.
        /// </summary>
        /// <param name="index">The building index to retrieve the relative array posiiton for.</param>
        /// <returns>The relative y positon, or zero if none is found for the given index.</returns>
        public float GetRelativeYPositionOfSeperator(int index)
        {
            // An index with no separator yields 0, which also happens before Populate has run or
            // after Clear.
            if (this.buildingSeparators.Count <= index) return 0.0f;

            // Negated because the viewport's local y grows upwards, while the offset down the list
            // should be positive.
            return -this.resultsViewport.InverseTransformPoint(this.buildingSeparators[index].transform.position).y;
        }

        /// <summary>
        /// Calculates the normalized relative y position of the building separator with the given index in the result list.
        /// </summary>
        /// <param name="index">The index of the building in the array.</param>
        /// <returns>The normalized relative y position, or zero if none is found for the index.</returns>
        public float GetNormalizedRelativeSeperatorYPos(int index)
        {
            // Dividing by the viewport height gives a fraction; a separator 300 units down in a
            // 600 unit viewport gives 0.5.
            return this.GetRelativeYPositionOfSeperator(index) / this.resultsViewport.rect.height;
        }

        /// <summary>
        /// Populates the selection programme
        /// </summary>
        public void PopulateProgrammeSelection(List<Programme> programmes)
        {
            // show and repopulate class data
            this.gameObject.SetActive(true);
            // The view is switched on so the selection can build its items, then switched off
            // again, so callers must show the panel themselves afterwards.
            this.programmeSelection.Populate(programmes);
            this.gameObject.SetActive(false);
        }

        public void PopulateClassSelection(List<CourseData> courseData)
        {
            this.programmeSelection.PopulateClassSelection(courseData);
        }

        public void PopulateGradeSelection(IEnumerable<Grade> grades)
        {
            this.selectableGrades = grades.Where(grade => grade.BuildingReferences.Any());

            this.gradeSelection.ClearOptions();

            // Grades without building references get no option, matching selectableGrades.
            var options = grades
                .Where(grade => grade.BuildingReferences.Any())
                .Select(grade =>
                { 
                    return this.localizationProvider.GetTextFormat("curriculum-overview-grade-selection-item", grade.Number);
                })
                .ToList(); ;

            this.gradeSelection.AddOptions(options);
            this.gradeSelection.RefreshShownValue();
        }

        /// <summary>
        /// Selects the given grade in the grade selection.
        /// </summary>
        /// <param name="grade">The grade to select.</param>
        public void SelectGradeInSelection(Grade grade)
        {
            // IndexOf returns -1 for a grade not in the list, and that value is passed to the
            // dropdown unchanged.
            var index = this.selectableGrades.ToList().IndexOf(grade);

            this.gradeSelection.value = index;
        }

        /// <summary>
        /// Clears all lesson results views created for their ids.
        /// </summary>
        public void Clear()
        {
            // Clear results created by grade
            foreach (var item in this.lessonsResultViewsByLessonId)
            {
                Destroy(item.Value.gameObject);
            }

            this.lessonsResultViewsByLessonId.Clear();

            // Clear assessment results
            foreach (var item in this.assessmentsResultViewsByLessonId)
            {
                Destroy(item.Value.gameObject);
            }

            this.assessmentsResultViewsByLessonId.Clear();

            // Clear lesson item views
            foreach (var keyValue in this.lessonsItemViewsByLessonId)
            {
                Destroy(keyValue.Value.gameObject);
            }

            this.lessonsItemViewsByLessonId.Clear();

            // Clear assessment item views
            foreach (var keyValue in this.assessmentItemViewsByLessonId)
            {
                Destroy(keyValue.Value.gameObject);
            }

            this.assessmentItemViewsByLessonId.Clear();

            // Clear building separators
            foreach (var separator in this.buildingSeparators)
            {
                Destroy(separator.gameObject);
            }

            this.buildingSeparators.Clear();

            // Clear results created by student
            foreach (var keyValue in this.resultsNameViewsByUserGuid)
            {
                Destroy(keyValue.Value.gameObject);
            }

            this.resultsNameViewsByUserGuid.Clear();

            foreach (var view in this.resultsNameByStudentName)
            {
                Destroy(view.gameObject);
            }

            this.resultsNameByStudentName.Clear();

            // Don't show warning
            this.ShowNoStudentsWarningPanel(false);
        }

        /// <summary>
        /// Populates all lesson (results) items who have been created for the given grade result data.
        /// </summary>
        public async UniTask Populate(List<Building> buildings, IEnumerable<UserProfileData> users, List<StudentData> students)
        {
            // Every view from the previous population is destroyed first, so the dictionaries and
            // separator list only describe the current buildings.
            this.Clear(); // Clear all first

            // student lesson results
            foreach (var building in buildings)
            {
                var buildingSeperator = Instantiate(this.buildingSeperatorPrefab, this.lessonResultsList);
                buildingSeperator.Populate(building);
                this.buildingSeparators.Add(buildingSeperator);

                // Counts assessments within one building, so assessment numbering restarts at 1
                // for each building.
                var assessmentIndex = 0;

                foreach (var (lesson, lessonIndex) in building.Lessons.WithIndex())
                {
                    var lessonId = lesson.LessonId;

                    // Check for assessment
                    if (lesson.IsAssessment)
                    {
                        // add assessment template
                        var assessmentItem = this.container.InstantiatePrefabForComponent<AssessmentItemView>(
                            this.assessmentItemTemplate, this.lessonList);
                        assessmentItem.gameObject.SetActive(true);
                        // Pre-increment makes the first assessment number 1.
                        assessmentItem.Populate(lesson, ++assessmentIndex);

                        // When a lesson id repeats, only the first view is kept in the map; the
                        // later views stay in the hierarchy but are never cleared or resized by
                        // this class.
                        if (!this.assessmentItemViewsByLessonId.ContainsKey(lessonId))
                        {
                            this.assessmentItemViewsByLessonId.Add(lessonId, assessmentItem);
                        }

                        var assessmentResultsItem = this.container.InstantiatePrefabForComponent<AssessmentResultsView>(
                            this.assessmentResultsItemTemplate, this.lessonResultsList);
                        assessmentResultsItem.gameObject.SetActive(true);
                        assessmentResultsItem.Populate(users, students);

                        if (!this.assessmentsResultViewsByLessonId.ContainsKey(lessonId))
                        {
                            this.assessmentsResultViewsByLessonId.Add(lessonId, assessmentResultsItem);
                        }
                    }
                    else
                    {
                        // Add lesson template
                        var lessonItem = this.container.InstantiatePrefabForComponent<LessonItemView>(
                            this.lessonItemTemplate, this.lessonList);
                        lessonItem.gameObject.SetActive(true);
                        // Populate method is async because of lazy loading of images.
                        await lessonItem.Populate(lesson, lessonIndex + 1 - assessmentIndex);

                        if (!this.lessonsItemViewsByLessonId.ContainsKey(lessonId))
                        {
                            this.lessonsItemViewsByLessonId.Add(lessonId, lessonItem);
                        }

                        // When clicking on the lesson item, update the locations
                        lessonItem.Button.OnClickAsObservable()
                            .Subscribe(async _ =>
                            {
                                // The expansion toggles before the layout pass, so the next-frame
                                // measurement sees the new item height.
                                lessonItem.ToggleExpansion();
                                await UniTask.NextFrame(); // wait a frame to update the json element widths in the parts
                                this.UpdateLayoutForLessonId(lessonId);
                            })
                            .AddTo(lessonItem);

                        // Add lesson result item
                        var resultsItem = this.container.InstantiatePrefabForComponent<LessonResultsView>(
                            this.lessonResultsItemTemplate, this.lessonResultsList);
                        resultsItem.gameObject.SetActive(true);
                        resultsItem.Populate(users, students);

                        if (!this.lessonsResultViewsByLessonId.ContainsKey(lessonId))
                        {
                            this.lessonsResultViewsByLessonId.Add(lessonId, resultsItem);
                        }   
                    }
                }
            }
         
            // add students
            foreach (var student in students)
            {
                var nameView = this.container.InstantiatePrefabForComponent<ResultsNameView>(
                    this.studentNameItemPrefab, this.studentList);
                nameView.Populate(student, users);

                // Empty means no profile matched this student; a match keeps the profile's
                // PlayerGuid.
                Guid userGuid = default;

                foreach (var user in users)
                {
                    if (student.Id == user.ExternalServiceId.Value)
                    {
                        userGuid = user.PlayerGuid.Value;

                        if (!this.resultsNameViewsByUserGuid.ContainsKey(userGuid))
                        {
                            this.resultsNameViewsByUserGuid.Add(userGuid, nameView);
                        }
                    }
                }

                // Students without a matching profile are kept in a separate list so Clear still
                // destroys their name views.
                if (userGuid == Guid.Empty) // could not find player guid for student
                {
                    this.resultsNameByStudentName.Add(nameView);
                }
            }

            // Update label initially with the first building.
            this.UpdateBuildingLabel(buildings.FirstOrDefault(), 0);
        }

        /// <summary>
        /// Shows user result data for a grade with a certain id.
        /// Only shows results for the grade id if it is available in the progress data.
        /// </summary>
        /// <param name="userId">The id of the user to show the results for.</param>
        /// <param name="curriculumLessonsById">All lessons indexable by their own id.</param>
        /// <param name="progressData">The progress data of the user.</param>
        /// <param name="gradeId">The grade id belonging to the progress data</param>
        public void ShowUserProgressForGradeId(Guid userId, Dictionary<string, Lesson> curriculumLessonsById,
            UserProgressData progressData, string gradeId, PlacementData placementData, int startingGradeNumber)
        {
            // Progress for grades the user never started is skipped and leaves earlier results
            // unchanged.
            if (!progressData.Grades.ContainsKey(gradeId)) return;

            var gradeProgress = progressData.Grades[gradeId];
            var lastPlayedLesson = this.GetLastPlayedLesson(progressData);
            var lessonForPlacement = this.GetLessonForPlacement(placementData, gradeProgress, progressData.Grades.Values.ToList(), startingGradeNumber);
            // "unknown" is used when no placement lesson could be found, so it matches no real
            // lesson id.
            var placementLessonId = lessonForPlacement?.LessonId ?? "unknown";

            foreach (var buildingProgress in gradeProgress.Buildings.Values)
            {
                foreach (var (lessonId, lessonProgress) in buildingProgress.Lessons)
                {
                    // show of hide playtime icons depending on lesson result
                    if (this.lessonsResultViewsByLessonId.ContainsKey(lessonId))
                    {
                        var lessonResultsItem = this.lessonsResultViewsByLessonId[lessonId];
                        var lesson = curriculumLessonsById.Values.FirstOrDefault(lesson => lesson.LessonId == lessonId);

                        // Compared by reference, so this is only true for the exact object
                        // GetLastPlayedLesson picked from the same progress data.
                        var lastPlayedLessonIsSame = lastPlayedLesson == lessonProgress;
                        var placedAtLesson = placementLessonId == lessonId;
                        var lessonIsBeforePlacement = this.LessonIsBeforeOtherLesson(lessonId, placementLessonId, progressData);

                        lessonResultsItem.SetUserResult(userId, lesson, lessonProgress, lastPlayedLessonIsSame, placedAtLesson, lessonIsBeforePlacement);
                    }

                    // Show assessment results
                    if (this.assessmentsResultViewsByLessonId.ContainsKey(lessonId))
                    {
                        var assessmentResultsItem = this.assessmentsResultViewsByLessonId[lessonId];
                        assessmentResultsItem.SetUserResult(userId, progressData, lessonProgress);
                    }
                }
            }
        }

        private Lesson GetLessonForPlacement(PlacementData placementData, GradeProgress gradeProgress, IEnumerable<GradeProgress> allGradesProgress, int startingGradeNumber)
        {
            // First throws when no grade matches the starting grade number.
            var startingGrade = gradeDataProvider.Grades
                .First(g => g.GradeId == Grade.IdFromNumber(startingGradeNumber));
            
            // Without placement data, the first lesson of the starting grade is used.
            if (placementData == null)
                return startingGrade.Buildings.First().Lessons.First();

            switch (placementData.PlacedAt.LocationType)
            {
                case PlacementLocationType.Building:
                    var buildingId = placementData.PlacedAt.LocationId;

                    var building = startingGrade.Buildings
                        .FirstOrDefault(b => b.BuildingId == buildingId);

                    // A placement building outside the starting grade gives no placement lesson.
                    if (building == null)
                        return null;

                    return building.Lessons.First();
                default:
                    // Only building placements are handled; any other location type throws.
                    throw new NotSupportedException();
            }
        }

        private bool LessonIsBeforeOtherLesson(string targetLessonId, string comparingLessonId, UserProgressData userProgressData)
        {
            int targetLessonIndex = userProgressData.LessonProgresses
                .FindIndex(lessonProgress => lessonProgress.Id == targetLessonId);
            
            int compareLessonIndex = userProgressData.LessonProgresses
                .FindIndex(lessonProgress => lessonProgress.Id == comparingLessonId);

            // FindIndex returns -1 for a missing id, so a target with no progress counts as before
            // any lesson that has progress, and a missing comparison lesson makes every result
            // false.
            return targetLessonIndex < compareLessonIndex;
        }

        /// <summary>
        /// Waits until the next frame before updating the position and scaling of Views dependent on the heights of lesson item views.
        /// </summary>
        public async UniTask UpdateLayoutOnNextFrame()
        {
            // PostLateUpdate of the next frame runs after the layout groups have settled, so the
            // measured item heights are current.
            await UniTask.NextFrame(PlayerLoopTiming.PostLateUpdate);

            this.UpdateLayout();
        }

        /// <summary>
        /// Updates the position and scaling of Views dependent on the heights of lesson item views.
        /// </summary>
        public void UpdateLayout()
        {
            foreach (var keyValue in this.lessonsResultViewsByLessonId)
            {
                var lessonId = keyValue.Key;
                var lessonViewSet = keyValue.Value;

                // Result views without a matching item view keep their height.
                if (this.lessonsItemViewsByLessonId.ContainsKey(lessonId))
                {
                    var itemView = this.lessonsItemViewsByLessonId[lessonId];
                    var otherElementPos = itemView.GetSizeDelta().y;

                    // Set the size delta of the view, so the user's results are aligned with the lesson item view.
                    lessonViewSet.SetHeight(otherElementPos);
                }
            }

            foreach (var keyValue in this.assessmentsResultViewsByLessonId)
            {
                var lessonId = keyValue.Key;
                var viewSet = keyValue.Value;

                if (this.assessmentItemViewsByLessonId.ContainsKey(lessonId))
                {
                    var itemView = this.assessmentItemViewsByLessonId[lessonId];
                    var otherElementPos = itemView.GetSizeDelta().y;

                    // Set the size delta of the view, so the user's results are aligned with the lesson item view.
                    viewSet.SetHeight(otherElementPos);
                }
            }
        }

        /// <summary>
        /// Highlights a selectable button.
        /// deselecting all other buttons and activating the first class
        /// </summary>
        /// <param name="index">The index in the selectable collection to highlight.</param>
        /// <param name="useAnimation">True, to animate the highlighting, false otherwise</param>
        public void HighlightProgrammeSelection(int index, bool useAnimation = true)
        {
            this.programmeSelection.HighlightButton(index, useAnimation);
        }

        /// <summary>
        /// This function is used to select class. Most of the time from navigating in editor (using + +- between views). Doesn't trigger event
        /// </summary>
        public void SelectClassByIndex(int index)
        {
            this.programmeSelection.SelectClassByIndex(index);
        }

        /// <summary>
        /// Opens or closes the view for selecting a programme
        /// </summary>
        /// <param name="isInteractable">True, is this view should be interactable, false otherwise</param>
        public void UpdateSelectionState(bool isInteractable)
        {
            // Update toggle and class selection
            this.programmeSelection.UpdateInteractionState(isInteractable);

            this.gradeSelection.interactable = isInteractable;

            // Toggle loading state
            this.loadingPanel.SetActive(!isInteractable);
        }

        /// <summary>
        /// Updates the position, scaling and element positions that depend on the size of the lesson item with the given id.
        /// </summary>
        /// <param name="lessonId">The lesson id of the lesson item to update the layout for.</param>
        private void UpdateLayoutForLessonId(string lessonId)
        {
            // Lesson ids absent from both result maps are logged and ignored.
            if (!this.lessonsResultViewsByLessonId.ContainsKey(lessonId) && !this.assessmentsResultViewsByLessonId.ContainsKey(lessonId))
            {
                Debug.LogWarning($"[{this.GetType().Name}] No lesson result view found for lesson id '{lessonId}'.");
                return;
            }

            if (this.lessonsItemViewsByLessonId.ContainsKey(lessonId))
            {
                var lessonResultsView = this.lessonsResultViewsByLessonId[lessonId];
                var lessonItemView = this.lessonsItemViewsByLessonId[lessonId];
                var otherElementPos = lessonItemView.GetSizeDelta();

                // Update the height based on the size of the item
                lessonResultsView.SetHeight(otherElementPos.y);

                // Checkmark positions depend on the expanded item's exercise heights, so they are
                // only shown after expansion has been measured.
                if (lessonItemView.IsExpanded)
                {
                    // If the lesson item is expanded, update the positions of child elements (the exercise checkmark icons).
                    var lessonSpaceHeight = lessonItemView.GetLessonCheckmarkSpaceHeight();
                    var exerciseItemViewHeights = lessonItemView.GetExerciseHeights();
                    lessonResultsView.ShowExerciseCheckmarks(lessonSpaceHeight, exerciseItemViewHeights);
                }
                else
                {
                    // Hide exercise checks anyway
                    lessonResultsView.HideExerciseCheckmarks();
                }
            }
            else if (this.assessmentItemViewsByLessonId.ContainsKey(lessonId))
            {
                var resultsView = this.assessmentsResultViewsByLessonId[lessonId];
                var assessmentItem = this.assessmentItemViewsByLessonId[lessonId];

                // Update the height based on the size of the item
                resultsView.SetHeight(assessmentItem.GetSizeDelta().y);
            }
            else
            {
                Debug.LogWarning($"[{this.GetType().Name}] No lesson item view found for lesson id '{lessonId}'. Cannot properly size result views.");
            }
        }
    }
}
