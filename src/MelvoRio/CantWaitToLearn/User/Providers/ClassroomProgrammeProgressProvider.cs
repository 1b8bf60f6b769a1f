/*
 * Keeps one programme's progress records in memory, keyed by player guid, and syncs the signed-in
 * player's record with Google Classroom storage. Load rebuilds the dictionary and fills it with at
 * most the current player's record, and later lookups create empty records on demand through
 * EnsureProgressForUser. Changes stay local until Save runs. Save uploads only the signed-in
 * player's record, and only when that record is flagged for remote save. When a class is selected
 * it also writes a compressed copy to Azure blob storage. Of the methods here, only SetUserGrade
 * sets that flag, then saves, then announces the change through the event dispatcher.
 */
using Sirenix.OdinInspector;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Grades;
using System;
using System.Collections.Generic;
using System.Linq;
using Syvovo.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.User.Utils;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Storage;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Models;
using Google.Apis.Classroom.v1;
using Google.Apis.Classroom.v1.Data;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.User.Events;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
    public class ClassroomProgrammeProgressProvider : IProgrammeProgressProvider
    {
        /// <summary>
        /// Used only by SetUserGrade, to announce a grade change after it has been saved.
        /// </summary>
        [Inject] private readonly IEventDispatcher eventDispatcher;
        
        /// <summary>
        /// Supplies the signed-in player's guid and performs the Classroom reads and writes for
        /// Load and Save.
        /// </summary>
        [Inject] GoogleDataService googleDataService;
        
        [Inject] CompressedUserProgressTranslator progressTranslator;
        [Inject] ClassDataProvider classDataProvider;
        [Inject] AzureContainerStorageService azureContainerStorageService;

        public Programme.Model.Programme Programme { get; private set; }

        /// <summary>
        /// Computed on every read from the current Programme through the shared PlayerPrefs helper.
        /// </summary>
        public string PersistencePlayerPrefsKey
        {
            get
            {
                return UserDataPlayerPrefUtils.GetPlayerProgressPlayerPrefKeyForProgramme(Programme);
            }
        }
        
        /// <summary>
        /// Only Load creates this, so every method that indexes it needs Load to have completed
        /// first; Save alone checks it for null.
        /// </summary>
        private Dictionary<Guid, UserProgressData> progressDataByUserGuid;

        /// <summary>
        /// Set to the uploaded record's Version at the end of a remote save.
        /// </summary>
        private long prevProgress = 0;
        
        /// <summary>
        /// Only stores the programme; the provider holds no progress until Load runs.
        /// </summary>
        public ClassroomProgrammeProgressProvider(Programme.Model.Programme programme)
        {
            this.Programme = programme;
        }
        
        public async UniTask Load()
        {
            progressDataByUserGuid = new Dictionary<Guid, UserProgressData>();

            // An empty class id is passed to the service when no class is selected.
            string classId = "";
            
            //if were are currently logged in with Classroom then download the user data progress data from Google Classroom
            if (classDataProvider.CurrentClass != null)
            {
                classId = classDataProvider.CurrentClass.Id;
            }

            var userProgress = await googleDataService.GetUserProgressData(Programme.Id, classId);
            
            // A null result or a missing signed-in guid leaves the dictionary empty, so the first
            // lookup for that player creates a fresh record.
            if(googleDataService.CurrentlyLoggedInUserGuid != null && userProgress != null)
                progressDataByUserGuid.Add(googleDataService.CurrentlyLoggedInUserGuid.Value, userProgress);
        }

        public async UniTask Save()
        {
            if (Programme == null)
            {
                Debug.LogError($"[{GetType().Name}] Cannot save progress as there is no programme loaded currently.");
                return;
            }

            // With nobody signed in there is no record to upload, so the method ends without
            // writing anything.
            if (googleDataService.CurrentlyLoggedInUserGuid != null)
            {
                var currentPlayerGuid = googleDataService.CurrentlyLoggedInUserGuid.Value;
                // Skips the upload when the current user has no entry from Load or
                // CreateProgressForUser.
                if (progressDataByUserGuid != null && currentPlayerGuid != Guid.Empty && progressDataByUserGuid.ContainsKey(currentPlayerGuid) && progressDataByUserGuid[currentPlayerGuid] != null)
                {
                    // Unflagged records are skipped, so repeated Save calls without changes make
                    // no remote requests.
                    if (progressDataByUserGuid[currentPlayerGuid].FlaggedForRemoteSave)
                    {
                        // The flag is cleared before the uploads start; the record is sent again
                        // only after something sets it back to true.
                        progressDataByUserGuid[currentPlayerGuid].FlaggedForRemoteSave = false;
                        var classId = "";
                        
                        if (classDataProvider.CurrentClass != null)
                        {
                            classId = classDataProvider.CurrentClass.Id;
                        }
                        
                        // The full record goes to Classroom first; the compressed copy below is
                        // built from the same record.
                        await googleDataService.SaveUserProgressData(progressDataByUserGuid[currentPlayerGuid], Programme.Id, classId);

                        var compressedUserProgress =
                            progressTranslator.GetCompressedUserProgress(currentPlayerGuid,
                                progressDataByUserGuid[currentPlayerGuid]);
                        
                        var json = JsonConvert.SerializeObject(compressedUserProgress);
                        
                        // The Azure copy is named after a Classroom submission, so it is written
                        // only when a class is selected.
                        if (classDataProvider.CurrentClass != null)
                        {
                            // Finds the coursework with this fixed title and type in the current
                            // class, then the student's submission for it.
                            var coursework = await googleDataService.GetCourseWork(
                                classDataProvider.CurrentClass.Id,
                                "DO NOT DELETE - CWTL Course Work",
                                "SHORT_ANSWER_QUESTION");
                            
                            var studentSubmission = await googleDataService.GetStudentSubmission(
                                classDataProvider.CurrentClass.Id,
                                coursework,
                                "SHORT_ANSWER_QUESTION");
                            
                            // For example course 12, coursework 34 and submission 56 give the name
                            // 12_34_56_progress.json.
                            var fileName = $"{studentSubmission.CourseId}_{studentSubmission.CourseWorkId}_{studentSubmission.Id}_progress.json";
                            
                            await azureContainerStorageService.UploadObjectToAzureBlobStorage(compressedUserProgress, Programme.Id, fileName);
                        }
                        
                        // Remembers the version of the record that was just uploaded.
                        prevProgress = progressDataByUserGuid[currentPlayerGuid].Version;
                    }
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Leaves an existing record untouched; only an absent guid gets a new, empty record.
        /// </summary>
        public async UniTask EnsureProgressForUser(Guid userGuid)
        {
            if (await HasProgressForUser(userGuid))
            {
                return;
            }

            await CreateProgressForUser(userGuid);
        }

        /// <summary>
        /// Adds an empty record in memory only; nothing is persisted here.
        /// </summary>
        public UniTask CreateProgressForUser(Guid userGuid)
        {
            Debug.Log($"[{GetType().Name}] Creating progress data for user with guid '{userGuid}' in programme with id '{Programme}'.");
            
            // A duplicate guid is logged and ignored instead of replacing the existing progress.
            if (progressDataByUserGuid.ContainsKey(userGuid))
            {
                Debug.LogError($"[{GetType().Name}] Progress data for user with guid '{userGuid}' in programme with id '{Programme}' already exists. Will not overwrite progress.");
                return UniTask.CompletedTask;
            }

            progressDataByUserGuid[userGuid] = new UserProgressData();
            
            return UniTask.CompletedTask;
        }

        public UniTask<bool> HasProgressForUser(Guid userGuid)
        {
            return UniTask.FromResult(progressDataByUserGuid.ContainsKey(userGuid));
        }

        /// <summary>
        /// Removing an unknown guid does nothing, and the removal is local; no remote data is
        /// deleted here.
        /// </summary>
        public UniTask RemoveProgressForUser(Guid userGuid)
        {
            Debug.Log($"[{GetType().Name}] Removing progress data for user with guid '{userGuid}' in programme with id '{Programme}'.");
            
            if (!progressDataByUserGuid.ContainsKey(userGuid))
            {
                return UniTask.CompletedTask;
            }
            
            progressDataByUserGuid.Remove(userGuid);
            
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// An unknown guid first gets an empty record, which then stays in the dictionary, so the
        /// indexer below always finds an entry.
        /// </summary>
        public async UniTask<UserProgressData> GetProgressForUser(Guid userGuid)
        {
            await EnsureProgressForUser(userGuid);

            return progressDataByUserGuid[userGuid];
        }

        /// <summary>
        /// Unlike the async version it does not create a record; an unknown guid logs an error and
        /// yields null.
        /// </summary>
        [Obsolete("Obsolete in favor of its async variant 'GetProgressForUser'.")]
        public UserProgressData GetProgressForUserSync(Guid userGuid)
        {
            if (!progressDataByUserGuid.ContainsKey(userGuid))
            {
                Debug.LogError($"[{GetType().Name}] No progress data for user with guid '{userGuid}' in programme with id '{Programme}' was found. Cannot set the grade of this user.");
                return null;
            }

            return progressDataByUserGuid[userGuid];
        }

        /// <summary>
        /// Replaces the whole record for the guid, adding it if absent, without touching
        /// FlaggedForRemoteSave, so a later Save uploads it only if the given record is already
        /// flagged.
        /// </summary>
        public UniTask SetProgressForUser(Guid userGuid, UserProgressData userProgressData)
        {
            if (Programme == null)
            {
                Debug.LogError($"[{GetType().Name}] Cannot set progress of user with guid '{userGuid}' as there is no programme loaded currently.");
                return UniTask.CompletedTask;
            }
            
            progressDataByUserGuid[userGuid] = userProgressData;
            
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller that adds or removes entries
        /// changes this provider's state; without a programme it returns a new empty dictionary.
        /// </summary>
        public UniTask<Dictionary<Guid, UserProgressData>> GetProgressForAllUsers()
        {
            if (Programme == null)
            {
                Debug.LogError($"[{GetType().Name}] Cannot get progress of all users as there is no programme loaded currently.");
                return UniTask.FromResult(new Dictionary<Guid, UserProgressData>());
            }

            return UniTask.FromResult(progressDataByUserGuid);
        }

        public async UniTask<IEnumerable<string>> GetActiveGradeIds()
        {
            var allProgress = (await GetProgressForAllUsers()).Values;

            // Maps each player's grade number to its id and drops repeats; three players in grades
            // 2, 2 and 5 yield two ids.
            return allProgress?.Select(userProgress => Grade.IdFromNumber(userProgress.PlayerGrade.Value)).Distinct();
        }

        /// <summary>
        /// An unknown guid logs an error and returns without creating a record, saving or raising
        /// an event.
        /// </summary>
        public async UniTask SetUserGrade(Guid userGuid, int grade)
        {
            if (!progressDataByUserGuid.ContainsKey(userGuid))
            {
                Debug.LogError($"[{GetType().Name}] No progress data for user with guid '{userGuid}' in programme with id '{Programme.Id}' was found. Cannot set the grade {grade} for this user.");
                return;
            }

            // Flagging first is what makes the Save call below actually upload the change.
            progressDataByUserGuid[userGuid].FlaggedForRemoteSave = true;
            progressDataByUserGuid[userGuid].PlayerGrade.Value = grade;
            progressDataByUserGuid[userGuid].PlayerCurrentBuilding.Value = null;

            // The event is dispatched only after Save finishes, so listeners are notified once the
            // upload has completed.
            await Save();

            // Notify anything that needs to know that we changed grade
            eventDispatcher.DispatchEvent(new UserGradeChangedEvent()
            {
                PlayerGuid = userGuid,
                Programme = Programme,
                GradeNumber = grade
            });
        }

        public async UniTask<GradeProgress> GetCurrentUserGradeProgress(Guid userGuid)
        {
            var userProgressData = await GetProgressForUser(userGuid);
            var userGradesProgressData = userProgressData.Grades;
            // The grade number is turned into the key used by the Grades dictionary.
            var currentPlayerGradeId = Grade.IdFromNumber(userProgressData.PlayerGrade.Value);

            // Check if the current player has (had) progress for the current grade
            if (!userGradesProgressData.ContainsKey(currentPlayerGradeId))
            {
                // The current player has not had progress for the current grade
                return null;
            }

            return userGradesProgressData[currentPlayerGradeId];
        }

        public async UniTask<string> GetCurrentUserGradeId(Guid userGuid)
        {
            return Grade.IdFromNumber(await GetCurrentUserGradeIndex(userGuid));
        }

        /// <summary>
        /// Reads the grade number stored on the record, creating the record first if the guid has
        /// none.
        /// </summary>
        public async UniTask<int> GetCurrentUserGradeIndex(Guid userGuid)
        {
            var userProgressData = await GetProgressForUser(userGuid);
            var currentPlayerGradeId = userProgressData.PlayerGrade.Value;

            return currentPlayerGradeId;
        }

        /// <summary>
        /// Counts every game across all buildings and lessons of the current grade and returns the
        /// completed share as a fraction from 0 to 1; for example 3 completed out of 4 games gives
        /// 0.75.
        /// </summary>
        public async UniTask<float> GetGradeProgress(Guid userGuid)
        {
            float completedExercises = 0;
            float maxExercises = 0;

            var userGradeProgress = await GetCurrentUserGradeProgress(userGuid);
            // No entry for the current grade reports zero progress.
            if (userGradeProgress == null)
            {
                return 0;
            }

            var buildingList = userGradeProgress.Buildings.Keys;

            foreach (var buildingKey in buildingList)
            {
                var building = userGradeProgress.Buildings[buildingKey];
                var lessonList = building.Lessons.Keys;

                foreach(var lessonKey in lessonList)
                {
                    var lesson = building.Lessons[lessonKey];
                    var gameList = lesson.Games.Keys;

                    foreach(var gameKey in gameList)
                    {
                        maxExercises++;

                        if (lesson.Games[gameKey].IsCompleted)
                        {
                            completedExercises++;
                        }
                    }
                }
            }

            // Float division: a grade entry that holds no games gives 0/0, which is NaN rather
            // than 0.
            return completedExercises / maxExercises;
        }
    }
}
