/*
 * Static helpers that the migrations use to read and write user data as raw JSON in PlayerPrefs.
 * The readers parse what is stored under the live profile key, under a programme's progress key or
 * under any given key, and fall back to an empty JObject. The writers serialize with JsonConvert
 * and overwrite the key. ZipUserDataByGuid groups profile and progress objects by user id, and the
 * key builders define the naming shared by live data and by the BeforeUp and BeforeDown backups.
 * Each async method awaits only an already-completed task.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public static class UserDataMigrationUtil
    {
        private const string PlayerProfileKey = "PlayerProfile";
        private const string PlayerProgressKey = "PlayerProgress";

        
        public static async UniTask<JObject> GetUserProfileData()
        {
            return await GetUserProfileDataFromPlayerPrefs(PlayerProfileKey);
        }

        public static async UniTask<JObject> GetUserProfileDataFromPlayerPrefs(string playerPrefKey)
        {
            var jsonString = PlayerPrefsUtils.GetString(playerPrefKey, null);
            
            await UniTask.CompletedTask;

            // Missing or empty data gives an empty object rather than null, so callers can
            // enumerate or count the result without checks.
            if (jsonString == null || string.IsNullOrEmpty(jsonString))
            {
                return new JObject();
            }
            try
            {
                return JObject.Parse(jsonString);
            }
            catch (Exception e)
            {
                // Invalid JSON is logged and replaced with an empty object, so a migration
                // proceeds as if no data existed; JObject.Parse also fails when the top-level JSON
                // value is an array.
                Debug.LogWarning($"[UserDataMigrationPersistenceUtil] Could not parse profiles from player prefs (key: {playerPrefKey}), reason: {e}");
                return new JObject();
            }
        }

        public static async UniTask<JObject> GetUserProgressDataForProgramme(Programme.Model.Programme programme)
        {
            // Reads from the live key for that programme, e.g. Id p gives PlayerProgress_p.
            return await GetUserProgressDataFromPlayerPrefs(GetPlayerPrefKeyForProgress(programme));
        }

        public static async UniTask<JObject> GetUserProgressDataFromPlayerPrefs(string playerPrefKey)
        {
            var jsonString = PlayerPrefsUtils.GetString(playerPrefKey, null);
            
            await UniTask.CompletedTask;
            
            if (jsonString == null || string.IsNullOrEmpty(jsonString))
            {
                return new JObject();
            }
            try
            {
                return JObject.Parse(jsonString);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[UserDataMigrationPersistenceUtil] Could not parse progress from player prefs (key: {playerPrefKey}), reason: {e}");
                return new JObject();
            }
        }

        /// <summary>
        /// Writes to the programme's live progress key, not a backup key, and overwrites whatever
        /// JSON was there.
        /// </summary>
        public static async UniTask PersistUserData(Programme.Model.Programme programme, JObject userData)
        {
            PlayerPrefsUtils.SetString(GetPlayerPrefKeyForProgress(programme), JsonConvert.SerializeObject(userData));
            await UniTask.CompletedTask;
        }

        public static async UniTask PersistUserData(string playerPrefKey, JObject userData)
        {
            PlayerPrefsUtils.SetString(playerPrefKey, JsonConvert.SerializeObject(userData));
            await UniTask.CompletedTask;
        }

        public static async UniTask PersistUserData(string playerPrefKey, Dictionary<Guid, UserProfileData> userProfileData)
        {
            PlayerPrefsUtils.SetString(playerPrefKey, JsonConvert.SerializeObject(userProfileData));
            await UniTask.CompletedTask;
        }

        public static async UniTask PersistUserData(string playerPrefKey, Dictionary<Guid, UserProgressData> userProgressData)
        {
            PlayerPrefsUtils.SetString(playerPrefKey, JsonConvert.SerializeObject(userProgressData));
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Merges profiles and per-programme progress into one entry per user id. Each key must be
        /// a GUID string, since new Guid throws FormatException otherwise. For example, profiles
        /// {A} and the progress list [{A, B}, {A}] give A with its profile and two progress
        /// objects, and B with a null Profile and one progress object.
        /// </summary>
        public static Dictionary<Guid, UserDataTuple> ZipUserDataByGuid(JObject profilesObj, List<JObject> progressObjects)
        {
            Dictionary<Guid, UserDataTuple> usersById = new Dictionary<Guid, UserDataTuple>();

            foreach (KeyValuePair<string, JToken> keyValuePair in profilesObj)
            {
                string id = keyValuePair.Key;
                JObject profileObj = keyValuePair.Value as JObject;
                
                Guid key = new Guid(id);
                // Creates the entry if it is absent; keys are distinct within one JObject, so each
                // Profile is assigned once.
                if(!usersById.ContainsKey(key)) usersById.Add(key, new UserDataTuple());
                
                usersById[key].Profile = profileObj;
            }
            
            foreach(var progressPerProgrammeObj in progressObjects)
            {
                foreach (KeyValuePair<string, JToken> keyValuePair in progressPerProgrammeObj)
                {
                    string id = keyValuePair.Key;
                    JObject progressObj = keyValuePair.Value as JObject;

                    Guid key = new Guid(id);
                    if(!usersById.ContainsKey(key)) usersById.Add(key, new UserDataTuple());
                    
                    // Objects are appended in the order of progressObjects, so list positions
                    // match the caller's programme order only for users present in every
                    // programme.
                    usersById[key].ProgressPerProgramme.Add(progressObj);
                }
            }
            
            return usersById;
        }

        /// <summary>
        /// Live progress key per programme; the backup keys below append BeforeUp or BeforeDown and
        /// the migration version, e.g. Id p and version v give PlayerProgress_p_BeforeUp_v and
        /// PlayerProfile_BeforeUp_v.
        /// </summary>
        public static string GetPlayerPrefKeyForProgress(Programme.Model.Programme programme) => $"{PlayerProgressKey}_{programme.Id}";
        public static string GetPlayerPrefKeyForProgressBeforeUp(Programme.Model.Programme programme, long migrationVersion) => $"{PlayerProgressKey}_{programme.Id}_BeforeUp_{migrationVersion}";
        public static string GetPlayerPrefKeyForProgressBeforeDown(Programme.Model.Programme programme, long migrationVersion) => $"{PlayerProgressKey}_{programme.Id}_BeforeDown_{migrationVersion}";
        public static string GetPlayerPrefKeyForProfileBeforeUp(long migrationVersion) => $"{PlayerProfileKey}_BeforeUp_{migrationVersion}";
        public static string GetPlayerPrefKeyForProfileBeforeDown(long migrationVersion) => $"{PlayerProfileKey}_BeforeDown_{migrationVersion}";
    }
}
