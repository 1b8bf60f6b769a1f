using System;
using Cysharp.Threading.Tasks;
using Syvovo.Events;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.PlaySession.Events;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Programme.Controller
{
    /// <summary>
    /// Changes the programme on a user's device
    /// </summary>
    public class ChangeProgrammeCommand
    {
        [Inject] private readonly ProgrammeLibrary programmeLibrary;
        [Inject] private readonly IEventDispatcher eventDispatcher;
        [Inject] private readonly IUserService userService;
        [Inject] private readonly ProgressProvider progressProvider;
        [Inject] private readonly PopulateProgressDataCommand.Factory populateProgressDataCommandFactory;
        [Inject] private readonly ResetCurrentProgrammeContentCommand.Factory resetCurrentContentProgrammeFactory;
        
        private string programmeId;

        public ChangeProgrammeCommand(string programmeId)
        {
            this.programmeId = programmeId;
        }
        
        /// <summary>
        /// The order matters: the programme must be current before the content reset reads it, and
        /// the progress file must exist before it is read for the user service.
        /// </summary>
        public async UniTask Execute()
        {
            var programmeModel = programmeLibrary.GetProgrammeById(programmeId);
            // An unknown id sets null, and the reset that follows then returns without loading
            // anything.
            programmeLibrary.SetCurrentProgramme(programmeModel);
            await resetCurrentContentProgrammeFactory.Create().Execute();
            await EnsureUserDataProgressForAuthenticatedUser();
            await NotifyUserServiceOfProgressChange();
            // Sent last, so listeners receive a profile and progress that already belong to the
            // new programme; the timestamp is local time.
            eventDispatcher.DispatchEvent(new StartPlaySessionEvent()
            {
                ProgrammeId = this.programmeId,
                At = DateTime.Now,
                UserProfileData = this.userService.Profile,
                UserProgressData = this.userService.Progress,
            });
        }

        /// <summary>
        /// Gets the current.progress on the current programme and updates the user service with the result.
        /// </summary>
        private async UniTask NotifyUserServiceOfProgressChange()
        {
            if (!userService.Authenticated)
            {
                // If there's no user, there's no progress.
                return;
            }
            
            // Relies on an authenticated profile always having a PlayerGuid; a null value would
            // throw here.
            Guid userGuid = userService.Profile.PlayerGuid.Value;
            var currentProgramme = await progressProvider.GetProgressForCurrentProgramme();
            var progress = await currentProgramme.GetProgressForUser(userGuid);
            userService.SetCurrentProgress(progress);
        }

        private async UniTask EnsureUserDataProgressForAuthenticatedUser()
        {
            if (!userService.Authenticated)
            {
                // This operation only applies to players that are signed in.
                return;
            }
            
            // This user may not have a specified progress file. In case they don't, we create one.
            // It's important to ensure there's no re-creation of a progress file, as
            // that deletes data that may be assigned to the user in the playerprefs.
            Guid userGuid = userService.Profile.PlayerGuid.Value;
            // This local name shadows the injected field; from here on it refers to the
            // per-programme progress store.
            var progressProvider = await this.progressProvider.GetProgressForCurrentProgramme();
            var progressData = await progressProvider.GetProgressForUser(userGuid);
            // Populating and saving ensures a progress file exists without recreating it, so data
            // already stored for the user is kept.
            await populateProgressDataCommandFactory.Create().Execute(progressData);
            await progressProvider.Save();
        }

        public class Factory : PlaceholderFactory<string, ChangeProgrammeCommand> { }
    }
}
