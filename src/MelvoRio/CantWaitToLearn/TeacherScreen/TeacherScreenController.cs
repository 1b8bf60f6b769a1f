/*
 * Runs the teacher's class-progress screen. Start subscribes to view events and, in classroom
 * mode, Initialize loads the teacher's classes and programmes. Each user action (programme, class
 * or grade change, refresh, panel reopen) first calls AbortPendingUiActions to cancel work still
 * running. It then calls SwitchToProgramme or SwitchToGrade, which reload content (downloading it
 * if needed) and end in ShowProgress. ShowProgress gathers class, student, profile and progress
 * data, filters and sorts the students, and fills the view; it saves the programme and grade as
 * current only if its token was not cancelled. OnDestroy reloads the content of the programme that
 * was active in the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UniRx;
using UnityEngine;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.GoogleClassroom.Controller;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using MelvoRio.CantWaitToLearn.User;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;
using App = MelvoRio.CantWaitToLearn.App;
using System.IO;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    using Programme = MelvoRio.CantWaitToLearn.Programme.Model.Programme;

    /// <summary>
    /// Holds the selection state between view events and the async loads; every load path goes
    /// through SwitchToProgramme or SwitchToGrade, and both end in ShowProgress.
    /// </summary>
    public class TeacherScreenController : MonoBehaviour
    {
        [Inject(Id = App.LoaderInstances.GlobalLoader)]
        protected Syvovo.ScreenTransition.FadeLoaderView globalLoaderView;

        [Inject]
        protected IUserService userService;

        [Inject] protected ProgressProvider progressProvider;
        [Inject] protected IUserDataProvider userDataProvider;

        [Inject] private readonly IRemoteContentService remoteContentService;
        [Inject] private readonly TeacherScreenDataProvider teacherScreenDataProvider;
        [Inject] private readonly PersistentContentService persistentContentService;
        
        [Inject] private readonly LocalizationProvider localizationProvider;
        [Inject] private readonly GamesPerBuildingImageProvider gamesPerBuildingImageProvider;
        [Inject] private LaunchDownloadableContentCommand.Factory launchDownloadableContentFactory;
        [Inject] private GradeDataProvider gradeDataProvider;
        [Inject] protected ZenjectSceneLoader sceneLoader;
        [Inject] protected TeacherScreenView teacherScreenView;
        [Inject] protected FetchClassroomUserDataCommand.Factory fetchClassroomUserDataCommandFactory;

        [Inject] protected GameContextController gameContextController;
        [Inject] private GoogleDataService googleDataService;
        
        [Inject] private StudentOverviewController studentOverviewController;
        [Inject] private ProgrammeLibrary programmeLibrary;

        /// <summary>
        /// Shared by every async flow on this screen and replaced on each abort, so each flow must
        /// read its token when it starts; flows that already hold the old token see it cancelled.
        /// </summary>
        public CancellationTokenSource cancellationTS = new CancellationTokenSource();

        /// <summary>
        /// Index into buildings of the building whose label is shown; CheckCurrentBuilding moves it
        /// as the results list scrolls.
        /// </summary>
        int currentBuildingIndex;
        /// <summary>
        /// Compared against the normalized separator positions from the view to decide when the
        /// next or previous building counts as on screen.
        /// </summary>
        float pageThreshold;
        /// <summary>
        /// Set from the shown grade in ShowProgress; CheckCurrentBuilding indexes into it.
        /// </summary>
        List<Building> buildings;
        /// <summary>
        /// Same order as the class dropdown, so dropdown indices from OnClassChanged and FindIndex
        /// results in ShowProgress map directly onto it.
        /// </summary>
        List<CourseData> courseData;
        /// <summary>
        /// Class whose data was last shown; OnClassChanged compares ids with it to skip reloading
        /// the same class.
        /// </summary>
        private CourseData presentedCourseData;
        /// <summary>
        /// Programme that was loaded in the game when the screen opened; OnDestroy restores its
        /// content.
        /// </summary>
        private Programme programmeInGame = null;
        /// <summary>
        /// Set only at the end of a ShowProgress run that was not cancelled, so it names the last
        /// programme that was actually shown.
        /// </summary>
        private Programme currentProgramme = null;
        private Grade currentGrade = null;
        
        /// <summary>
        /// Subscribes to the view before anything loads; outside classroom mode nothing is loaded
        /// here, and OnPanelEnabled does not switch while currentProgramme is still null.
        /// </summary>
        void Start()
        {
            teacherScreenView.ResultsScrollView.onValueChanged.AddListener(OnResultsScroll);
            teacherScreenView.PanelEnabled += OnPanelEnabled;
            teacherScreenView.ProgrammeChanged += OnProgrammeChanged;
            teacherScreenView.ClassChanged += OnClassChanged;
            teacherScreenView.gradeChanged += OnGradeChanged;
            teacherScreenView.RefreshButtonClicked += OnRefreshButtonClicked;
            
            if (gameContextController.IsInClassroomMode)
            {
                Initialize().Forget();
            }
        }
        
        async UniTask Initialize()
        {
            // Captured before any switch so OnDestroy can restore the game's own programme.
            programmeInGame = programmeLibrary.CurrentProgramme;

            /*
             * Fetch all classes in CWTL that contain teacher's email address as teacher.
             * Populate the dropdown list in TeacherScreenView
             */
            await PopulateClassData();

            var programmes = teacherScreenDataProvider.GetProgrammes();
            teacherScreenView.PopulateProgrammeSelection(programmes);
            // With no programmes nothing is switched to; the highlight and content load below
            // still run for SelectedProgramme.
            if (programmes.Count > 0)
            {
                SwitchToProgramme(teacherScreenDataProvider.SelectedProgramme).Forget();
            }

            // Runs without waiting for the switch, which runs synchronously only up to its first
            // await.
            teacherScreenView.HighlightProgrammeSelection(
                teacherScreenDataProvider.GetIndexOf(teacherScreenDataProvider.SelectedProgramme), false);
            LoadContentForProgramme(teacherScreenDataProvider.SelectedProgramme);
        }
        
        void OnDestroy()
        {
            // currentProgramme differs only after the teacher successfully showed another
            // programme, so the game's content is put back before the screen goes away.
            if (programmeInGame != currentProgramme)
            {
                LoadContentForProgramme(programmeInGame);
            }
            
            AbortPendingUiActions();
        }
        

        /// <summary>
        /// CallerMemberName fills methodName with the calling method's name, used only in the log
        /// line.
        /// </summary>
        private void AbortPendingUiActions([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            Debug.Log($"[{this.GetType().Name}] - Aborting current action because {methodName} will replace the UI");
            
            // Also cancels the student overview's work, since a new load replaces the UI it draws
            // into.
            if (studentOverviewController != null && studentOverviewController.cancellationTS != null)
            {
                studentOverviewController.cancellationTS?.Cancel();
            }
            // Cancel comes before Dispose so flows holding the old token still see the
            // cancellation; the new source serves the next flow.
            cancellationTS?.Cancel();
            cancellationTS?.Dispose();
            cancellationTS = new CancellationTokenSource();
        }

        void OnPanelEnabled()
        {
            // Locks selection controls; ShowProgress unlocks them in its finally block.
            teacherScreenView.UpdateSelectionState(false);

            var programme = teacherScreenDataProvider.SelectedProgramme;

            // Only reloads once something has been shown, so reopening the panel refreshes the
            // data.
            if (currentProgramme != null)
            {
                AbortPendingUiActions();
                SwitchToProgramme(programme).Forget();
            }

            teacherScreenView.HighlightProgrammeSelection(teacherScreenDataProvider.GetIndexOf(programme), false);
        }

        void OnProgrammeChanged(int index)
        {
            // Index refers to the list order given to PopulateProgrammeSelection.
            var programme = teacherScreenDataProvider.GetProgrammes()[index];

            // SelectedProgramme changes only when ShowProgress finishes uncancelled, so choosing
            // the programme already shown does nothing.
            if (teacherScreenDataProvider.SelectedProgramme != programme)
            {
                AbortPendingUiActions();
                SwitchToProgramme(programme).Forget();
            }
        }

        void OnRefreshButtonClicked()
        {
            AbortPendingUiActions();
            SwitchToProgramme(teacherScreenDataProvider.SelectedProgramme).Forget();
        }


        void OnClassChanged(int index)
        {
            // Stored before the switch so GetSelectedCourseData in ShowProgress returns this
            // class.
            teacherScreenDataProvider.SetSelectedCourseData(courseData[index]);

            // Reloads when the class id differs from the one shown, or when nothing has been shown
            // yet (null presentedCourseData).
            if (presentedCourseData?.Id != courseData[index].Id)
            {
                AbortPendingUiActions();
                SwitchToProgramme(teacherScreenDataProvider.SelectedProgramme).Forget();
            }
        }

        void OnGradeChanged(Grade grade)
        {
            // Compares references, so a different Grade object with the same id still triggers a
            // reload.
            if (currentGrade != grade)
            {
                AbortPendingUiActions();
                SwitchToGrade(grade).Forget();
            }
        }

        void OnResultsScroll(Vector2 change)
        {
            // Keeps the names column and lessons row aligned with the scrolled results grid.
            teacherScreenView.SetNamesHorizontalPosition(teacherScreenView.ResultsScrollView.content.position.x);
            teacherScreenView.SetLessonsVerticalPosition(teacherScreenView.ResultsScrollView.content.position.y);

            CheckCurrentBuilding();
        }

        /// <summary>
        /// Moves currentBuildingIndex by at most one step in each direction per call, so a fast
        /// scroll across several buildings catches up over the following scroll events. Example:
        /// index 0 of 3 buildings; the first check is skipped, and if separator 1 is below
        /// pageThreshold the index becomes 1 and buildings[1] is labelled.
        /// </summary>
        void CheckCurrentBuilding()
        {
            // Steps back when the current building's separator has moved above the threshold.
            if (currentBuildingIndex > 0 &&
                teacherScreenView.GetNormalizedRelativeSeperatorYPos(currentBuildingIndex) > pageThreshold)
            {
                currentBuildingIndex--;
                Building prevBuilding = buildings[currentBuildingIndex];
                teacherScreenView.UpdateBuildingLabel(prevBuilding, currentBuildingIndex);
            }

            // Steps forward when the next building's separator has moved below the threshold; this
            // check uses the index as possibly changed by the check above.
            if (currentBuildingIndex < buildings.Count - 1 &&
                teacherScreenView.GetNormalizedRelativeSeperatorYPos(currentBuildingIndex + 1) < pageThreshold)
            {
                currentBuildingIndex++;
                Building nextBuilding = buildings[currentBuildingIndex];
                teacherScreenView.UpdateBuildingLabel(nextBuilding, currentBuildingIndex);
            }
        }

        private void LoadContentForProgramme(Programme programme)
        {
            // Null when no programme was loaded in the game, which OnDestroy may pass.
            if (programme == null)
            {
                return;
            }
            
            // Remote programme content is loaded first; the grade config and image collection are
            // then rebuilt after it.
            remoteContentService.LoadProgrammeContent(programme);
            // dirty hack to force loading the remote content
            gradeDataProvider.LoadConfigFromJson(null);
            gamesPerBuildingImageProvider.LoadEntryCollection();
        }
        
        /// <summary>
        /// Reads every CSV file under the persistent localization folder synchronously and passes
        /// each file's text to the localization provider, in the order the service lists them. The
        /// programme is used only in the log; the returned task has already completed, so awaiting
        /// it never yields.
        /// </summary>
        private UniTask LoadLocalizationForProgramme(Programme programme)
        {
            Debug.Log($"[{this.GetType().Name}] Loading localization files for '{programme.Id}' programme.");

            IEnumerable<string> localizationFilePaths = persistentContentService
                                                        .GetAllFileFullPaths("localization", "", "*.csv");

            foreach (string localizationhFilePath in localizationFilePaths)
            {
                Debug.Log($"[{this.GetType().Name}] Loading programme localization from " +
                          $"(remote) content at '{localizationhFilePath}'.");

                string content = File.ReadAllText(localizationhFilePath);
                localizationProvider.LoadLocalization(content);
            }

            return UniTask.CompletedTask;
        }
        
        /// <summary>
        /// Keeps the list in courseData so dropdown indices map onto it, then fills the class
        /// dropdown.
        /// </summary>
        private async UniTask PopulateClassData()
        {
            List<CourseData> cData;
            
            cData = await teacherScreenDataProvider.GetAllTeacherCourseData();
            courseData = cData;
            teacherScreenView.PopulateClassSelection(courseData);
        }

        async UniTask SwitchToProgramme(Programme programme)
        {
            // Store token from current TokenSource - because it might get replaced when pending UI actions are aborted
            CancellationToken currentCancellationToken = cancellationTS.Token;
            
            // Disables selection and clears the grid before content changes; ShowProgress
            // re-enables selection.
            teacherScreenView.UpdateSelectionState(false);
            teacherScreenView.Clear();
            LoadContentForProgramme(programme);
            // No non-demo grades after loading means the programme's content is missing, so a
            // download is needed; missing common packages also force one.
            bool check = gradeDataProvider.NonDemoGrades.Count() == 0;

            if (remoteContentService.CommonPackagesNeedDownload(programme))
            {
                check = true;
            }
            
            if (check)
            {
                // The first argument tells the download flow whether non-demo grades already
                // exist.
                DownloadContentResult result = await
                    launchDownloadableContentFactory.Create().ExecuteDownloadSelection(gradeDataProvider.NonDemoGrades.Count() != 0, false);

                // On any outcome other than a finished download, the last programme shown is shown
                // again and re-highlighted. If none was shown, the loader is hidden and nothing is
                // displayed.
                if (result.State != DownloadContentResult.ResultState.DownloadFinished)
                {
                    if (currentProgramme != null)
                    {
                        await SwitchToProgramme(currentProgramme);

                        teacherScreenView.HighlightProgrammeSelection(
                            teacherScreenDataProvider.GetIndexOf(currentProgramme), false);
                    }
                    await globalLoaderView.HideAsync();
                    return;
                }
                else
                {
                    // Reloads so grade data and images reflect the newly downloaded files.
                    LoadContentForProgramme(programme);
                }
            }

            await globalLoaderView.HideAsync();

            // Check if we should abort - since the ShowProgress also does a switch to a grade where another abort UI change will happen
            await ShowProgress(programme, token: currentCancellationToken);
            
            // A newer flow has taken over, so the grade list is left for that flow to fill.
            if (currentCancellationToken.IsCancellationRequested)
            {
                return;
            }
            
            // Filled from the reloaded grade data; currentGrade was just set by ShowProgress.
            teacherScreenView.PopulateGradeSelection(gradeDataProvider.NonDemoGrades);
            teacherScreenView.SelectGradeInSelection(currentGrade);
            teacherScreenView.UpdateSelectionState(true);
        }

        /// <summary>
        /// Passes no token; a default token is never cancelled, so this run always saves its
        /// programme and grade as current.
        /// </summary>
        async UniTask SwitchToGrade(Grade grade)
        {
            teacherScreenView.Clear();
            await ShowProgress(teacherScreenDataProvider.SelectedProgramme, grade);
        }

        /// <summary>
        /// Fills the grid for one programme and grade. It checks the token after each await, and an
        /// early return skips the remaining steps. The finally block still runs on every return or
        /// exception; it saves the selection as current only when not cancelled.
        /// </summary>
        public async UniTask ShowProgress(Programme programme, Grade grade = null, CancellationToken token = default)
        {
            try
            {
                teacherScreenView.UpdateSelectionState(false);

                if (programme != null)
                {
                    await LoadLocalizationForProgramme(programme);
                }

                // With no explicit grade, the previously shown grade is looked up again by id in
                // the freshly loaded data, since the old Grade object may belong to earlier
                // content. The first non-demo grade is used when nothing was shown yet or the
                // previous grade is missing. If no grade is found, no progress is shown.
                if (grade == null)
                {
                    grade = currentGrade == null
                                ? gradeDataProvider.NonDemoGrades.FirstOrDefault()
                                : gradeDataProvider.Grades.Find(a => a.GradeId == currentGrade.GradeId)
                                  ?? gradeDataProvider.NonDemoGrades.FirstOrDefault();
                }

                // Returning here still runs the finally block, which can save a null grade as
                // current.
                if (grade == null)
                {
                    return;
                }
                
                // Assigned before any await so building labels follow the new grade during
                // scrolling.
                buildings = grade.Buildings;

                CourseData currentCourseData = await teacherScreenDataProvider.GetSelectedCourseData();
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // No class selected: selection is unlocked and the grid stays empty.
                if (currentCourseData == null)
                {
                    teacherScreenView.UpdateSelectionState(true);
                    return;
                }
                
                presentedCourseData = currentCourseData;
                
                // Gives -1 when the selected class is not in the dropdown list.
                int selectedIndex = courseData.FindIndex(a => a.Id == currentCourseData.Id);
                teacherScreenView.SelectClassByIndex(selectedIndex);

                var cwtlClass = await teacherScreenDataProvider.GetClass(currentCourseData.Id);
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // True when no class was found or the class has no starting-grade entry for this
                // programme; local user data is reset and refetched only when it is false and
                // classroom mode is on.
                bool hasStartingGrade = cwtlClass == null || !cwtlClass.StartingGrades.ContainsKey(programme.Id);
                if (!hasStartingGrade && gameContextController.IsInClassroomMode)
                {
                    // Clear user progress, to avoid unnecessary data in response body
                    await userDataProvider.Reset();

                    await fetchClassroomUserDataCommandFactory.Create().Execute(presentedCourseData, programme);
                }

                List<StudentData> studentsData = await teacherScreenDataProvider.GetStudentsDataByClassId(currentCourseData.Id);
                if (token.IsCancellationRequested) {
                    return;
                }

                // The warning is shown when the class has no students but has a starting-grade
                // entry; execution continues with an empty list.
                if (studentsData.Count == 0 && !hasStartingGrade)
                {
                    teacherScreenView.ShowNoStudentsWarningPanel(true);
                    teacherScreenView.UpdateSelectionState(true);
                }

                Dictionary<Guid, UserProfileData> profilesDictionary = await userDataProvider.GetAllProfiles();

                // Keeps profiles whose external service id matches a student id, e.g. profiles
                // with ids a and b against students b gives one profile.
                var userProfiles = profilesDictionary.Values.ToList().Where(userProfile => studentsData.Any(student => student.Id == userProfile.ExternalServiceId.Value)).ToList();

                IProgrammeProgressProvider programmeProgressProvider = await progressProvider.GetProgressForProgramme(programme);
                if (token.IsCancellationRequested)
                {
                    return;
                }

                Dictionary<Guid, UserProgressData> userProgressDictionary =
                    await programmeProgressProvider.GetProgressForAllUsers();

                // If we are presenting a large number of users, this token could be cancelled here.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Keeps only users with progress recorded for this grade, which is why the
                // progress lookup in the loop below always finds an entry.
                IEnumerable<UserProfileData> userProfilesInClass = userProfiles
                                                               .Where(a => userProgressDictionary.ContainsKey(a.PlayerGuid.Value) &&
                                                                           userProgressDictionary[a.PlayerGuid.Value]
                                                                               .Grades.ContainsKey(grade.GradeId));

                // Filter user profiles to not include teacher (or any user in school)
                var currentlyLoggedInUserGuid = googleDataService.CurrentlyLoggedInUserGuid;
                if (currentlyLoggedInUserGuid != null) {
                    // Removes the signed-in teacher's own profile from the list.
                    userProfilesInClass = userProfilesInClass.Where(u => u.PlayerGuid.Value != googleDataService.CurrentlyLoggedInUserGuid.Value).ToList();
                }

                // Profiles with a null name sort first under the default string comparer; students
                // are sorted separately by name.
                userProfilesInClass = userProfilesInClass.OrderBy(t => t.PlayerName?.Value).ToList();
                studentsData = studentsData.OrderBy(t => t.Name).ToList();

                await teacherScreenView.Populate(this.buildings, userProfilesInClass, studentsData);
                
                // Placement entry of the class for this programme; null when there is no class or
                // no entry, and then each user's placement data is null too.
                var startingGrade = cwtlClass?.StudentPlacements.FirstOrDefault(studentPlacement => studentPlacement.ProgrammeId == programme.Id);
                // Falls back to grade 1 when there is no class or no starting-grade entry for the
                // programme.
                var firstPlayableGradeNumber = cwtlClass?.StartingGrades.FirstOrDefault(startingGradeByProgrammeId => startingGradeByProgrammeId.Key == programme.Id).Value;
                foreach (var user in userProfilesInClass)
                {
                    var currentUserClassroomPlacementData = startingGrade?.PlacementDatas.FirstOrDefault(placementData => placementData.PlayerId == user.ExternalServiceId.Value);
                    teacherScreenView.ShowUserProgressForGradeId(user.PlayerGuid.Value,
                                                                 gradeDataProvider.LessonsByLessonId,
                                                                 userProgressDictionary[user.PlayerGuid.Value],
                                                                 grade.GradeId,
                                                                 currentUserClassroomPlacementData,
                                                                 firstPlayableGradeNumber ?? 1);
                }
            }
            finally
            {
                // Update layout one frame after population to make sure the content is shown correctly.
                // Befor showing progress, precomputed vertical centers for labels are incorrect.
                await teacherScreenView.UpdateLayoutOnNextFrame();

                // A cancelled run leaves the selection to the flow that replaced it.
                if (!token.IsCancellationRequested)
                {
                    teacherScreenDataProvider.SetSelectedProgramme(programme);

                    currentProgramme = programme;
                    currentGrade = grade;
                }
                
                // Unlocks selection on every exit, including cancellation and exceptions.
                teacherScreenView.UpdateSelectionState(true);
            }
        }
    }
}
