/*
 * Routes every user profile and progress call to one of two repositories, local or classroom,
 * chosen by game context mode. Initialize must run first: it creates both repositories through the
 * DI container, makes the local one current and initializes only that one. SwitchProviderType
 * swaps the current repository and then resets and reinitializes it. Every other method forwards
 * to whichever repository is current when it is called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.User.Models;
using Zenject;

/// <summary>
///     Manages user data local and remote.
/// </summary>
namespace MelvoRio.CantWaitToLearn.User.Providers
{
    public class UserDataProvider : IUserDataProvider
    {
        /// <summary>
        /// Used only in Initialize, to create both repositories with their own dependencies
        /// injected.
        /// </summary>
        [Inject] private DiContainer container;

        protected LocalUserDataRepository localUserDataRepository;
        protected ClassroomUserDataRepository classroomUserDataRepository;
        
        protected IUserProfileRepository currentUserDataRepository;

        public async UniTask Initialize()
        {
            localUserDataRepository = container.Instantiate<LocalUserDataRepository>();
            classroomUserDataRepository = container.Instantiate<ClassroomUserDataRepository>();

            // The classroom repository is created here but is initialized only when a switch to
            // Classroom happens.
            currentUserDataRepository = localUserDataRepository;
            await currentUserDataRepository.Initialize();
        }

        public async UniTask Reset()
        {
            // Only the current repository is reset; the inactive one keeps its state.
            await currentUserDataRepository.Reset();
        }

        public async UniTask SwitchProviderType(GameContextMode contextMode)
        {
            switch (contextMode)
            {
                case GameContextMode.OnDevice:
                    await SwitchToLocalUserProvider();
                    break;

                case GameContextMode.Classroom:
                    await SwitchClassroomUserProvider();
                    break;
                
                // Any mode other than the two listed falls back to the local repository.
                default:
                    await SwitchToLocalUserProvider();
                    break;
            }
        }

        private async UniTask SwitchToLocalUserProvider()
        {
            currentUserDataRepository = localUserDataRepository;

            // Reset runs before Initialize on every switch, including a switch to the repository
            // that is already current.
            await currentUserDataRepository.Reset();
            await currentUserDataRepository.Initialize();
        }

        private async UniTask SwitchClassroomUserProvider()
        {
            currentUserDataRepository = classroomUserDataRepository;

            await currentUserDataRepository.Reset();
            await currentUserDataRepository.Initialize();
        }

        public async UniTask<UserProfileData> GetUserProfile()
        {
            return await currentUserDataRepository.GetUserProfile();
        }

        /// <summary>
        /// A synchronous lookup; the result depends on which repository is active at the time of
        /// the call.
        /// </summary>
        public UserProfileData GetUserProfileByPlayerGuid(Guid playerGuid)
        {
            return currentUserDataRepository.GetUserProfileByPlayerGuid(playerGuid);
        }

        public async UniTask<UserProgressData> GetUserProgressByPlayerGuid(Guid playerGuid)
        {
            return await currentUserDataRepository.GetUserProgressByPlayerGuid(playerGuid);
        }

        /// <summary>
        /// Returns a System.Threading.Tasks Task rather than a UniTask, awaiting the repository's
        /// result.
        /// </summary>
        public async Task<Dictionary<Guid, UserProfileData>> GetAllProfiles()
        {
            return await currentUserDataRepository.GetAllProfiles();
        }

        public async UniTask<Dictionary<Guid, UserProgressData>> GetAllProgressForCurrentProgramme()
        {
            return await currentUserDataRepository.GetAllProgressForCurrentProgramme();
        }

        public async UniTask UpdateUserGrade(Guid userId, int grade)
        {
            await currentUserDataRepository.UpdateUserGrade(userId, grade);
        }

        public UniTaskVoid SaveUserProgress(Guid userGuid, UserProgressData userProgressData)
        {
            // UniTaskVoid cannot be awaited, so callers get no completion or error signal from
            // this save.
            return currentUserDataRepository.SaveUserProgress(userGuid, userProgressData);
        }

        public UniTaskVoid SaveUserProfile(Guid userId, UserProfileData data)
        {
            // Like SaveUserProgress, this save is fire-and-forget for the caller.
            return currentUserDataRepository.SaveUserProfile(userId, data);
        }

        public async UniTask RemoveUserAccount(Guid userGuid)
        {
            // The account is removed only from the repository that is current at the time of the
            // call.
            await currentUserDataRepository.RemoveUserAccount(userGuid);
        }

        public async UniTask<bool> AccountNameIsAvailable(string accountName)
        {
            return await currentUserDataRepository.AccountNameIsAvailable(accountName);
        }
    }
}
