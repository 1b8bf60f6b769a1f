/*
 * Declares the same profile and progress operations as IUserDataProvider, without
 * SwitchProviderType or the ProviderType enum. Profile lookup by Guid is synchronous while
 * progress lookup by Guid is awaitable, and GetAllProfiles returns a standard Task, not a UniTask.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
    public interface IUserProfileRepository
    {
        UniTask Initialize();
        UniTask Reset();

        Task<Dictionary<Guid, UserProfileData>> GetAllProfiles();
        UniTask<Dictionary<Guid, UserProgressData>> GetAllProgressForCurrentProgramme();
        UniTask<UserProfileData> GetUserProfile();
        UserProfileData GetUserProfileByPlayerGuid(Guid playerGuid);
        UniTask<UserProgressData> GetUserProgressByPlayerGuid(Guid playerGuid);

        /// <summary>
        /// UniTaskVoid returns cannot be awaited, so a caller cannot tell when a save has finished.
        /// </summary>
        UniTaskVoid SaveUserProgress(Guid userId, UserProgressData data);
        UniTaskVoid SaveUserProfile(Guid userId, UserProfileData data);
        UniTask RemoveUserAccount(Guid userId);

        UniTask UpdateUserGrade(Guid username, int grade);
        UniTask<bool> AccountNameIsAvailable(string accountName);
    }
}
