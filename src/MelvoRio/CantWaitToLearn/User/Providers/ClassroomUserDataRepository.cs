/*
 * Keeps user profiles in a guid-keyed cache filled from Google Classroom and passes every progress
 * request to the progress provider for the current programme. Initialize and Reset fill the
 * profile cache before initializing or resetting the progress provider. Reset clears both profile
 * fields first, so the reload goes back to the remote service. Profile and progress writes update
 * local state and then send data remotely under the conditions in each method. The protected
 * helpers read JSON snapshots from PlayerPrefs and choose between a cached and a remote copy by
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Google.Apis.Classroom.v1.Data;
using Newtonsoft.Json;
using Sirenix.Utilities;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
    public class ClassroomUserDataRepository : IUserProfileRepository
    {
        /// <summary>
        /// Cleared by Reset; GetUserProfile returns it when set instead of asking the remote
        /// service.
        /// </summary>
        protected UserProfileData profileData;
        /// <summary>
        /// Stays null until GetAllProfiles runs with the data service initialized, and the lookup,
        /// save and remove methods index it without a null check.
        /// </summary>
        protected Dictionary<Guid, UserProfileData> profileDataDictionary;

        [Inject] ProgressProvider progressProvider;

        [Inject] GoogleDataService googleDataService;

        public async UniTask Initialize()
        {
            // Fire off the request to get the user profile, so it is cached from the start
            await GetAllProfiles();
            await progressProvider.Initialize();
        }

        public async UniTask Reset()
        {
            profileDataDictionary = null;
            profileData = null;

            await GetAllProfiles();

            await progressProvider.Reset();
        }

        public async UniTask<UserProfileData> GetUserProfile()
        {
            if (profileData != null)
            {
                return profileData;
            }

            return await googleDataService.GetCurrentUserDataProfile();
        }

        public UserProfileData GetUserProfileByPlayerGuid(Guid playerGuid)
        {
            if (profileDataDictionary.ContainsKey(playerGuid))
            {
                return profileDataDictionary[playerGuid];
            }
            else
            {
                return null;
            }
        }

        public async UniTask<UserProgressData> GetUserProgressByPlayerGuid(Guid playerGuid)
        {
            // Reads through GetProgressForUser, so an unknown guid gets an empty progress record
            // created.
            return await (await progressProvider.GetProgressForCurrentProgramme()).GetProgressForUser(playerGuid);
        }

        public async Task<Dictionary<Guid, UserProfileData>> GetAllProfiles()
        {
            // A non-null cache is returned as is, so after the first successful load the service
            // is not asked again until Reset.
            if (profileDataDictionary != null)
            {
                return profileDataDictionary;
            }

            var profile = await GetUserProfile();

            // When the service is not initialized the cache stays null, so a later call tries the
            // remote fetch again.
            if(googleDataService.Initialized)
                profileDataDictionary = new Dictionary<Guid, UserProfileData>();

            if (profile != null)
            {
                // Built this way, the cache holds at most the signed-in user's own profile.
                var guid = profile.PlayerGuid.Value;
                if (profileDataDictionary.ContainsKey(guid))
                {
                    profileDataDictionary[guid] = profile;
                }
                else
                {
                    profileDataDictionary.Add(profile.PlayerGuid.Value, profile);       
                }
            }

            return profileDataDictionary;
        }

        public async UniTask<Dictionary<Guid, UserProgressData>> GetAllProgressForCurrentProgramme()
        {
            return await (await progressProvider.GetProgressForCurrentProgramme()).GetProgressForAllUsers();
        }

        public async UniTask UpdateUserGrade(Guid userId, int grade)
        {
            await (await progressProvider.GetProgressForCurrentProgramme()).SetUserGrade(userId, grade);
        }

        /// <summary>
        /// Runs as a fire-and-forget UniTaskVoid, so callers cannot await it and its exceptions are
        /// not returned to them.
        /// </summary>
        public async UniTaskVoid SaveUserProgress(Guid userGuid, UserProgressData userProgressData)
        {
            var programmeProgress = await progressProvider.GetProgressForCurrentProgramme();

            UnityEngine.Debug.Log($"[{GetType().Name}] Save user progress data for '{programmeProgress.Programme?.Id}' programme.");
            
            // Save uploads only when the stored record is flagged for remote save, so this pair
            // sends nothing for an unflagged record.
            await programmeProgress.SetProgressForUser(userGuid, userProgressData);

            // Always save to remote, so no matter where the user logs in, they will always get the same progress data
            await programmeProgress.Save();
        }

        public async UniTaskVoid SaveUserProfile(Guid userId, UserProfileData userProfileData)
        {
            // A null profile is ignored without touching the cache.
            if (userProfileData == null)
            {
                return;
            }

            if (profileDataDictionary.ContainsKey(userId))
            {
                profileDataDictionary[userId] = userProfileData;
            }
            else
            {
                profileDataDictionary.Add(userId, userProfileData);
            }

            // Always save to remote, so no matter where the user logs in, they will always get the same profile data
            if (!googleDataService.CurrentlyLoggedInUserGuid.HasValue || googleDataService.CurrentlyLoggedInUserGuid.Value == userProfileData.PlayerGuid.Value)
            {
                // The upload happens when nobody is signed in or the profile belongs to the
                // signed-in user; other players' profiles stay in the local cache only.
                await googleDataService.SaveCurrentUserDataProfile(userProfileData);
            }
        }

        public async UniTask RemoveUserAccount(Guid userGuid)
        {
            // A missing entry is skipped, and when nobody is signed in the comparison below is
            // false, so no remote profile is deleted.
            if (profileDataDictionary.ContainsKey(userGuid))
            {
                profileDataDictionary.Remove(userGuid);
            }

            // If the profile has getting deleted is the one of the current player...
            if (userGuid == googleDataService.CurrentlyLoggedInUserGuid)
            {
                // ... then delete the profile data remotely
                await googleDataService.DeleteUserDataProfile();
            }

            // Progress removal is delegated to the provider for any guid, whether or not it was
            // the signed-in user.
            await progressProvider.RemoveAllProgressForUser(userGuid);
        }

        public async UniTask<bool> AccountNameIsAvailable(string accountName)
        {
            var profiles = await GetAllProfiles();
            // Matching is exact and case-sensitive: with "Sam" taken, "sam" is reported as
            // available.
            return profiles.Values.Select(p => p.PlayerName.Value).Contains(accountName) == false;
        }

        /// <summary>
        /// Picks the newer of the remote and PlayerPrefs copies by Version, with ties going to the
        /// cached copy: cache 5 and remote 7 return remote, while 7 and 7 return the cache.
        /// </summary>
        protected T LoadLatestData<T>(T remoteData, PlayerPrefStrings cacheKey) where T : UserData
        {
            var cache = PlayerPrefsUtils.GetString(cacheKey, null);

            T cachedData = null;

            try
            {
                // A corrupt cache entry is logged and treated as absent instead of failing the
                // load.
                cachedData = !string.IsNullOrEmpty(cache) ? JsonConvert.DeserializeObject<T>(cache) : null;
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogError($"[{GetType().Name}] Could not deserialize {typeof(T).Name} from entry '{cacheKey}' in PlayerPrefs. Error: {exc.Message}");
                UnityEngine.Debug.LogException(exc);
            }

            if (remoteData != null && cachedData != null)
            {
                if (cachedData.Version < remoteData.Version)
                {
                    return remoteData;
                }
                else
                {
                    return cachedData;
                }
            }
            
            // With only one copy present that copy is returned; with neither, the result is null.
            return remoteData ?? cachedData;
        }

        /// <summary>
        /// Uses the enum member's name as the PlayerPrefs key.
        /// </summary>
        protected async UniTask<T> LoadCachedData<T>(PlayerPrefStrings key)
        {
            return await LoadCachedData<T>(key.ToString());
        }

        /// <summary>
        /// Completes synchronously; an empty or missing entry gives default(T), while malformed
        /// JSON throws to the caller instead of being logged as in LoadLatestData.
        /// </summary>
        protected async UniTask<T> LoadCachedData<T>(string key)
        {
            await UniTask.CompletedTask;

            var cache = PlayerPrefsUtils.GetString(key, null);

            return !string.IsNullOrEmpty(cache) ? JsonConvert.DeserializeObject<T>(cache) : default;
        }
    }
}
