/*
 * Runs the math gameworld on top of the shared gameworld controller. Before the world is shown, it
 * pre-unlocks minor upgrades when the next building is unlockable. It then places the minor
 * upgrades of every unlocked major upgrade on each unlocked building. Once the world is loaded, it
 * sets up the card reward display, fills the inherited delegates and the major-upgrade stream, and
 * checks for a diploma. Unlocking a major upgrade either plays the gift flow, whose result comes
 * back through OnMajorUpgradeReceivedRx to place the next upgrade's minor upgrades, or, for the
 * final upgrade, unlocks everything and moves on to the next building.
 */
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.Grades;
using Zenject;
using System;
using System.Linq;
using MelvoRio.CantWaitToLearn.Gameworld.Math;
using MelvoRio.CantWaitToLearn.Upgrades;

namespace MelvoRio.CantWaitToLearn.Gameworld.Math
{
    public class GameworldMathController : GameworldController
    {
        [Inject] private GameworldMathView view;
        [Inject] private MinorUpgradeOptionsView minorUpgradeOptionsView;
        [Inject] private Audio.AudioController audioController;
        [Inject] private User.Services.IUserService userService;
        [Inject] private GameworldData gameworldData;
        [Inject] private CardRewardController cardRewardController;
        [Inject] private CardPolaroidConfigProvider cardPolaroidConfigProvider;
        [Inject] private HUD.HUDController hudController;
        [Inject] private ProgressProvider progressProvider;
        [Inject] private Programme.Model.ProgrammeLibrary programmeLibrary;

        /// <summary>
        /// Unlocking happens before InitMinorUpgrades, so minor upgrades unlocked here are already
        /// placed when the building views are populated.
        /// </summary>
        protected override async UniTask LoadProgrammeSpecificAssets()
        {
            // Pre-unlock all MinorUpgrades on current Building if this is the last Assessment of the Building
            BuildingProgress nextBuildingProgress = userService.GetNextBuildingProgress();
            // A null result means there is no next building progress, so nothing is pre-unlocked.
            if (nextBuildingProgress != null && nextBuildingProgress.IsUnlockable)
            {
                UnlockAndSaveAllMinorUpgradesOnCurrentBuilding();
            }

            await InitMinorUpgrades();
        }

        /// <summary>
        /// Subscribe runs before base.OnGameworldLoaded, so the delegates and the stream handler
        /// exist by the time the base load finishes. The diploma award check runs last, after the
        /// world is fully loaded.
        /// </summary>
        protected override async UniTask OnGameworldLoaded()
        {
            cardRewardController.SetCardRewardConfigProvider(cardPolaroidConfigProvider);
            cardRewardController.Init();

            // Show Diploma if user already passed the final assessment of current grade during a past visit
            var (userProfile, programmeProgress, userProgress, currentGrade, gradeId, completedGrade, programmeId) = await GetUserAndProgrammeData();
            // This only restores the buttons for a diploma already awarded on an earlier visit. A
            // grade that is complete but not yet awarded is handled by AwardDiplomaIfEligible at
            // the end of this method.
            if (completedGrade && userProgress.AwardedDiplomaForGrade(gradeId))
            {
                hudController.InitNextGradeButton().Forget();
                hudController.ShowDiplomaButtonAfterCelebration().Forget();
            }

            Subscribe();

            await base.OnGameworldLoaded();

            await AwardDiplomaIfEligible();
        }

        /// <summary>
        /// Buildings and their major upgrades are processed one at a time, awaiting each placement.
        /// Visibility is refreshed once per building after all of its upgrades are placed.
        /// </summary>
        private async UniTask InitMinorUpgrades()
        {
            Grade gradeConfig = userService.CurrentGradeConfig;

            foreach (GameworldBuildingView buildingView in view.BuildingViews)
            {
                if (buildingView.IsLocked)
                {
                    continue;
                }

                // Every unlocked building view needs a building with the same Id in the current
                // grade config, because the result is used without a null check.
                Building buildingConfig = gradeConfig.Buildings.Find(x => x.BuildingId == buildingView.Id);
                foreach (var majorUpgradeInBuilding in buildingConfig.MajorUpgrades)
                {
                    if (majorUpgradeInBuilding.Progress.IsLocked)
                    {
                        continue;
                    }
                    
                    await buildingView.SetMinorUpgradePropertiesInBuilding(majorUpgradeInBuilding);
                }
                view.SetVisibilityMinorUpgradesOnBuilding(buildingView);
            }

            await UniTask.CompletedTask;
        }
        private void Subscribe()
        {
            // The base controller calls these delegates to build the reward card objects and to
            // react to a tapped reward.
            CreateMinorUpgradeGameObjectsFunc = strList => view.CreateMinorUpgradeGameObjects(strList);
            OnRewardTappedFunc = async (tappedRewardGO) => await ChooseReward(tappedRewardGO);
            
            // Show minor upgrade options visually when unlocked
            OnMajorUpgradeReceivedRx
                .Subscribe((majorUpgradeId) => OnMajorUpgradeReceived(majorUpgradeId)).AddTo(this);
        }

        /// <summary>
        /// The id is looked up among the major upgrades of the current building only. Its minor
        /// upgrades are added to the current building view, and that building's visibility is then
        /// refreshed.
        /// </summary>
        private async UniTask OnMajorUpgradeReceived(string majorUpgradeId)
        {
            GameworldBuildingView buildingView = GetCurrentBuildingView();
            MajorUpgrade majorUpgrade = userService.CurrentBuildingConfig.MajorUpgrades.Find(x => x.MajorUpgradeId.Equals(majorUpgradeId));
            
            Debug.Log("NextMajorUpgrade" + majorUpgrade.MajorUpgradeId);
            await buildingView.SetMinorUpgradePropertiesInBuilding(majorUpgrade);
            
            view.SetVisibilityMinorUpgradesOnBuilding(buildingView);

            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Relies on the current segment view carrying a GameworldBuildingView component.
        /// </summary>
        public GameworldBuildingView GetCurrentBuildingView()
        {
            return GetCurrentSegmentView().GetComponent<GameworldBuildingView>();
        }

        /// <summary>
        /// The button is made non-interactable first, so a second tap cannot start the move again.
        /// The graphic is moved to the options view's parent so it stays on screen while the
        /// options panel tweens down, and it is then animated onto the building.
        /// </summary>
        private async UniTask ChooseReward(GameObject rewardGO)
        {
            GameObject graphicGO = rewardGO.GetComponent<MinorUpgradeButton>().graphicGO;
            rewardGO.GetComponent<Button>().interactable = false;
            graphicGO.transform.SetParent(minorUpgradeOptionsView.transform.parent.transform);

            await minorUpgradeOptionsView.TweenDown();
            await view.AddMinorUpgradeToBuilding(graphicGO, GetCurrentBuildingView());
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Each completed assessment allows one more major upgrade beyond the first unlocked one.
        /// For example, with 2 unlocked upgrades and 2 completed assessments, 1 &lt; 2 gives true;
        /// with 2 unlocked and 1 completed, 1 &lt; 1 gives false.
        /// </summary>
        protected override bool ShouldMajorUpgradeBeUnlocked()
        {
            Building currentBuilding = userService.CurrentBuildingConfig;
            int numAssessments = currentBuilding.Assessments.Count();
            int numAssessmentsCompleted = currentBuilding.Assessments.Count(assessment => assessment.IsCompleted);
            var isUnlockable = userService.GetNextBuildingProgress()?.IsUnlockable ?? false;

            // Once all assessments are complete, no further major upgrade is granted unless the
            // next building is unlockable. For example, 3 of 3 completed with a next building that
            // is not unlockable returns false whatever the upgrade counts are.
            if (numAssessmentsCompleted == numAssessments && !isUnlockable)
            {
                return false;
            }

            var majorUpgradesCount = upgradeInfoProvider.GetUnlockedMajorUpgradesForBuilding(currentBuilding).Count();

            return (majorUpgradesCount - 1) < numAssessmentsCompleted;
        }

        /// <summary>
        /// The first unlocked upgrade is not counted as awarded. In a building with 4 major
        /// upgrades, 2 unlocked gives 1 awarded, and 1 &lt; 3 plays the gift flow. With 4 unlocked,
        /// 3 is not less than 3, so the final branch unlocks all minor upgrades instead.
        /// </summary>
        protected override async UniTask UnlockMajorUpgrade()
        {
            Debug.Log($"[{GetType().Name}] Unlocking Major upgrade!");
            Building currentBuilding = userService.CurrentBuildingConfig;
            int numMajorUpgradesAwarded = upgradeInfoProvider.GetUnlockedMajorUpgradesForBuilding(currentBuilding).Count() - 1;
            int numAssessmentsCompleted = currentBuilding.Assessments.Count();

            // set button noninteractable
            this.SetInteractivity(false);

            await UniTask.DelayFrame(1);

            // Disable interactions
            this.SetInteractivity(false);
            
            // Move button to center
            majorUpgradeButton.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, majorUpgradeButton.transform.position.z);
            // The button is placed at the screen centre in pixel coordinates, keeping its z, and
            // held there for 1.2 seconds before the gift or final step.
            await UniTask.Delay(System.TimeSpan.FromSeconds(1.2F));
            
            MajorUpgradeStruc data = GetMajorUpgradeData();
            if (numMajorUpgradesAwarded < currentBuilding.MajorUpgrades.Count - 1)
            {
                await ActivateUpgradeGift(majorUpgradeButton, data, OnOpenedRewardMajorRx, OnMajorUpgradeReceivedRx);
            }
            else
            {
                UnlockAndSaveAllMinorUpgradesOnCurrentBuilding();

                // With the UnlockAllGames flag set, interaction is simply restored instead of
                // checking whether the next building can be unlocked.
                if (featureFlags.UnlockAllGames)
                {
                    SetInteractivity(true);
                }
                else
                {
                    CheckUnlockNextBuilding();
                }
            }
            // This runs after both branches, so finishing the last upgrade of a grade can award
            // the diploma in the same call.
            await AwardDiplomaIfEligible();
        }

        /// <summary>
        /// The diploma is awarded only when the grade is complete and not yet marked. Marking it
        /// afterwards stops a repeat award, and OnGameworldLoaded reads that same flag to restore
        /// the buttons on later visits.
        /// </summary>
        private async UniTask AwardDiplomaIfEligible()
        {
            var (userProfile, programmeProgress, userProgress, currentGrade, gradeId, completedGrade, programmeId) = await GetUserAndProgrammeData();
            var awardedDiploma = userProgress.AwardedDiplomaForGrade(gradeId);
            if (userProgress.CompletedGrade(gradeId) && !awardedDiploma)
            {
                hudController.AwardDiploma();
                userProgress.MarkDiplomaForGradeAsAwarded(gradeId);
            }
        }

        /// <summary>
        /// Progress is fetched fresh through the programme progress provider on each call, keyed by
        /// the profile's player GUID.
        /// </summary>
        private async Task<(UserProfileData userProfile, IProgrammeProgressProvider programmeProgress, UserProgressData userProgress, Grade currentGrade, string gradeId, bool completedGrade, string programmeId)> GetUserAndProgrammeData()
        {
            UserProfileData userProfile = userService.Profile;
            IProgrammeProgressProvider programmeProgress = await progressProvider.GetProgressForCurrentProgramme();
            UserProgressData userProgress = await programmeProgress.GetProgressForUser(userProfile.PlayerGuid.Value);
            Grade currentGrade = userService.CurrentGradeConfig;
            string gradeId = currentGrade.GradeId;
            bool completedGrade = userProgress.CompletedGrade(gradeId);
            string programmeId = programmeLibrary.CurrentProgramme.Id;

            return (userProfile, programmeProgress, userProgress, currentGrade, gradeId, completedGrade, programmeId);
        }
    }
}
