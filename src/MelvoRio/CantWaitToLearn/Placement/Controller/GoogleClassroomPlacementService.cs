/*
 * Reads placement data for a class, programme and classroom profile, and narrows it to the
 * placements the current player has not yet processed. The narrowing checks the player's progress
 * for that programme, which is found through the user profile's PlayerGuid.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Placement.Controller
{
    public class GoogleClassroomPlacementService
    {
        [Inject] private readonly ClassDataProvider classDataProvider;
        [Inject] private readonly ProgressProvider progressProvider;
        [Inject] private readonly Grades.IGradeDataProvider gradeDataProvider;
        [Inject] private readonly GoogleDataService googleDataService;
        [Inject] private readonly IUserDataProvider userDataProvider;
        
        public async UniTask<IEnumerable<PlacementData>> GetPlacementData(
            CWTLClass cwtlClass,
            Programme.Model.Programme programme,
            string classroomUserProfileId
        )
        {
            // Passes straight through to ClassDataProvider; no filtering happens here.
            var placementDatas = await classDataProvider.GetPlacementDataForUser(
                cwtlClass,
                programme,
                classroomUserProfileId
            );
            
            return placementDatas;
        }
        
        public async UniTask<IEnumerable<PlacementData>> GetUnprocessedPlacementDataForCurrentUser(
            CWTLClass cwtlClass,
            Programme.Model.Programme programme,
            string classroomUserProfileId
        )
        {
            // The user profile is awaited first because its PlayerGuid selects whose progress is
            // read below.
            var currentUserData = await userDataProvider.GetUserProfile();
            
            var allPlacementData = await GetPlacementData(
                cwtlClass,
                programme,
                classroomUserProfileId
            );
            
            var programmeProgressProvider = await progressProvider.GetProgressForProgramme(programme);
            var progress = await programmeProgressProvider.GetProgressForUser(currentUserData.PlayerGuid.Value);
            var placementInfo = progress.PlacementInfo;
            // Where is deferred: each placement is checked against ProcessedPlacementGuids only
            // when the caller enumerates the result, so guids added to that same set during
            // enumeration affect later items.
            return allPlacementData.Where(
                placementData => !placementInfo.ProcessedPlacementGuids.Contains(placementData.PlacementGuid)
            );
        }
    }
}
