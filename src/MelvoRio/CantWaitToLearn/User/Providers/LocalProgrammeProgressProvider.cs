using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Syvovo.Events;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Events;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Utils;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;
using Debug = UnityEngine.Debug;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
    using Programme = MelvoRio.CantWaitToLearn.Programme.Model.Programme;

    /// <summary>
    /// The programme progress provider that is traditionally used locally using Player Preferences for persistence.
    /// </summary>
    public class LocalProgrammeProgressProvider : IProgrammeProgressProvider
    {
        /// <summary>
        /// Filled by Zenject after construction, so it is null inside the constructor and only
        /// usable from the async methods onward.
        /// </summary>
        [Inject] private readonly IEventDispatcher eventDispatcher;

        /// <summary>
        /// This dictionary holds the progress data for a specific user and is unique per programme.
        /// </summary>
        private Dictionary<Guid, UserProgressData> progressDataByUserGuid;

        /// <summary>
        /// Holds a reference to the programme this provider is for.
        /// This reference is used to get the ids for the grades and levels.
        /// </summary>
        public Programme Programme { get; private set; }

        /// <summary>
        /// Holds a reference to the Player Prefs key to save this programme progress to.
        /// </summary>
        public string PersistencePlayerPrefsKey => UserDataPlayerPrefUtils.GetPlayerProgressPlayerPrefKeyForProgramme(Programme);

        /// <summary>
        /// Programme progress provider for the local programme progress.
        /// </summary>
        /// <param name="programme"></param>
        public LocalProgrammeProgressProvider(Programme programme)
        {
            Programme = programme;
        }

        /// <summary>
        /// Load the local progress from the local cache.
        /// </summary>
        /// <returns></returns>
        public async UniTask Load()
        {
            // Passing null as the default makes a missing key and an empty stored string take the
            // same path below.
            var progressDataAsJson = PlayerPrefsUtils.GetString(PersistencePlayerPrefsKey, null);
            if (string.IsNullOrEmpty(progressDataAsJson))
            {
                // A fresh empty dictionary here is what lets every other method index
                // progressDataByUserGuid without a null check once Load has run.
                progressDataByUserGuid = new Dictionary<Guid, UserProgressData>();
                return;
            }

            // Malformed JSON throws out of Load and leaves the previous dictionary in place; the
            // stored JSON "null" yields a null dictionary.
            var dict = JsonConvert.DeserializeObject<Dictionary<Guid, UserProgressData>>(progressDataAsJson);
            progressDataByUserGuid = dict;
        }

        /// <summary>
        /// Save the local progress to the device.
        /// </summary>
        /// <returns></returns>
        public async UniTask Save()
        {
            // Serialization only needs the dictionary, but the key is built from Programme, so
            // nothing is written without one.
            if (Programme == null)
            {
                Debug.LogError($"[{GetType().Name}] Cannot save progress as there is no programme loaded currently.");
                return;
            }

            PlayerPrefsUtils.SetString(PersistencePlayerPrefsKey, JsonConvert.SerializeObject(progressDataByUserGuid));
        }

        /// <summary>
        /// Ensures there is progress data for the user with the given guid.
        /// If it does not exist yet, create progress data for that user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask EnsureProgressForUser(Guid userGuid)
        {
            // HasProgressForUser is awaited first so an existing user's progress is never replaced
            // with a blank record.
            if (await HasProgressForUser(userGuid))
            {
                return;
            }

            await CreateProgressForUser(userGuid);
        }

        /// <summary>
        /// Creates progress data in this programme for the user with the given guid.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask CreateProgressForUser(Guid userGuid)
        {
            // Logs the Programme object itself, not its Id, so the text depends on its ToString.
            Debug.Log($"[{GetType().Name}] Creating progress data for user with guid '{userGuid}' in programme with id '{Programme}'.");
            // Duplicate creation is refused and logged, keeping the earlier record intact.
            if (progressDataByUserGuid.ContainsKey(userGuid))
            {
                Debug.LogError($"[{GetType().Name}] Progress data for user with guid '{userGuid}' in programme with id '{Programme}' already exists. Will not overwrite progress.");
                return;
            }

            progressDataByUserGuid[userGuid] = new UserProgressData();
        }

        /// <summary>
        /// Check if there is progress data for the user with the given guid.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask<bool> HasProgressForUser(Guid userGuid)
        {
            return progressDataByUserGuid.ContainsKey(userGuid);
        }

        /// <summary>
        /// Remove progress data in this programme for the user with the given guid.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask RemoveProgressForUser(Guid userGuid)
        {
            Debug.Log($"[{GetType().Name}] Removing progress data for user with guid '{userGuid}' in programme with id '{Programme}'.");
            // Removing an unknown user is a silent no-op; the change only reaches PlayerPrefs
            // after a later Save.
            if (!progressDataByUserGuid.ContainsKey(userGuid))
            {
                return;
            }

            progressDataByUserGuid.Remove(userGuid);
        }

        /// <summary>
        /// Get the progress data for a specific user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask<UserProgressData> GetProgressForUser(Guid userGuid)
        {
            // Reading a user that has no record creates an empty one in memory, so this getter
            // never returns null for a loaded provider, but the new record is not saved.
            await EnsureProgressForUser(userGuid);
            return progressDataByUserGuid[userGuid];
        }

        /// <summary>
        /// Get the progress data for a specific user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        [System.Obsolete("Obsolete in favor of its async variant 'GetProgressForUser'.")]
        public UserProgressData GetProgressForUserSync(Guid userGuid)
        {
            // Unlike the async getter this does not create a record; callers must handle a null
            // result.
            if (!progressDataByUserGuid.ContainsKey(userGuid))
            {
                Debug.LogError($"[{GetType().Name}] No progress data for user with guid '{userGuid}' in programme with id '{Programme}' was found. Cannot set the grade of this user.");
                return null;
            }

            return progressDataByUserGuid[userGuid];
        }

        /// <summary>
        /// Set the progress data for a specific user.
        /// Note: replaces the complete progress data for that user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="userProgressData"></param>
        /// <returns></returns>
        public async UniTask SetProgressForUser(Guid userGuid, UserProgressData userProgressData)
        {
            if (Programme == null)
            {
                Debug.LogError($"[{GetType().Name}] Cannot set progress of user with guid '{userGuid}' as there is no programme loaded currently.");
                return;
            }

            // Replaces by reference and does not save; the caller must call Save to persist it.
            progressDataByUserGuid[userGuid] = userProgressData;
        }

        /// <summary>
        /// Get the progress data for all players.
        /// </summary>
        /// <returns></returns>
        public async UniTask<Dictionary<Guid, UserProgressData>> GetProgressForAllUsers()
        {
            if (Programme == null)
            {
                Debug.LogError($"[{GetType().Name}] Cannot get progress of all users as there is no programme loaded currently.");
                return new Dictionary<Guid, UserProgressData>();
            }

            // Returns the live dictionary, so callers that edit it change this provider's state
            // directly.
            return progressDataByUserGuid;
        }

        /// <summary>
        /// Get the list of unique grade ids, of the grades which are "active" between all users.
        /// </summary>
        /// <returns></returns>
        public async UniTask<IEnumerable<string>> GetActiveGradeIds()
        {
            var v = (await GetProgressForAllUsers()).Values;
            // One id per distinct grade number, e.g. three users on grades 2, 2 and 3 give two
            // ids.
            return v?.Select(userProgress => Grade.IdFromNumber(userProgress.PlayerGrade.Value)).Distinct();
        }

        /// <summary>
        /// Set the grade of a specific user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public async UniTask SetUserGrade(Guid userGuid, int grade)
        {
            // Unlike GetProgressForUser this does not create a missing record; it only logs and
            // does nothing.
            if (!progressDataByUserGuid.ContainsKey(userGuid))
            {
                Debug.LogError($"[{GetType().Name}] No progress data for user with guid '{userGuid}' in programme with id '{Programme.Id}' was found. Cannot set the grade {grade} for this user.");
                return;
            }

            // Changing grade also clears the current building, as that building belongs to the old
            // grade.
            progressDataByUserGuid[userGuid].PlayerGrade.Value = grade;
            // Also clear the current building which we are busy with.
            progressDataByUserGuid[userGuid].PlayerCurrentBuilding.Value = null;

            // Saved before the event is dispatched, so listeners that reload see the new grade.
            await Save();

            eventDispatcher.DispatchEvent(new UserGradeChangedEvent()
            {
                PlayerGuid = userGuid,
                Programme = Programme,
                GradeNumber = grade
            });
        }

        /// <summary>
        /// Get the grade progress for the current user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask<GradeProgress> GetCurrentUserGradeProgress(Guid userGuid)
        {
            var userProgress = await GetProgressForUser(userGuid);
            var grades = userProgress.Grades;
            // Grade progress is keyed by the grade id string, not the grade number.
            var currentGradeId = Grade.IdFromNumber(userProgress.PlayerGrade.Value);
            if (!grades.ContainsKey(currentGradeId))
            {
                // A user whose current grade has no recorded progress yet gets null instead of an
                // empty entry.
                return null;
            }

            return grades[currentGradeId];
        }

        /// <summary>
        /// Get the current grade id for a specific user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask<string> GetCurrentUserGradeId(Guid userGuid)
        {
            var gradeIndex = await GetCurrentUserGradeIndex(userGuid);
            return Grade.IdFromNumber(gradeIndex);
        }

        /// <summary>
        /// Get the current grade index for a specific user (the grade number).
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask<int> GetCurrentUserGradeIndex(Guid userGuid)
        {
            var userProgress = await GetProgressForUser(userGuid);
            return userProgress.PlayerGrade.Value;
        }

        /// <summary>
        /// Get the grade's progress fraction.
        /// number of completed games / number of total games
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask<float> GetGradeProgress(Guid userGuid)
        {
            // Floats so the final division is fractional; e.g. 3 completed of 8 games gives 0.375.
            float completedExercises = 0;
            float maxExercises = 0;

            var gradeProgress = await GetCurrentUserGradeProgress(userGuid);
            if (gradeProgress == null)
            {
                return 0;
            }

            // Every game in every lesson of every building of the current grade counts once in the
            // total.
            foreach (var buildingId in gradeProgress.Buildings.Keys)
            {
                var buildingProgress = gradeProgress.Buildings[buildingId];
                foreach (var lessonId in buildingProgress.Lessons.Keys)
                {
                    var lessonProgress = buildingProgress.Lessons[lessonId];
                    foreach (var gameId in lessonProgress.Games.Keys)
                    {
                        maxExercises++;
                        var gameProgress = lessonProgress.Games[gameId];
                        if (gameProgress.IsCompleted)
                        {
                            completedExercises++;
                        }
                    }
                }
            }

            // Guards the division when the grade has no games, returning 0 rather than NaN.
            if (maxExercises == 0)
            {
                return 0;
            }

            return completedExercises / maxExercises;
        }
    }
}
