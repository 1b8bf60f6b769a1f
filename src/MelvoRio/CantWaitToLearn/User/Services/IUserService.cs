/*
 * Declares the session-level user API: the current profile and progress, the current grade and
 * building with their progress, onboarding and registration checks, profile setters, exercise and
 * assessment tracking, login and logout, and lookups of other players. Profile setters are
 * awaitable UniTask calls, while exercise, assessment and minigame progress updates are
 * synchronous void methods.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.User.Services
{
    public interface IUserService
    {
        UserProfileData Profile { get; }
        UserProgressData Progress { get; }
        void SetCurrentProgress(UserProgressData userProgressData);

        /// <summary>
        /// Each Current*Config property is paired with a Current*Progress property for the same
        /// grade or building.
        /// </summary>
        Grade CurrentGradeConfig { get; }
        GradeProgress CurrentGradeProgress { get; }

        Building CurrentBuildingConfig { get; }
        BuildingProgress CurrentBuildingProgress { get; }

        /// <summary>
        /// GetBuildingConfig, GetBuildingProgress and CheckIfAllAssessmentsCompletedInBuilding also
        /// take an int building position.
        /// </summary>
        int CurrentBuildingIndex { get; }

        bool Authenticated { get; }

        UniTask<bool> HasAvailableProfiles();

        /// <summary>
        /// These flags have public setters, so any holder of the service can raise or clear them.
        /// </summary>
        public bool UpgradeMinorAvailable { get; set; }
        public bool UpgradeMajorAvailable { get; set; }

        public bool UnlockNextBuilding { get; set; }

        /// <summary>
        /// Read-only here; LastExerciseId is written through SetLastExerciseId.
        /// </summary>
        public string PreviousSceneName { get; }
        public string LastExerciseId { get; }

        public string GameworldScene { get; set; }

        /// <summary>
        /// Synchronous check; IsCurrentUserOnboardedAt is the awaitable form and also takes a
        /// Programme.
        /// </summary>
        bool IsUserOnboardedAt(string progressionId);
        UniTask<bool> IsCurrentUserOnboardedAt(string progressionId, CantWaitToLearn.Programme.Model.Programme programme);
        bool IsUserRegistered();
        UniTask SetUserOnboardedId(string progressionId);
        UniTask SetPlayerName(string playerName);
        UniTask SetPlayerGroup(int playerGroup);
        UniTask SetPlayerGrade(Guid username, int playerGrade);
        UniTask SetPlayerMail(string mail);
        UniTask SetPlayerMailPrefs(string mailPrefId, bool value);
        UniTask SetUserDataTrackingConsent(Guid userGuid, bool consents);
        void ResetProfile();
        void ResetProgress();

        UniTask RemoveUserAccount(Guid id);

        UniTask UpdateProgressConfig();
        /// <summary>
        /// stars defaults to 0 when omitted, in both the add and the set variant.
        /// </summary>
        void AddExerciseProgress(string exerciseId, int amount, int stars = 0);
        void SetExerciseProgress(string exerciseId, int amount, int stars = 0);
        void SetAssessementFailed(string exerciseId, int mistakesmade);
        UniTask<ExerciseProgress> GetExerciseProgress(string exerciseId);
        
        /// <summary>
        /// One overload takes only the building id; the other also names the user by Guid.
        /// </summary>
        UniTask SetPlayerCurrentBuilding(string buildingId);
        UniTask SetPlayerCurrentBuilding(Guid username, string buildingId);
        /// <summary>
        /// UniTaskVoid returns cannot be awaited, so callers cannot wait for these reward writes or
        /// see their exceptions.
        /// </summary>
        UniTaskVoid SetMinorUpgradeReward(string minorUpgradeId);
        UniTaskVoid SetMajorUpgradeReward(string majorUpgradeId);
        Building GetBuildingConfig(int i);
        BuildingProgress GetBuildingProgress(int i);
        bool CheckIfAllAssessmentsCompletedInBuilding(int i);
        BuildingProgress GetNextBuildingProgress();
        UniTask Initialize();
        /// <summary>
        /// Player as in pupil
        /// </summary>
        UniTask<UserProfileData> LogInAs(Guid userGuid);
        UniTask LogOut();
        UniTask<TimeSpan> GetTimePlayed(Guid userId);
        /// <summary>
        /// The lookup by Guid is synchronous, while the lookup by email below is awaitable.
        /// </summary>
        UserProfileData GetPlayerProfile(Guid userId);
        UniTask<UserProfileData> GetPlayerProfile(string email);
        void AddCompetency(IEnumerable<string> competencies);
        void SaveMinigameInteractionProgress(string id, int currentProgress, int accumulatedTotalLives, int mistakesMade, int incorrectInteractions);
        void SetLastExerciseId(string id);
        Lesson GetCurrentAssessment(Building building);
        void AddAssessmentMistake(string assessment, string interaction);
    }
}
