/*
 * Keeps user profiles in a dictionary keyed by player guid, loaded lazily from one PlayerPrefs
 * entry and rewritten whole as JSON after each add or removal. Progress calls are forwarded to the
 * ProgressProvider, mostly through the provider for the current programme. Initialize loads
 * profiles before initializing progress, and the synchronous lookup and save methods assume the
 * dictionary has already been loaded by Initialize or GetAllProfiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using MelvoRio.CantWaitToLearn.User.Events;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
	public class LocalUserDataRepository : IUserProfileRepository
	{
		[Inject] private ProgressProvider progressProvider;

		protected UserProfileData profileData;
		/// <summary>
		/// Null means not yet loaded; GetAllProfiles fills it and later calls reuse it.
		/// </summary>
		protected Dictionary<Guid, UserProfileData> profileDataDictionary;


		#region Initialization

		public async UniTask Initialize()
		{
			await GetAllProfiles();

			await progressProvider.Initialize();
		}

		public async UniTask Reset()
		{
			// Remove the cached profile and profiles.
			profileDataDictionary = null;
			// The cache was cleared just above, so this rereads the profiles from PlayerPrefs.
			await GetAllProfiles();

			// Reset progress for all programmes.
			await progressProvider.Reset();
		}

		#endregion

		#region Retrieval of data
		public async UniTask<UserProfileData> GetUserProfile()
		{
			if (profileData != null)
			{
				return profileData;
			}

			// Takes a profile from the whole profile dictionary that GetAllProfiles and
			// SaveUserProfile keep under the PlayerProfile key.
			var lastActiveAccount = (await GetAllProfiles()).Values.FirstOrDefault();
			profileData = lastActiveAccount;
			if (profileData == null)
			{
				// This fallback profile is cached but not added to the dictionary, so nothing is
				// persisted until SaveUserProfile is called.
				profileData = new UserProfileData();
			}

			return profileData;
		}

		public UserProfileData GetUserProfileByPlayerGuid(Guid playerGuid)
		{
			// Throws if profiles were never loaded, as the dictionary is still null.
			if (profileDataDictionary.ContainsKey(playerGuid))
			{
				return profileDataDictionary[playerGuid];
			}

			return null;
		}

		public async UniTask<UserProgressData> GetUserProgressByPlayerGuid(Guid playerGuid)
		{
			// Needs a current programme; without one the provider lookup returns null and this
			// call fails.
			return await (await progressProvider.GetProgressForCurrentProgramme()).GetProgressForUser(playerGuid);
		}

		public async Task<Dictionary<Guid, UserProfileData>> GetAllProfiles()
		{
			if (profileDataDictionary != null)
			{
				return profileDataDictionary;
			}

			var localData = await LoadCachedData<Dictionary<Guid, UserProfileData>>(PlayerPrefStrings.PlayerProfile);
			profileDataDictionary = localData;

			if (profileDataDictionary == null)
			{
				profileDataDictionary = new Dictionary<Guid, UserProfileData>();
			}

			return profileDataDictionary;
		}

		public async UniTask<Dictionary<Guid, UserProgressData>> GetAllProgressForCurrentProgramme()
		{
			return await (await progressProvider.GetProgressForCurrentProgramme()).GetProgressForAllUsers();
		}
		#endregion

		public async UniTask UpdateUserGrade(Guid userId, int grade)
		{
			await (await progressProvider.GetProgressForCurrentProgramme()).SetUserGrade(userId, grade);
		}

		/// <summary>
		/// UniTaskVoid cannot be awaited, so callers cannot tell when the save has finished.
		/// </summary>
		public async UniTaskVoid SaveUserProgress(Guid userGuid, UserProgressData userProgressData)
		{
			var programmeProgress = await progressProvider.GetProgressForCurrentProgramme();
			Debug.Log($"[{GetType().Name}] Save user progress data for '{programmeProgress.Programme?.Id}' programme.");

			await programmeProgress.SetProgressForUser(userGuid, userProgressData);
			await programmeProgress.Save();
		}

		public async UniTaskVoid SaveUserProfile(Guid userId, UserProfileData data)
		{
			if (profileDataDictionary.ContainsKey(userId))
			{
				profileDataDictionary[userId] = data;
			}
			else
			{
				// Adding or overwriting leaves one profile per guid, and the whole dictionary is
				// then written back.
				profileDataDictionary.Add(userId, data);
			}

			PlayerPrefsUtils.SetString(PlayerPrefStrings.PlayerProfile, JsonConvert.SerializeObject(profileDataDictionary));
			await UniTask.CompletedTask;
		}

		public async UniTask RemoveUserAccount(Guid userGuid)
		{
			if (profileDataDictionary.ContainsKey(userGuid))
			{
				profileDataDictionary.Remove(userGuid);
			}

			PlayerPrefsUtils.SetString(PlayerPrefStrings.PlayerProfile, JsonConvert.SerializeObject(profileDataDictionary));

			// The profile entry is written first, then this clears and saves this user's progress
			// in each registered programme provider.
			await progressProvider.RemoveAllProgressForUser(userGuid);
		}

		public async UniTask<bool> AccountNameIsAvailable(string accountName)
		{
			var profiles = await GetAllProfiles();
			// Strings are compared exactly, so "Sam" does not block "sam".
			return !profiles.Values.Select(p => p.PlayerName.Value).Contains(accountName);
		}

		#region Helpers

		/// <summary>
		/// Loads the latest version of a specific entity.
		/// Either the remote data or the data from the local cache.
		/// </summary>
		/// <param name="remoteData"></param>
		/// <param name="cacheKey"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		protected T LoadLatestData<T>(T remoteData, PlayerPrefStrings cacheKey) where T : UserData
		{
			var cachedData = PlayerPrefsUtils.GetString(cacheKey, null);
			T localData;
			try
			{
				localData = !string.IsNullOrEmpty(cachedData) ? JsonConvert.DeserializeObject<T>(cachedData) : default;
			}
			catch (Exception ex)
			{
				Debug.LogError($"[{GetType().Name}] Could not deserialize {typeof(T).Name} from entry '{cacheKey}' in PlayerPrefs. Error: {ex.Message}");
				Debug.LogException(ex);
				// A corrupt cache entry is ignored, and the remote data wins even if it is null.
				return remoteData;
			}

			if (remoteData != null && localData != null)
			{
				// The higher Version wins and a tie keeps the local copy: local 3 against remote 5
				// returns remote, while 4 against 4 returns local.
				if (localData.Version < remoteData.Version)
				{
					return remoteData;
				}

				return localData;
			}

			// When only one side exists, that side is returned; when neither exists, the result is
			// null.
			return remoteData ?? localData;
		}

		protected async UniTask<T> LoadCachedData<T>(PlayerPrefStrings key)
		{
			// The enum value's name is used as the PlayerPrefs key.
			return await LoadCachedData<T>(key.ToString());
		}

		protected async UniTask<T> LoadCachedData<T>(string key)
		{
			await UniTask.CompletedTask;
			var cachedString = PlayerPrefsUtils.GetString(key, null);
			// A missing or empty entry gives default, but unlike LoadLatestData, errors while
			// deserializing are not caught here.
			return !string.IsNullOrEmpty(cachedString)
				? JsonConvert.DeserializeObject<T>(cachedString)
				: default;
		}

		#endregion
	}
}
