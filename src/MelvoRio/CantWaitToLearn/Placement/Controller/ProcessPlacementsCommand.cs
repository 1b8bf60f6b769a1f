/*
 * Moves a player's programme progress to the places named in their outstanding classroom
 * placements. ProgressPlacementsForProgramme branches on the game context mode, and only classroom
 * mode does work: it gets the authenticated classroom profile and the user profile, asks
 * GoogleClassroomPlacementService for unprocessed placements in the current class, then applies
 * them in order to the programme progress and saves once.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Google.Apis.Classroom.v1.Data;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Placement.Controller
{
    /// <summary>
    /// Starting from your current programme progress, processes all unprocessed placement datas
    /// until an intervention is required.
    /// 
    /// Any unprocessed placement data that comes after this intervention remains unprocessed,
    /// and will be processed the next time a placement filter is encountered.
    /// </summary>
    public class ProcessPlacementsCommand
    {
        [Inject] private readonly ClassDataProvider classDataProvider;
        [Inject] private readonly ProgressProvider progressProvider;
        [Inject] private readonly Grades.IGradeDataProvider gradeDataProvider;
        [Inject] private readonly GameContextController gameContextController;
        [Inject] private readonly GoogleDataService googleDataService;
        [Inject] private readonly IUserDataProvider userDataProvider;
        [Inject] private readonly GoogleClassroomPlacementService googleClassroomPlacementService;

        /// <summary>
        /// Zenject factory through which callers create the command with its injected fields filled
        /// in.
        /// </summary>
        public class Factory : PlaceholderFactory<ProcessPlacementsCommand>
        {
            
        }
        
        public async UniTask ProgressPlacementsForProgramme(Programme.Model.Programme programme)
        {
            switch (gameContextController.Mode)
            {
                case GameContextMode.OnDevice:
                    Debug.Log($"[{GetType().Name}] ProcessPlacements - Placement not implemented for local accounts.");
                    break;
                case GameContextMode.Classroom:
                    // Any failure while placing is logged with the programme id and swallowed
                    // here, so callers awaiting this method do not see the exception.
                    try
                    {
                        await ProcessPlacementsForClassroomUser(programme);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(
                            $"[{GetType().Name}] Failed to place classroom user for programme '{programme.Id}'."
                        );
                        Debug.LogException(e);
                    }
                    break;
                default:
                    Debug.LogError($"[{GetType().Name}] ProcessPlacements - Unhandled mode: {gameContextController.Mode}.");
                    break;
            }
        }

        private async UniTask ProcessPlacementsForClassroomUser(Programme.Model.Programme programme)
        {
            var classroomUserProfile = await googleDataService.GetClassroomProfileOfAuthenticatedUser();
            var userProfileData = await userDataProvider.GetUserProfile();

            var placementDatas = await googleClassroomPlacementService
                .GetUnprocessedPlacementDataForCurrentUser(
                    classDataProvider.CurrentClass,
                    programme,
                    classroomUserProfile.Id
                );

            await ProcessPlacementsForUserInProgramme(userProfileData, programme, placementDatas);
        }

        private async UniTask ProcessPlacementsForUserInProgramme(
            UserProfileData userProfileData,
            Programme.Model.Programme programme,
            System.Collections.Generic.IEnumerable<PlacementData> placementDatasToProcess)
        {
            // Progress is fetched again for the same player here, and this object is the one
            // modified and saved.
            var programmeProgress = await progressProvider.GetProgressForProgramme(programme);
            var progress = await programmeProgress.GetProgressForUser(userProfileData.PlayerGuid.Value);
            var placementInfo = progress.PlacementInfo;

            // Placements apply in enumeration order, so a later one overwrites an earlier one.
            // Example: P1 at building X (grade 3), then P2 at building Y (grade 4), leaves
            // progress at Y with grade 4, PlacedAt taken from P2 and both guids recorded.
            foreach (var placementData in placementDatasToProcess)
            {
                Debug.Log(
                    $"[{GetType().Name}] Processing placement data. " +
                    $"Id: '{placementData.PlacementGuid}', " +
                    $"PlacedAt: '{placementData.PlacedAt.LocationId}'."
                );
                
                var placedAt = placementData.PlacedAt;
                switch (placedAt.LocationType)
                {
                    case PlacementLocationType.Building:
                        var buildingId = placedAt.LocationId;
                        // An unknown building aborts the whole loop; the exception reaches the
                        // catch in ProgressPlacementsForProgramme and the Save call below is
                        // skipped.
                        if (!gradeDataProvider.BuildingsById.ContainsKey(buildingId))
                        {
                            throw new Exception(
                                $"Unable to place user at building that doesn't exist in the curriculum. " +
                                $"Building id: {buildingId}."
                            );
                        }
                        var building = gradeDataProvider.BuildingsById[buildingId];
                        // The grade number comes from the curriculum's building entry, not from
                        // the placement.
                        progress.SetProgressToBuilding(buildingId, building.Grade.Number);
                        break;
                    // Other location types are only logged, yet still fall through to be marked
                    // processed below, so they are not returned as unprocessed again.
                    default:
                        Debug.LogError(
                            $"[{GetType().Name}] Unhandled placement location: {placedAt.LocationType}."
                        );
                        break;
                }
                
                placementInfo.ProcessedPlacementGuids.Add(placementData.PlacementGuid);
                // PlacedAt ends up holding the last placement processed in this run.
                placementInfo.PlacedAt = placementData.PlacedAt;
            }
            
            // One save after the loop writes every placement of this run together; with no
            // placements it still saves the unchanged progress.
            await programmeProgress.Save();
        }
    }
}
