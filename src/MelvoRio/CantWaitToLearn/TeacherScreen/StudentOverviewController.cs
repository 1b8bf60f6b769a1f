/*
 * Runs the teacher's student overview panel. Start wires the view events, loads the teacher's
 * classes and programmes, and fills the student list for the selected class and programme with
 * profiles, progress and placements. Most user actions first call AbortPendingUiActions, which
 * cancels the shared cancellationTS and replaces it, so older async flows find their captured
 * token cancelled and stop before touching the view. Populate is the main refresh path. Grade or
 * placement confirmations write class data through TeacherScreenDataProvider and then run Populate
 * again before hiding the popup. A feature flag decides whether the placement panel (grade plus
 * building) or the simpler grade popup is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Syvovo.ScreenTransition;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.GoogleClassroom.Controller;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Placement.Model;
using MelvoRio.CantWaitToLearn.Placement.View;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using Zenject;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class StudentOverviewController : MonoBehaviour
    {
        /// <summary>
        /// Covers the screen while Initialize loads classes and while a student's dashboard opens.
        /// </summary>
        [Inject(Id = LoaderInstances.GlobalLoader)]
        private readonly FadeLoaderView globalLoaderView;

        [Inject]
        readonly UserDashboardController userDashboardController;
        [Inject]
        readonly ProgressProvider progressProvider;
        [Inject]
        readonly IUserDataProvider userDataProvider;
        [Inject]
        readonly TeacherScreenDataProvider teacherScreenDataProvider;

        [Inject]
        readonly StudentOverviewView studentOverviewView;
        [Inject]
        readonly GradeSelectionPopupView gradeSelectionPopupView;

        [Inject]
        readonly FetchClassroomUserDataCommand.Factory fetchClassroomUserDataCommandFactory;
        [Inject]
        readonly GameContextController gameContextController;

        [Inject]
        readonly GoogleDataService googleDataService;
        [Inject]
        readonly TeacherScreenController teacherScreenController;
        /// <summary>
        /// Optional binding. It is only used when featureFlags.EnablePlacementFeature is on: in
        /// Start, in ShowGradeSelectionPopup, and in the building-aware paths reached through its
        /// own OnPlacementConfirmed event.
        /// </summary>
        [InjectOptional]
        readonly PlacementPanelView placementPanelView;

        [Inject]
        readonly PersistentContentService persistentContentService;
        [Inject]
        readonly LocalizationProvider localizationProvider;
        [Inject]
        readonly IRemoteContentService remoteContentService;
        [Inject]
        readonly GradeDataProvider gradeDataProvider;

        [Inject]
        readonly FeatureFlags featureFlags;

        [Inject]
        readonly ClassDataProvider classDataProvider;

        /// <summary>
        /// The teacher's classes, set by PopulateClassData. The view's class list is filled from
        /// this same list, so a class selection index from the view indexes directly into it. It is
        /// null until PopulateClassData has run.
        /// </summary>
        List<CourseData> courseData;
        /// <summary>
        /// The class whose students Populate last started to show. OnClassSelectedAsync compares
        /// against it to skip reloading the same class.
        /// </summary>
        CourseData presentedCourseData;
        /// <summary>
        /// Tells the placement panel whether it is placing the whole class (SetGradeButtonClicked)
        /// or the selected students (OnEditPlacementButtonClicked).
        /// </summary>
        PlacementViewData placementViewData = new PlacementViewData();

        /// <summary>
        /// Replaced on every AbortPendingUiActions. Async flows capture its Token at their start,
        /// so an earlier flow keeps a token that is now cancelled.
        /// </summary>
        public CancellationTokenSource cancellationTS = new CancellationTokenSource();

        private void Start()
        {
            studentOverviewView.ProgrammeSelected += OnProgrammeSelected;
            studentOverviewView.SetGradeButtonClicked += SetGradeButtonClicked;
            studentOverviewView.ClassSelected += OnClassSelected;
            studentOverviewView.RefreshButtonClicked += OnRefreshButtonClicked;
            studentOverviewView.EditPlacementButtonClicked += OnEditPlacementButtonClicked;

            gradeSelectionPopupView.OkButtonClicked += OnGradeSelectionConfirmed;
            // The placement panel's confirm event has a grade and a building id, so it binds to
            // the two-argument OnGradeSelectionConfirmed overload.
            if(featureFlags.EnablePlacementFeature)
            {
                placementPanelView.OnPlacementCancelled += OnPlacementCancelled;
                placementPanelView.OnPlacementConfirmed += OnGradeSelectionConfirmed;
            }

            // PanelEnabled is only subscribed at the end of Initialize. Outside classroom mode the
            // panel therefore neither loads here nor refreshes when it is enabled.
            if (gameContextController.IsInClassroomMode)
                Initialize().Forget();
        }

        /// <summary>
        /// The loader covers only the programme buttons and the class list. The student list is
        /// filled after the loader hides, and only when at least one class and one programme exist.
        /// </summary>
        private async UniTask Initialize()
        {
            await globalLoaderView.ShowAsync();

            ShowGradeSelectionPopup(false);
            studentOverviewView.ShowGradeWarningPanel(false);
            List<Programme.Model.Programme> programmes = teacherScreenDataProvider.GetProgrammes();

            studentOverviewView.PopulateProgrammeButtons(programmes);

            await PopulateClassData();
            await globalLoaderView.HideAsync();

            if (courseData.Count > 0 && programmes.Count > 0)
            {
                await Populate(teacherScreenDataProvider.SelectedProgramme);
            }
            // Subscribed last, so enabling the panel triggers a refresh only after the first load
            // has finished.
            studentOverviewView.PanelEnabled += OnPanelEnabled;
        }

        /// <summary>
        /// CallerMemberName puts the calling handler's name in the log. The order is cancel,
        /// dispose, then a new source. Tokens captured before this stay cancelled, and new flows
        /// get a live token.
        /// </summary>
        private void AbortPendingUiActions([CallerMemberName] string methodName = "")
        {
            Debug.Log($"[{GetType().Name}] - Aborting current action because {methodName} will replace the UI");

            // The teacher screen controller's source is cancelled here but not replaced.
            if (teacherScreenController != null && teacherScreenController.cancellationTS != null)
            {
                teacherScreenController.cancellationTS?.Cancel();
            }
            
            cancellationTS?.Cancel();
            cancellationTS?.Dispose();
            cancellationTS = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancels whatever load or placement flow is still awaiting, so it does not write to
        /// destroyed views.
        /// </summary>
        private void OnDestroy()
        {
            AbortPendingUiActions();
        }

        private void OnPanelEnabled()
        {
            OnPanelEnabledAsync().Forget();
        }

        void OnRefreshButtonClicked()
        {
            AbortPendingUiActions();
            Populate(teacherScreenDataProvider.SelectedProgramme).Forget();
        }

        private void OnEditPlacementButtonClicked()
        {
            AbortPendingUiActions();
            IEnumerable<StudentData> usersToPlace = studentOverviewView.GetSelectedStudents();
            // With no students selected nothing opens, although pending actions have already been
            // aborted above.
            if (usersToPlace.Count() == 0)
                return;

            placementViewData = new PlacementViewData()
            {
                SubjectType = PlacementViewData.PlacementSubject.Students,
                Students = usersToPlace
            };

            Debug.Log($"[{GetType().Name}] OnEditPlacementButtonClicked - Editing {usersToPlace.Count()} student(s).");
            ShowGradeSelectionPopup(true);
        }

        /// <summary>
        /// Hides the popup and reloads the list, so any temporary state the panel showed is
        /// replaced by stored data.
        /// </summary>
        private void OnPlacementCancelled()
        {
            AbortPendingUiActions();
            ShowGradeSelectionPopup(false);
            Populate(teacherScreenDataProvider.SelectedProgramme).Forget();
        }

        /// <summary>
        /// Grade-only popup path. It sets the class starting grade with no building placement.
        /// </summary>
        void OnGradeSelectionConfirmed(int grade)
        {
            AbortPendingUiActions();
            InitializeClass(grade).Forget();
        }

        void OnGradeSelectionConfirmed(int gradeNumber, string buildingId)
        {
            AbortPendingUiActions();
            // Reads the selection again at confirmation time, so changes made while the panel was
            // open are included.
            IEnumerable<StudentData> usersToPlace = studentOverviewView.GetSelectedStudents();
            Debug.Log($"[{GetType().Name}] OnGradeSelectionConfirmed - Placing {usersToPlace.Count()} students on grade {gradeNumber}, building {buildingId}.");

            CreateOrUpdatePlayerPlacement(usersToPlace, gradeNumber, buildingId).Forget();
        }

        /// <summary>
        /// If the class has no record yet, or no starting grade for the selected programme, the
        /// class is created with every roster student placed and the selection is ignored.
        /// Otherwise only the selected students' placements are written.
        /// </summary>
        private async UniTask CreateOrUpdatePlayerPlacement(IEnumerable<StudentData> usersToPlace, int gradeNumber, string buildingId)
        {
            CourseData courseData = await teacherScreenDataProvider.GetSelectedCourseData();
            CWTLClass cwtlClass = await teacherScreenDataProvider.GetClass(courseData.Id);
            string programmeId = teacherScreenDataProvider.SelectedProgramme.Id;

            if(cwtlClass == null || !cwtlClass.StartingGrades.ContainsKey(programmeId))
            {
                InitializeClass(gradeNumber, buildingId).Forget();
                return;
            }
            UpdatePlayerPlacement(usersToPlace, programmeId, gradeNumber, buildingId).Forget();

        }

        void OnProgrammeSelected(int index)
        {
            AbortPendingUiActions();
            OnProgrammeSelectedAsync(index).Forget();
        }

        void OnStudentItemClicked(Guid userId)
        {
            AbortPendingUiActions();
            OnStudentItemClickedAsync(userId).Forget();
        }

        void OnClassSelected(int index)
        {
            AbortPendingUiActions();
            OnClassSelectedAsync(index).Forget();
        }

        /// <summary>
        /// Passing no token gives default, which equals CancellationToken.None, so the current
        /// cancellationTS token is used. After each await the token is checked, so a superseded
        /// refresh returns before it writes stale data into the cleared view.
        /// </summary>
        private async UniTask Populate(Programme.Model.Programme programme, CancellationToken currentCancellationToken = default)
        {
            try
            {
                if (currentCancellationToken == CancellationToken.None)
                    currentCancellationToken = cancellationTS.Token;

                studentOverviewView.UpdateSelectionState(false);
                studentOverviewView.Clear();
                CourseData currentCourseData = await teacherScreenDataProvider.GetSelectedCourseData();

                if (currentCancellationToken.IsCancellationRequested)
                    return;

                if (currentCourseData == null)
                {
                    studentOverviewView.UpdateSelectionState(true);
                    return;
                }

                presentedCourseData = currentCourseData;
                // Returns -1 when the selected course is not in courseData.
                int currentClassDataIndex = courseData.FindIndex(a => a.Id == currentCourseData.Id);
                studentOverviewView.SelectClassByIndex(currentClassDataIndex);

                CWTLClass existingClassEntity = await teacherScreenDataProvider.GetClass(currentCourseData.Id);
                // The warning shows when the class has no stored record, or has no starting grade
                // for this programme.
                bool showGradeWarning = existingClassEntity == null ||
                    !existingClassEntity.StartingGrades.ContainsKey(programme.Id);

                if (currentCancellationToken.IsCancellationRequested)
                    return;

                // Classroom user data is only reset and fetched again once the class is set up for
                // this programme.
                if (!showGradeWarning && gameContextController.IsInClassroomMode)
                {
                    await userDataProvider.Reset();
                    await fetchClassroomUserDataCommandFactory.Create().Execute(presentedCourseData, programme);
                }

                if (currentCancellationToken.IsCancellationRequested)
                    return;

                List<StudentData> studentsData = await
                    teacherScreenDataProvider.GetStudentsDataByClassId(currentCourseData.Id);

                if (currentCancellationToken.IsCancellationRequested)
                    return;

                // An empty roster stops here only for a set-up class. When the grade warning
                // applies, the code continues with zero students so that the warning panel is
                // shown below.
                if (studentsData.Count == 0 && !showGradeWarning)
                {
                    studentOverviewView.ShowNoStudentsWarningPanel(studentsData.Count == 0);
                    studentOverviewView.UpdateSelectionState(true);
                    studentOverviewView.ShowGradeWarningPanel(false);
                    return;
                }

                //If there are students, show their data
                Dictionary<Guid, UserProfileData> userData = await userDataProvider.GetAllProfiles();

                if (currentCancellationToken.IsCancellationRequested)
                    return;

                // Keeps only profiles whose external service id matches a student in this class's
                // roster.
                List<UserProfileData> userProfileDatum = userData.Values.Where(userProfile => studentsData.Any(student => student.Id == userProfile.ExternalServiceId.Value))
                    .ToList();

                // Removes the logged-in teacher's own profile from the list.
                if (googleDataService.CurrentlyLoggedInUserGuid != null)
                {
                    userProfileDatum = userProfileDatum.Where(u => u.PlayerGuid.Value != googleDataService.CurrentlyLoggedInUserGuid.Value)
                        .ToList();
                }

                IProgrammeProgressProvider programmeProgressProvider =
                    await progressProvider.GetProgressForProgramme(programme);

                if (currentCancellationToken.IsCancellationRequested)
                    return;

                Dictionary<Guid, UserProgressData> allUserProgressData = await programmeProgressProvider.GetProgressForAllUsers();

                if (currentCancellationToken.IsCancellationRequested)
                    return;

                // Placements for this programme. This is null when there is no class record or no
                // placement entry for the programme.
                List<PlacementData> studentPlacements = existingClassEntity?.StudentPlacements
                    .FirstOrDefault(studentPlacement => studentPlacement.ProgrammeId == programme.Id)
                    ?.PlacementDatas;

                studentOverviewView.ShowGradeWarningPanel(showGradeWarning);
                studentOverviewView.PopulateUsers(userProfileDatum, allUserProgressData, studentsData, studentPlacements);

                //Add Listeners
                studentOverviewView.StudentListItemClicked -= OnStudentItemClicked;
                studentOverviewView.StudentListItemClicked += OnStudentItemClicked;

            }
            finally
            {
                studentOverviewView.ShowPlaceholderPanel(false);
                studentOverviewView.UpdateSelectionState(true);
            }
        }

        private async UniTask OnStudentItemClickedAsync(Guid userId)
        {
            AbortPendingUiActions();
            // The 0.1 second delay avoids flashing the loader when the dashboard opens quickly.
            await globalLoaderView.ShowWithDelayAsync(0.1f);
            userDashboardController.ShowUserDashboard(true, false);
            userDashboardController.ResetGradeView(userId);

            // Not awaited, so the loader hides before the dashboard has finished loading the
            // programme.
            userDashboardController.SetViewingProgramme(teacherScreenDataProvider.SelectedProgramme).Forget();
            await globalLoaderView.HideAsync();
        }

        private async UniTask OnPanelEnabledAsync()
        {
            // Stops any running flow on the teacher screen before this panel reloads.
            if (teacherScreenController != null){
                teacherScreenController.cancellationTS?.Cancel();
            }
            studentOverviewView.UpdateSelectionState(false);
            Programme.Model.Programme selectedProgramme = teacherScreenDataProvider.SelectedProgramme;
            studentOverviewView.HighlightProgrammeSelection(teacherScreenDataProvider.GetIndexOf(selectedProgramme), false);
            AbortPendingUiActions();
            await Populate(selectedProgramme);
        }

        private async UniTask OnProgrammeSelectedAsync(int index)
        {
            // The new programme is stored before aborting, so the Populate below and any later
            // refresh read the new choice.
            teacherScreenDataProvider.SetSelectedProgramme(teacherScreenDataProvider.GetProgrammes()[index]);
            studentOverviewView.ShowGradeWarningPanel(false);
            studentOverviewView.UpdateSelectionState(false);
            AbortPendingUiActions();

            // Captured after the abort, so this token belongs to this flow. It is passed to
            // Populate, and a later action cancels both.
            CancellationToken currentCancellationToken = cancellationTS.Token;

            await Populate(teacherScreenDataProvider.SelectedProgramme, currentCancellationToken);

            if (currentCancellationToken.IsCancellationRequested)
                return;

            // Programme content, the grade configuration and localization are only loaded for the
            // placement feature, and only after the list has loaded.
            if(featureFlags.EnablePlacementFeature)
            {
                remoteContentService.LoadProgrammeContent(teacherScreenDataProvider.SelectedProgramme);
                gradeDataProvider.LoadConfigFromJson(null);
                    
                await LoadContentForProgramme(teacherScreenDataProvider.SelectedProgramme);
            }
                
        }

        private async UniTask OnClassSelectedAsync(int index)
        {
            AbortPendingUiActions();
            // The index comes from the view's class list, which was filled from courseData in the
            // same order.
            teacherScreenDataProvider.SetSelectedCourseData(courseData[index]);
            // Selecting the class that is already shown does not reload the list.
            // When no earlier Populate has set presentedCourseData, the list is loaded.
            if (presentedCourseData == null || presentedCourseData.Id != courseData[index].Id)
                await Populate(teacherScreenDataProvider.SelectedProgramme);
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. Every CSV under the persistent
        /// "localization" folder is read and loaded into the localization provider. The programme
        /// is used only in the log message.
        /// </summary>
        UniTask LoadContentForProgramme(Programme.Model.Programme programme)
        {
            Debug.Log($"[{GetType().Name}] Loading localization files for '{programme.Id}' programme.");
            foreach (string localizationPath in persistentContentService.GetAllFileFullPaths("localization", "", "*.csv"))
            {
                Debug.Log($"[{GetType().Name}] Loading programme localization from (remote) content at '{localizationPath}'.");
                string localizationData = System.IO.File.ReadAllText(localizationPath);
                localizationProvider.LoadLocalization(localizationData);
            }

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// The popup is populated even when it is being hidden, and its loader is always reset to
        /// off first.
        /// </summary>
        private void ShowGradeSelectionPopup(bool show)
        {
            if(featureFlags.EnablePlacementFeature)
            {
                placementPanelView.ShowLoader(false);
                placementPanelView.Populate(teacherScreenDataProvider.SelectedProgramme, placementViewData, show);
                placementPanelView.gameObject.SetActive(show);
            }
            else
            {
                gradeSelectionPopupView.ShowLoader(false);
                gradeSelectionPopupView.Populate(teacherScreenDataProvider.SelectedProgramme);
                gradeSelectionPopupView.gameObject.SetActive(show);
            }
        }

        void SetGradeButtonClicked()
        {
            // The whole class is the placement subject. Unlike the other handlers, this one does
            // not abort pending actions.
            placementViewData = new PlacementViewData()
            {
                SubjectType = PlacementViewData.PlacementSubject.Class,
            };
            ShowGradeSelectionPopup(true);
            studentOverviewView.ShowGradeWarningPanel(false);
        }

        /// <summary>
        /// The token is captured before the class is written, so an abort during the write skips
        /// the refresh and leaves the popup open. Populate itself is called without the token, so
        /// it reads the source that is current at that point.
        /// </summary>
        private async UniTask InitializeClass(int grade, CancellationToken currentCancellationToken = default)
        {
            if (currentCancellationToken == CancellationToken.None)
                currentCancellationToken = cancellationTS.Token;

            gradeSelectionPopupView.ShowLoader(true);

            ProgrammeStartingGrade startingGrade = new ProgrammeStartingGrade
            {
                ProgrammeId = teacherScreenDataProvider.SelectedProgramme.Id,
                StartingGrade = grade
            };

            await teacherScreenDataProvider.InitializeCWTLClassFromCurrentCourse(startingGrade);

            if (currentCancellationToken.IsCancellationRequested)
                return;

            await Populate(teacherScreenDataProvider.SelectedProgramme);

            if (currentCancellationToken.IsCancellationRequested)
                return;

            ShowGradeSelectionPopup(false);
        }

        /// <summary>
        /// Places every Google Classroom student of the selected course in one building at the
        /// chosen grade. All of their entries share one PlacementGuid, and the class is created
        /// with both the starting grade and these placements.
        /// </summary>
        private async UniTask InitializeClass(int grade, string buildingId, CancellationToken currentCancellationToken = default)
        {
            if (currentCancellationToken == CancellationToken.None)
                currentCancellationToken = cancellationTS.Token;

            placementPanelView.ShowLoader(true);

            ProgrammeStartingGrade startingGrade = new ProgrammeStartingGrade
            {
                ProgrammeId = teacherScreenDataProvider.SelectedProgramme.Id,
                StartingGrade = grade
            };

            ProgrammeStudentPlacement studentPlacements = new ProgrammeStudentPlacement()
            {
                ProgrammeId = teacherScreenDataProvider.SelectedProgramme.Id,
                PlacementDatas = new List<PlacementData>()
            };

            CourseData courseData = await teacherScreenDataProvider.GetSelectedCourseData();

            // The roster comes from Google Classroom, not from the students selected in the view.
            List<Google.Apis.Classroom.v1.Data.Student> users = await googleDataService.GetClassroomStudents(courseData.Id);

            Guid placementGuid = Guid.NewGuid();

            // Example: with three roster students and grade 2, three PlacementData entries are
            // built, each holding Grade.IdFromNumber(2), the building id and the same
            // PlacementGuid.
            foreach (Google.Apis.Classroom.v1.Data.Student user in users)
            {
                PlacementData placementData = new PlacementData()
                {
                    PlacementGuid = placementGuid,
                    PlayerId = user.Profile.Id,
                    PlacedAt = new PlacementLocation()
                    {
                        LocationId = buildingId,
                        LocationType = PlacementLocationType.Building,
                        LocationGradeId = Grade.IdFromNumber(grade)
                    }
                };
                studentPlacements.PlacementDatas.Add(placementData);
            }

            await teacherScreenDataProvider.InitializeCWTLClassFromCurrentCourse(startingGrade, studentPlacements);

            if (currentCancellationToken.IsCancellationRequested)
                return;

            await Populate(teacherScreenDataProvider.SelectedProgramme, currentCancellationToken);

            if (currentCancellationToken.IsCancellationRequested)
                return;

            ShowGradeSelectionPopup(false);
        }

        private async UniTask UpdatePlayerPlacement(IEnumerable<StudentData> usersToPlace, string programmeId,
            int gradeNumber, string buildingId, CancellationToken currentCancellationToken = default)
        {
            if (currentCancellationToken == CancellationToken.None)
                currentCancellationToken = cancellationTS.Token;

            placementPanelView.ShowLoader(true);
            CWTLClass currentClass = classDataProvider.CurrentClass;
            // A lazy projection, so the PlacementData objects are created when
            // CreateOrUpdateStudentPlacement enumerates it. These entries carry no PlacementGuid.
            IEnumerable<PlacementData> placementData = usersToPlace.Select(userToPlace => new PlacementData()
            {
                PlayerId = userToPlace.Id,
                PlacedAt = new PlacementLocation()
                {
                    LocationId = buildingId,
                    LocationType = PlacementLocationType.Building,
                    LocationGradeId = Grade.IdFromNumber(gradeNumber)
                }
            });
            await teacherScreenDataProvider.CreateOrUpdateStudentPlacement(programmeId, placementData);

            if (currentCancellationToken.IsCancellationRequested)
                return;

            await Populate(teacherScreenDataProvider.SelectedProgramme, currentCancellationToken);

            if (currentCancellationToken.IsCancellationRequested)
                return;

            ShowGradeSelectionPopup(false);
        }

        /// <summary>
        /// courseData is assigned before the cancellation check. A cancelled call therefore still
        /// replaces the list, but leaves the view's class selection as it was.
        /// </summary>
        private async UniTask PopulateClassData(CancellationToken currentCancellationToken = default)
        {
            if (currentCancellationToken == CancellationToken.None)
                currentCancellationToken = cancellationTS.Token;

            List<CourseData> teacherCourseData = await teacherScreenDataProvider.GetAllTeacherCourseData();
            courseData = teacherCourseData;

            if (currentCancellationToken.IsCancellationRequested)
                return;

            studentOverviewView.PopulateClassSelection(courseData);
        }
    }
}
