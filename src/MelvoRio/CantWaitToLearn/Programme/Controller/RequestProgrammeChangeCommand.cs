/*
 * Decides what must happen before a chosen programme can start, then starts it. Execute first
 * checks the player's saved progress for the programme. If there is none, or it has no positive
 * grade, the player is enrolled through an optional caregiver lock and a grade selection.
 * Launching then works out which grade to open, downloads that grade's content if needed, and
 * hands over to ChangeProgrammeCommand behind the global loader. A Cancelled result from either
 * stage ends the whole request.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Google.Apis.Classroom.v1.Data;
using Syvovo.ScreenTransition;
using Zenject;
using UnityEngine;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Placement.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;

namespace MelvoRio.CantWaitToLearn.Programme.Controller
{
    /// <summary>
    /// Only when a player "tries to play" a Programme, it will ask other systems for validation. Examples of this are:
    /// - Downloading content
    /// - Creating a new character / progress file
    /// </summary>
    public class RequestProgrammeChangeCommand
    {
        /// <summary>
        /// Shared fade loader. It is hidden while the grade picker is up, and shown before the
        /// programme change. It is still shown when Execute returns Success from a launch.
        /// </summary>
        [Inject(Id = LoaderInstances.GlobalLoader)] private readonly FadeLoaderView globalLoaderView;
        
        [Inject] private readonly IUserService userService;
        [Inject] private readonly IRemoteContentService remoteContentService;
        [Inject] private readonly ChangeProgrammeCommand.Factory changeProgrammeCommandFactory;
        [Inject] private readonly ProgressProvider progressProvider;
        [Inject] private readonly LaunchDownloadableContentCommand.Factory launchDownloadContentFactory;
        [Inject] private readonly GradeSelectionController gradeSelectionController;
        [Inject] private readonly DiContainer diContainer;
        [Inject] private readonly ProcessPlacementsCommand.Factory processPlacementsCommandFactory;
        [Inject] private readonly FeatureFlags featureFlags;
        [Inject] private readonly ClassDataProvider classDataProvider;
        [Inject] private readonly GameContextController gameContextController;
        [Inject] private readonly GoogleDataService googleDataService;
        [Inject] private readonly GoogleClassroomPlacementService googleClassroomPlacementService;

        /// <summary>
        /// Resolved in Execute only when showCaregiverLock is true. EnrollPlayerToProgramme reads
        /// it only under that same flag, so otherwise it stays null.
        /// </summary>
        private CaregiverLockController caregiverLockController;

        /// <summary>
        /// Success means the programme change ran. Cancelled means the player failed or left the
        /// caregiver lock, the grade picker or the download confirmation.
        /// </summary>
        public enum ProgrammeChangeResult
        {
            Success,
            Cancelled
        }

        public RequestProgrammeChangeCommand(Model.Programme programme)
        {
            this.programme = programme;
        }

        /// <summary>
        /// The programme this command validates and launches, set once from the factory argument.
        /// </summary>
        private Model.Programme programme;

        /// <summary>
        /// Enrollment runs only when the stored progress is not valid, and a Cancelled enrollment
        /// returns before any launch work. Passing false skips the caregiver lock for every user,
        /// not only for teachers.
        /// </summary>
        public async UniTask<ProgrammeChangeResult> Execute(bool showCaregiverLock = true)
        {
            if (showCaregiverLock)
            {
                // Resolved from the container at call time rather than injected, so a lock
                // controller is only looked up when the lock will be shown.
                caregiverLockController = diContainer.Resolve<CaregiverLockController>();
            }
            if (!await CurrentUserHasValidProgressForProgramme(this.programme))
            {
                // If there's no progress for this user yet on this programme, we need to set it up.
                var result = await EnrollPlayerToProgramme(this.programme, showCaregiverLock);
                if (result == ProgrammeChangeResult.Cancelled)
                {
                    return result;
                }
            }
            return await LaunchProgramme(this.programme);
        }

        private async UniTask<ProgrammeChangeResult> EnrollPlayerToProgramme(Model.Programme programme, bool showCaregiverLock = true)
        {
            // Teachers skip the lock, as do callers passing false. Any lock answer other than
            // Correct cancels enrollment before the grade picker opens.
            if (!userService.Profile.IsTeacher && showCaregiverLock)
            {
                var lockResult = await caregiverLockController.RequestLockAndWaitForResult();
                if (lockResult != CaregiverLockController.LockResult.Correct)
                {
                    return ProgrammeChangeResult.Cancelled;
                }
            }
            // Hide the loader. The player selection menu should receive attention first.
            globalLoaderView.HideAsync().Forget();
            // Opens the grade picker for this player and this programme. Only Confirmed lets
            // enrollment succeed; any other result cancels the request.
            var gradeSelectionResult = await gradeSelectionController.RequestSelectionAndWaitForResult(
                userService.Profile.PlayerGuid.Value,
                programme
            );
            if (gradeSelectionResult != GradeSelectionController.ResultState.Confirmed)
            {
                return ProgrammeChangeResult.Cancelled;
            }
            return ProgrammeChangeResult.Success;
        }

        private async UniTask<ProgrammeChangeResult> LaunchProgramme(Model.Programme programme)
        {
            // Progress is read again here because enrollment may just have set the grade.
            // PlayerGrade must have a value at this point: Execute only gets here after the stored
            // grade was found above zero, or after enrollment returned Success.
            var progress = await progressProvider.GetProgressForProgramme(programme);
            var grade = await progress.GetProgressForUser(userService.Profile.PlayerGuid.Value);
            var currentGradeId = Grade.IdFromNumber(grade.PlayerGrade!.Value);

            // In classroom mode with a selected class, the last unprocessed placement for this
            // player's classroom profile replaces the stored grade id. With no placement the
            // stored grade stays.
            if (gameContextController.IsInClassroomMode && classDataProvider.CurrentClass != null)
            {
                var classroomProfile = await googleDataService.GetClassroomProfileOfAuthenticatedUser();
                var placements =
                    await googleClassroomPlacementService.GetUnprocessedPlacementDataForCurrentUser(
                        classDataProvider.CurrentClass, programme, classroomProfile.Id);
                var placement = placements.LastOrDefault();
                if (placement != null)
                {
                    var actualGrade = placement.PlacedAt.LocationGradeId;
                    // Overrule actual grade progress, since placement has explicit preference.
                    currentGradeId = actualGrade;
                }
            }
            
            // Does the system need to download the current grade's content, or was it previously downloaded?
            if (remoteContentService.GradeNeedsDownload(programme, currentGradeId))
            {
                // Asks for confirmation and downloads only this one grade of this programme. Any
                // result other than DownloadFinished cancels before the loader is shown and before
                // ChangeProgrammeCommand runs, so the library's current programme is not changed.
                var result = await launchDownloadContentFactory.Create()
                    .ExecuteDownloadConfirmationForGrades(true, new Dictionary<Model.Programme, List<string>>()
                    {
                        {programme, new List<string>() {currentGradeId}}
                    });
                if (result.State != DownloadContentResult.ResultState.DownloadFinished)
                {
                    return ProgrammeChangeResult.Cancelled;
                }
            }

            // Show the loader screen, as changing to a new Programme is a heavy operation.
            // We want to avoid the player doing stuff while the loading takes place.
            await globalLoaderView.ShowAsync();
            // Sets the current programme, reloads its content, prepares the progress file and
            // dispatches the play session start. The gameworld scene is stored only after all of
            // that completes.
            await changeProgrammeCommandFactory.Create(programme.Id).Execute();
            userService.GameworldScene = programme.Gameworld;

            // Placements for this programme are processed only when the placement feature flag is
            // on, and only after the programme change has finished.
            if (featureFlags.EnablePlacementFeature)
            {
                await processPlacementsCommandFactory.Create().ProgressPlacementsForProgramme(programme);
            }
            
            return ProgrammeChangeResult.Success;
        }

        /// <summary>
        /// Valid means a progress entry exists for the current player and its grade is set and
        /// above zero. For example, a stored grade of null or 0 counts as invalid, and Execute then
        /// runs enrollment.
        /// </summary>
        private async UniTask<bool> CurrentUserHasValidProgressForProgramme(Model.Programme programme)
        {
            var programmeProgress = await progressProvider.GetProgressForProgramme(programme);

            if (!await programmeProgress.HasProgressForUser(userService.Profile.PlayerGuid.Value))
            {
                return false;
            }
            
            // If we don't have a grade, the progress file is classified as invalid.
            var gradeProgress = await programmeProgress.GetProgressForUser(userService.Profile.PlayerGuid.Value);
            
            return gradeProgress.PlayerGrade != null && gradeProgress.PlayerGrade.Value > 0;
        }
        
        /// <summary>
        /// Zenject factory: the Programme passed to Create goes to the constructor.
        /// </summary>
        public class Factory : PlaceholderFactory<Model.Programme, RequestProgrammeChangeCommand>
        {
        }
    }
}
