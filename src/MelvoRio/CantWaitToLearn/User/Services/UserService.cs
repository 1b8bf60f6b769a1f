/*
 * Holds the logged-in learner's profile and progress, and turns gameplay results, onboarding
 * flags, rewards and profile edits into saves through the user data provider and the progress
 * provider. Assigning Profile or calling SetCurrentProgress swaps a throttled change listener that
 * bumps the object's version and saves it, so log-in, log-out and progress assignment all run
 * through those setters. Exercise results are written into the grade and building selected by
 * Progress.PlayerGrade and PlayerCurrentBuilding. They are saved, and only then are
 * lesson-completion events dispatched. Newer calls read per-programme progress asynchronously from
 * ProgressProvider, while older ones use the synchronous Progress object. Initialize must run for
 * scene names to be tracked.
 */
using Cysharp.Threading.Tasks;
using Syvovo.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using MelvoRio.CantWaitToLearn.ExperienceApi.Events;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.PlaySession.Events;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Events;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Services
{
    public class UserService : IUserService
    {

        /// <summary>
        /// Backing field for Profile; null means no learner is logged in.
        /// </summary>
        private UserProfileData profile;
        /// <summary>
        /// Backing field for Progress; log-out does not clear it, so it keeps the last assigned
        /// progress until SetCurrentProgress replaces it.
        /// </summary>
        private UserProgressData progress;
        /// <summary>
        /// Scene name from before the latest load, shifted over from currentSceneName in
        /// OnSceneLoaded.
        /// </summary>
        private string previousSceneName;
        private string lastExerciseId;
        private string currentSceneName;
        /// <summary>
        /// Set once FetchGradesConfig finishes and reset by LogInAs, so UpdateProgressConfig
        /// populates progress at most once per login.
        /// </summary>
        private bool fetchCompleted = false;
        /// <summary>
        /// Building id copied from Progress by the exercise-progress methods.
        /// </summary>
        private string currentBuilding;

        private IUserDataProvider userDataProvider;
        private IGradeDataProvider gradeDataProvider;
        private IEventDispatcher eventDispatcher;
        private ExerciseConfigProvider exerciseConfigProvider;
        private UserStatisticsController userStatisticsController;
        private RewardProvider rewardProvider;
        private ProgressProvider progressProvider;
        private PopulateProgressDataCommand.Factory populateProgressDataCommandFactory;

        /// <summary>
        /// Resolves the grade config whose id matches the learner's grade number; it is null when
        /// Grades is null or when no grade matches.
        /// </summary>
        public Grade CurrentGradeConfig => gradeDataProvider.Grades
            ?.FirstOrDefault(x => x.GradeId.Equals(Grade.IdFromNumber(Progress.PlayerGrade.Value)));

        /// <summary>
        /// Indexes the dictionary directly, so a grade missing from Progress.Grades throws instead
        /// of returning null.
        /// </summary>
        public GradeProgress CurrentGradeProgress => Progress.Grades[Grade.IdFromNumber(Progress.PlayerGrade.Value)];

        public MelvoRio.CantWaitToLearn.Grades.Building CurrentBuildingConfig =>
            CurrentGradeConfig.Buildings.FirstOrDefault(x => x.BuildingId.Equals(Progress.PlayerCurrentBuilding.Value));

        /// <summary>
        /// Same direct lookup one level down, by the building id stored in progress.
        /// </summary>
        public BuildingProgress CurrentBuildingProgress =>
            CurrentGradeProgress.Buildings[Progress.PlayerCurrentBuilding.Value];


        /// <summary>
        /// FindIndex gives -1 when the stored building id is not in the grade config;
        /// GetNextBuildingProgress then looks at index 0.
        /// </summary>
        public int CurrentBuildingIndex => CurrentGradeConfig.Buildings.FindIndex(x => x.BuildingId == Progress.PlayerCurrentBuilding.Value);

        /// <summary>
        /// Each SerialDisposable holds one save subscription, and assigning a new one disposes the
        /// previous one. Only the latest profile or progress object is therefore saved on change.
        /// </summary>
        private readonly SerialDisposable profileSubscriptionDisposable = new SerialDisposable();
        private readonly SerialDisposable progressSubscriptionDisposable = new SerialDisposable();

        [Inject]
        public UserService(IGradeDataProvider gradeDataProvider,
            IUserDataProvider userDataProvider,
            IEventDispatcher eventDispatcher,
            UserStatisticsController userStatisticsController,
            RewardProvider rewardProvider,
            ExerciseConfigProvider exerciseConfig,
            ProgressProvider progressProvider,
            PopulateProgressDataCommand.Factory populateProgressDataCommandFactory)
        {
            this.gradeDataProvider = gradeDataProvider;
            this.userDataProvider = userDataProvider;
            this.eventDispatcher = eventDispatcher;
            this.userStatisticsController = userStatisticsController;
            this.rewardProvider = rewardProvider;
            this.exerciseConfigProvider = exerciseConfig;
            this.progressProvider = progressProvider;
            this.populateProgressDataCommandFactory = populateProgressDataCommandFactory;
        }

        public UserProfileData Profile
        {
            get => profile;

            // SaveOnChange runs before the null check, so logging out also disposes the profile
            // save listener.
            set
            {
                profile = value;
                SaveOnChange(profile);

                if (value == null)
                {
                    Debug.Log($"[UserService] User logged out.");
                    return;
                }

                Debug.Log($"[UserService] Current 'Profile' was changed. New player guid: {Profile?.PlayerGuid?.Value}");
            }
        }

        [Obsolete("Obsolete in favor of the async approach, through ProgressProvider and ProgrammeProgressProvider.")]
        public UserProgressData Progress
        {
            get => progress;

            // Private, so SetCurrentProgress is the only outside way to replace progress; each
            // assignment rewires the progress save listener.
            private set
            {
                progress = value;
                SaveOnChange(progress);
                Debug.Log("[UserService] Current 'Progress' was changed.");
            }
        }

        public bool Authenticated => Profile != null;

        public bool UpgradeMinorAvailable { get; set; } = false;

        public bool UpgradeMajorAvailable { get; set; } = false;

        public bool UnlockNextBuilding { get; set; } = false;

        /// <summary>
        /// Initializes the user service right after the very "first login".
        /// </summary>
        public async UniTask Initialize()
        {
            // Awaits an already completed task, so the method finishes synchronously after
            // subscribing to scene loads; without that subscription PreviousSceneName stays null.
            await UniTask.CompletedTask;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public async UniTask<bool> HasAvailableProfiles()
        {
            // True when the provider reports one or more stored profiles.
            var allProfiles = await userDataProvider.GetAllProfiles();
            var availableProfilesCount = allProfiles.Count;
            var hasAvailableProfiles = availableProfilesCount > 0;
            return hasAvailableProfiles;
        }

        public void SetCurrentProgress(UserProgressData userProgressData)
        {
            Progress = userProgressData;
        }

        public string PreviousSceneName => previousSceneName;

        public string LastExerciseId => lastExerciseId;

        public string GameworldScene { get; set; }

        public UserProfileData GetPlayerProfile(Guid userId)
        {
            // Reads Result from the returned task instead of awaiting it, then indexes the
            // dictionary. An unknown id throws KeyNotFoundException instead of returning null.
            var allPlayerProfiles = userDataProvider.GetAllProfiles();
            var playerProfile = allPlayerProfiles.Result[userId];
            return playerProfile;
        }

        public async UniTask<UserProfileData> GetPlayerProfile(string email)
        {
            var allUserProfiles = await userDataProvider.GetAllProfiles();
            // Compares mail with ordinal ==, so case differences do not match; returns null when
            // no profile matches.
            var userProfile = allUserProfiles.Values.FirstOrDefault(u => u.PlayerMail.Value == email);

            return userProfile;
        }

        public bool IsUserOnboardedAt(string progressionId)
        {
            // Without an active programme the answer is false, even if Progress holds the flag.
            if (!progressProvider.ThereIsAnActiveProgramme)
            {
                return false;
            }

            // A cutscene counts as onboarded only if its key exists and is true, so a key stored
            // as false reads the same as a missing one.
            return Progress != null ? Progress.OnboardedCutscenes.ContainsKey(progressionId) && Progress.OnboardedCutscenes[progressionId] : false;
        }

        public async UniTask<bool> IsCurrentUserOnboardedAt(string progressionId, Programme.Model.Programme programme)
        {
            // Reads progress for the given programme and the logged-in learner, not the
            // synchronous Progress object; Profile must be set.
            var progress = await (await progressProvider.GetProgressForProgramme(programme)).GetProgressForUser(Profile.PlayerGuid.Value);

            return progress != null ? progress.OnboardedCutscenes.ContainsKey(progressionId) && progress.OnboardedCutscenes[progressionId] : false;
        }

        public bool IsUserRegistered()
        {
            // Registered means a non-empty mail and at least one mail preference entry, whatever
            // its value.
            return !string.IsNullOrEmpty(Profile.PlayerMail.Value) && Profile.PlayerMailPrefs.Count > 0;
        }

        private async UniTask<bool> IsOnboarded(string progressionId, Guid guid)
        {
            // Looks up the learner by the given guid in the current programme's progress.
            var progress = await (await progressProvider.GetProgressForCurrentProgramme()).GetProgressForUser(guid);

            return progress.OnboardedCutscenes.ContainsKey(progressionId) && progress.OnboardedCutscenes[progressionId];
        }

        public async UniTask SetUserOnboardedId(string progressionId)
        {
            var programmeProgress = await progressProvider.GetProgressForCurrentProgramme();
            var progress          = await programmeProgress.GetProgressForUser(Profile.PlayerGuid.Value);

            // Overwrites or adds the flag, then saves the whole programme progress so the change
            // persists.
            progress.OnboardedCutscenes[progressionId] = true;
            await programmeProgress.Save();
        }

        public UniTask SetPlayerName(string playerName)
        {
            // Writes straight into the reactive field and returns a completed task; no save is
            // called here.
            Profile.PlayerName.Value = playerName;

            return UniTask.CompletedTask;
        }

        public UniTask SetPlayerGroup(int playerGroup)
        {
            Profile.PlayerGroup.Value = playerGroup;

            return UniTask.CompletedTask;
        }

        public async UniTask SetPlayerGrade(Guid userId, int playerGrade)
        {
            // The grade goes through the provider by user id, not through the in-memory Profile or
            // Progress.
            await userDataProvider.UpdateUserGrade(userId, playerGrade);
        }

        public async UniTask SetPlayerCurrentBuilding(string buildingId)
        {
              // Uses the logged-in learner's guid.
              await SetPlayerCurrentBuilding(Profile.PlayerGuid.Value, buildingId);
        }

        public async UniTask SetPlayerCurrentBuilding(Guid username, string buildingId)
        {
            var programmeProgress = await progressProvider.GetProgressForCurrentProgramme();
            var progress          = await programmeProgress.GetProgressForUser(username);

            // Changes the current programme's progress for that learner. No save is called here,
            // and the synchronous Progress.PlayerCurrentBuilding is not touched.
            progress.PlayerCurrentBuilding.Value = buildingId;
            await UniTask.CompletedTask;
        }

        public UniTask SetPlayerMail(string mail)
        {
            Profile.PlayerMail.Value = mail;

            return UniTask.CompletedTask;
        }

        public UniTask SetPlayerMailPrefs(string mailPrefId, bool value)
        {
            // Updates an existing preference or adds a new one, so a repeated id never throws.
            if (Profile.PlayerMailPrefs.ContainsKey(mailPrefId))
            {
                Profile.PlayerMailPrefs[mailPrefId] = value;
            }
            else
            {
                Profile.PlayerMailPrefs.Add(mailPrefId, value);
            }

            return UniTask.CompletedTask;
        }

        public void ResetProfile()
        {
            // Clears identity fields but keeps PlayerGuid, so the learner stays logged in and
            // Authenticated stays true.
            Profile.PlayerGroup.Value = 0;
            Profile.PlayerMail.Value = null;
            Profile.PlayerName.Value = null;
            Profile.PlayerMailPrefs.Clear();
        }

        public void ResetProgress()
        {
            // Empties stars, onboarding flags and per-grade progress, but the grade number and
            // current building stay set. Members that index Progress.Grades then throw until
            // progress is populated again.
            Progress.Stars.Clear();
            Progress.OnboardedCutscenes.Clear();
            Progress.Grades.Clear();
        }

        public void AddExerciseProgress(string exerciseId, int amount, int stars = 0)
        {
            // Stores the building id in a field, then indexes grade and building straight from
            // Progress; both must exist there or this throws.
            currentBuilding = Progress.PlayerCurrentBuilding.Value;
            var progress = Progress.Grades[Grade.IdFromNumber(Progress.PlayerGrade.Value)].Buildings[currentBuilding];
            // A null result skips the unlocking step.
            var addedExerciseProgress = progress.AddGameProgress(exerciseId, amount, stars);

            // Add the available ids of previous exercises
            if (addedExerciseProgress != null)
            {
                // Only a recorded assessment opens the lessons before it; a regular exercise
                // leaves locks as they are.
                if (addedExerciseProgress.IsAssessment)
                {
                    UnlockPreviosExercises(addedExerciseProgress.Id);
                }
            }

            // Marks progress for the remote copy before the local save.
            Progress.FlaggedForRemoteSave = true;
            userDataProvider.SaveUserProgress(Profile.PlayerGuid.Value, Progress);

            // Anything that happened is safely saved. We can now notify other systems about lessons that were completed
            foreach (var completedLessonId in progress.RecentlyCompletedLessonIds) {
                ReportLessonCompletion(completedLessonId);
            }
            // Cleared after reporting so that the next call does not dispatch the same lessons
            // again.
            progress.RecentlyCompletedLessonIds.Clear();
        }

        private void UnlockPreviosExercises(string exerciseId)
        {
            // Looks up the building config for the learner's grade and current building; the
            // unlocking follows this config's lesson order.
            var building = gradeDataProvider.Grades.FirstOrDefault(x => x.GradeId.Equals(Grade.IdFromNumber(Progress.PlayerGrade.Value)))
                            .Buildings.Find(x => x.BuildingId.Equals(Progress.PlayerCurrentBuilding.Value));

            // Stays 0 if no lesson contains the exercise, so only the first lesson is unlocked.
            var assessmentId = 0;
            // Get the Id of the assessment we're unlocking content for
            for (int i = 0; i < building.Lessons.Count; i++)
            {
                // The loop has no break, so if several lessons contain the id, the last one wins.
                if (building.Lessons[i].Configuration.Where(x => x.ExerciseId == exerciseId).Any())
                {
                    assessmentId = i;
                }
            }

            // Unlock all previous exercises for that assessment
            for (int i = assessmentId;  i >= 0; i--)
            {
                foreach (var exerciseIdKey in Progress.Grades[Grade.IdFromNumber(Progress.PlayerGrade.Value)].Buildings[Progress.PlayerCurrentBuilding.Value].Lessons[building.Lessons[i].LessonId].Games.Keys)
                {
                    // The lesson flag is cleared inside the games loop, so a lesson with no games
                    // keeps its current lock.
                    Progress.Grades[Grade.IdFromNumber(Progress.PlayerGrade.Value)].Buildings[Progress.PlayerCurrentBuilding.Value].Lessons[building.Lessons[i].LessonId].IsLocked = false;
                    
                    // Assessment games keep their lock; only regular exercises in these lessons
                    // are opened.
                    if (!Progress.Grades[Grade.IdFromNumber(Progress.PlayerGrade.Value)].Buildings[Progress.PlayerCurrentBuilding.Value].Lessons[building.Lessons[i].LessonId].Games[exerciseIdKey].IsAssessment)
                    {
                        Progress.Grades[Grade.IdFromNumber(Progress.PlayerGrade.Value)].Buildings[Progress.PlayerCurrentBuilding.Value].Lessons[building.Lessons[i].LessonId].Games[exerciseIdKey].IsLocked = false;
                    }
                }
            }
        }

        public void AddCompetency(IEnumerable<string> competencies)
        {
            // Competencies are keyed by the grade number, not the grade id string.
            var currentGrade = Progress.PlayerGrade.Value;
            var gradeCompetencies = Progress.GradeCompetenciesLearned;

            if (!gradeCompetencies.ContainsKey(currentGrade))
            {
                gradeCompetencies.Add(currentGrade, new List<string>());
            }

            // Duplicates are skipped both across calls and within one call; no save is called
            // here.
            foreach (var competency in competencies)
            {
                if (!gradeCompetencies[currentGrade].Contains(competency))
                {
                    gradeCompetencies[currentGrade].Add(competency);
                }
            }
        }

        public void SetExerciseProgress(string exerciseId, int amount, int stars = 0)
        {
            currentBuilding = Progress.PlayerCurrentBuilding.Value;
            var progress = Progress.Grades[Grade.IdFromNumber(Progress.PlayerGrade.Value)].Buildings[currentBuilding];
            // Writes the values given instead of adding to them, and unlike AddExerciseProgress it
            // never unlocks earlier lessons.
            progress.SetGameProgress(exerciseId, amount, stars);
            Progress.FlaggedForRemoteSave = true;
            userDataProvider.SaveUserProgress(Profile.PlayerGuid.Value, Progress);

            // Anything that happened is safely saved. We can now notify other systems about lessons that were completed
            foreach (var completedLessonId in progress.RecentlyCompletedLessonIds) {
                ReportLessonCompletion(completedLessonId);
            }
            progress.RecentlyCompletedLessonIds.Clear();
        }

        public void SetAssessementFailed(string exerciseId, int mistakesmade)
        {
            currentBuilding = Progress.PlayerCurrentBuilding.Value;
            var progress = Progress.Grades[Grade.IdFromNumber(Progress.PlayerGrade.Value)].Buildings[currentBuilding];
            // The flag is set before the failure is recorded, and the whole Progress is then
            // saved; no lesson completion is reported on failure.
            Progress.FlaggedForRemoteSave = true;

            progress.SetAssessementFailed(exerciseId, mistakesmade);
            userDataProvider.SaveUserProgress(Profile.PlayerGuid.Value, Progress);
        }

        private void ReportLessonCompletion(string lessonId) {
            // Resolves the lesson by id in the grade data and sends its id and lower-cased type,
            // plus the ids of its building and grade.
            Lesson lesson = gradeDataProvider.LessonsByLessonId[lessonId];
            eventDispatcher.DispatchEvent(new LearnerCompletedLessonEvent {
                LessonId = lesson.LessonId,
                LessonType = lesson.LessonType.ToLower(),
                BuildingId = lesson.Building.BuildingId,
                GradeId = lesson.Building.Grade.GradeId
            });
        }

        public async UniTask<ExerciseProgress> GetExerciseProgress(string exerciseId)
        {
            var progressProvider = await this.progressProvider.GetProgressForCurrentProgramme();
            var progress = await progressProvider.GetProgressForUser(Profile.PlayerGuid.Value);

            // Returns null when the learner has no entry for that exercise in the current
            // programme.
            return progress.ExerciseProgresses.FirstOrDefault(exerciseProgress => exerciseProgress.Id == exerciseId);
        }

        public async UniTask UpdateProgressConfig()
        {
            // Once fetched for this login, later calls return without populating progress again.
            if (fetchCompleted)
            {
                await UniTask.CompletedTask;
                return;
            }

            // If the fetch throws, fetchCompleted stays false and the next call tries again.
            await FetchGradesConfig();
        }

        public async UniTask<Dictionary<Guid, UserProfileData>> GetAllAvailableProfiles()
        {
            return await userDataProvider.GetAllProfiles();
        }

        public async UniTask RemoveUserAccount(Guid id)
        {
            await userDataProvider.RemoveUserAccount(id);
        }

        private void SaveOnChange(UserProfileData profile)
        {
            if (profile == null)
            {
                // Disposes the current listener without assigning a new one, so nothing is saved
                // after log-out.
                profileSubscriptionDisposable.Disposable.Dispose();
                return;
            }

            // Create new change listener.
            profileSubscriptionDisposable.Disposable = profile
                                                       .ObserveAnyChange()
                                                       .Throttle(TimeSpan.FromTicks(1) /* Prevents saving too often too fast.*/)
                                                       .Subscribe(_ =>
                                                       {
                                                           Debug.Log($"[{GetType().Name}] Save user profile data of {profile.PlayerGuid.Value}");

                                                           profile.BumpVersion();
                                                           userDataProvider.SaveUserProfile(profile.PlayerGuid.Value, profile);
                                                       });
        }

        private void SaveOnChange(UserProgressData progress)
        {
            // The progress belongs to the learner logged in when it is set, and is saved under them
            // even once another learner has logged in.
            var owner = Profile;
            progressSubscriptionDisposable.Disposable = progress.ObserveAnyChange()
                .Throttle(TimeSpan.FromTicks(1) /* Prevents saving too often too fast.*/)
                .Subscribe(_ =>
                {
                    // A change while nobody is logged in is not saved; while someone is logged in,
                    // the save still goes under the captured owner.
                    if (Profile == null || !Profile.PlayerGuid.HasValue)
                    {
                        return;
                    }

                    progress.BumpVersion();
                    userDataProvider.SaveUserProgress(owner.PlayerGuid.Value, progress);
                });
        }

        private async UniTask FetchGradesConfig()
        {
            // A fresh command is created per fetch; it fills the current Progress before the save
            // below.
            var populateProgressCommand = populateProgressDataCommandFactory.Create();

            await populateProgressCommand.Execute(Progress, null);
            userDataProvider.SaveUserProgress(Profile.PlayerGuid.Value, Progress);

            fetchCompleted = true;
        }

        public async UniTask<TimeSpan> GetTimePlayed(Guid userId)
        {
            var progress = await userDataProvider.GetUserProgressByPlayerGuid(userId);

            // A learner with no stored progress reports zero playtime instead of failing.
            if (progress == null)
            {
                return TimeSpan.Zero;
            }

            return progress.TotalPlaytime.Value;
        }

        public async UniTaskVoid SetMinorUpgradeReward(string minorUpgradeId)
        {
            // UniTaskVoid means callers cannot await this; the unlock, the remote flag and the
            // save all happen before the first await. The upgrade id must exist in the current
            // building's dictionary.
            CurrentBuildingProgress.MinorUpgrades[minorUpgradeId].IsLocked = false;
            Progress.FlaggedForRemoteSave = true;
            userDataProvider.SaveUserProgress(Profile.PlayerGuid.Value, Progress);
            await UniTask.CompletedTask;
        }

        public async UniTaskVoid SetMajorUpgradeReward(string majorUpgradeId)
        {
            // Same steps as the minor upgrade, for the major-upgrade dictionary.
            CurrentBuildingProgress.MajorUpgrades[majorUpgradeId].IsLocked = false;
            Progress.FlaggedForRemoteSave = true;
            userDataProvider.SaveUserProgress(Profile.PlayerGuid.Value, Progress);
            await UniTask.CompletedTask;
        }

        public MelvoRio.CantWaitToLearn.Grades.Building GetBuildingConfig(int i)
        {
            // Indexes the current grade's building list with no range check.
            return CurrentGradeConfig.Buildings[i];
        }

        public BuildingProgress GetBuildingProgress(int i)
        {
            // Indices at or past the building count give null; otherwise the building id is read
            // from the config and used to index progress.
            if (CurrentGradeConfig.Buildings.Count <= i) { return null; }
            return CurrentGradeProgress.Buildings[CurrentGradeConfig.Buildings[i].BuildingId];
        }

        public bool CheckIfAllAssessmentsCompletedInBuilding(int i)
        {
            BuildingProgress building = GetBuildingProgress(i);
            // A locked building counts as not completed, without checking its assessments.
            if (building.IsLocked) { return false; }
            return building.AreAllAssessmentsCompleted();
        }

        public BuildingProgress GetNextBuildingProgress()
        {
            // Example: current index 1 in a grade with 3 building progress entries gives 2, which
            // is below 3, so building 2 is returned; index 2 gives 3 and null.
            int num = (CurrentBuildingIndex + 1);
            if (num < CurrentGradeProgress.Buildings.Count)
            {
                return GetBuildingProgress(num);
            }
            return null;
        }

        public Lesson GetCurrentAssessment(MelvoRio.CantWaitToLearn.Grades.Building building)
        {
            Lesson currentAssessment = null; 
            // Takes the first lesson in config order that is an assessment and is not completed.
            for (int i = 0; i < building.Lessons.Count; i++)
            {
                if (building.Lessons[i].IsAssessment && !building.Lessons[i].IsCompleted)
                {
                    currentAssessment = building.Lessons[i];
                    break;
                }
            }
            // Null, or an entry with no id, means every assessment is done; the error is logged
            // but the value is still returned to the caller.
            if (currentAssessment == null || String.IsNullOrEmpty(currentAssessment.LessonId))
            {
                Debug.LogError("REACHED THE END OF THE BUILDING -> UNLOCK NEXT BUILDING");
            }

            return currentAssessment;
        }

        public UniTask LogOut()
        {
            if (Profile == null)
            {
                Debug.LogError($"[{GetType().Name}] Cannot log out when no user is logged in.");
                return UniTask.CompletedTask;
            }

            // The session-end event is only sent for a profile that has a name.
            if (!string.IsNullOrEmpty(Profile?.PlayerName?.Value))
            {
                eventDispatcher.DispatchEvent(new EndPlaySessionEvent { At = DateTime.Now });
            }
            
            // Goes through the setter, which disposes the profile save listener; Progress is left
            // as it is.
            Profile = null;

            return UniTask.CompletedTask;
        }

        public UniTask<UserProfileData> LogInAs(Guid accountId)
        {
            // Logging out first ends the old session and drops its save listener before the new
            // profile is set. LogOut finishes synchronously, so not awaiting it loses nothing.
            if (Authenticated)
            {
                // Log out of the current user before loggin into the new one
                LogOut();
            }

            // Forces UpdateProgressConfig to populate progress again for the new learner.
            fetchCompleted = false; // reset status

            UserProfileData user = userDataProvider.GetUserProfileByPlayerGuid(accountId);
            
            // Assigning through the setter subscribes the save listener to the new profile.
            Profile = user;

            return UniTask.FromResult(Profile);   
        }

        public void SaveMinigameInteractionProgress(string id, int currentInteraction, int accumulatedTotalLives, int mistakesMade, int incorrectInteractions) {
            // Looks up the exercise by id in the synchronous Progress.
            var progress = Progress.GetExerciseProgress(id);

            if (progress == null)    
            {
                Debug.LogWarning("[UserService] Attempting to save minigame interaction progress, but minigame progress was not found in UserProgressData. It could be that this interaction was opened from the debug panel and that it's not in the curriculum. If you didn't open this interaction from the debug panel you should look into this warning.");
                return;
            }

            // Overwrites the stored counters with the latest values; no save is called here.
            progress.incorrectIteractions = incorrectInteractions;
            progress.currentInteraction = currentInteraction;
            progress.accumulatedTotalLives = accumulatedTotalLives;
            progress.mistakesMade = mistakesMade;
        }

        public UniTask SetUserDataTrackingConsent(Guid userGuid, bool consents)
        {
            var userProfile = userDataProvider.GetUserProfileByPlayerGuid(userGuid);

            // Unchanged consent is a no-op: nothing is saved and no event is sent.
            if (userProfile.PlayerConsentPrefs.Value == consents)
            {
                return UniTask.CompletedTask;
            }

            userProfile.PlayerConsentPrefs.Value = consents;

            // The profile is saved first, then the change is announced with the learner's guid and
            // new value.
            userDataProvider.SaveUserProfile(userGuid, userProfile);
            eventDispatcher.DispatchEvent(new UserTrackingConsentChangedEvent() { PlayerGuid = userGuid, Consents = consents});

            return UniTask.CompletedTask;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode sceneMode)
        {
            // Example: loading scene A, then B, leaves previous = A and current = B; after the
            // first load, previous is null.
            this.previousSceneName = currentSceneName;
            currentSceneName = scene.name;
        }

        public void SetLastExerciseId(string id)
        {
            // Only stores the id, which LastExerciseId exposes.
            lastExerciseId = id;
        }

        public void AddAssessmentMistake(string assessment, string competency)
        {
            // Logs the competency on every call.
            Debug.Log(competency);
            if (!Progress.AssessmentInteractionMistakes.ContainsKey(assessment))
            {
                Progress.AssessmentInteractionMistakes.Add(assessment, new List<string>());
            }

            // Each competency is listed once per assessment; no save is called here.
            if (!Progress.AssessmentInteractionMistakes[assessment].Contains(competency))
            {
                Progress.AssessmentInteractionMistakes[assessment].Add(competency);
            }
        }
    }
}
