/*
 * Declares the storage contract for user profiles and progress: setup and reset, bulk and per-user
 * reads, saves, account removal, grade updates and account-name checks. SwitchProviderType takes a
 * GameContextMode, and the nested ProviderType enum has Local and Classroom values.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
    public interface IUserDataProvider
    {
        public enum ProviderType
        {
            Local,
            Classroom,
        }

        UniTask Initialize();
        UniTask Reset();

        /// <summary>
        /// Awaitable, so callers can wait until the provider has changed before reading or saving.
        /// </summary>
        UniTask SwitchProviderType(GameContextMode contextMode);

        //async stuff
        Task<Dictionary<Guid, UserProfileData>> GetAllProfiles();
        UniTask<Dictionary<Guid, UserProgressData>> GetAllProgressForCurrentProgramme();
        UniTask<UserProfileData> GetUserProfile();
        UserProfileData GetUserProfileByPlayerGuid(Guid playerGuid);
        UniTask<UserProgressData> GetUserProgressByPlayerGuid(Guid playerGuid);
        
        /// <summary>
        /// The saves return UniTaskVoid, so callers cannot await them or catch their failures
        /// through a returned task.
        /// </summary>
        UniTaskVoid SaveUserProgress(Guid userId, UserProgressData data);
        UniTaskVoid SaveUserProfile(Guid userId, UserProfileData data);

        UniTask RemoveUserAccount(Guid userId);

        UniTask UpdateUserGrade(Guid username, int grade);
        UniTask<bool> AccountNameIsAvailable(string accountName);
    }
}
