/*
 * Answers questions about building upgrades by reading the grade configuration from the grade data
 * provider and the player's lock state attached to it. ConnectUpgradesConfigWithProgress links
 * each major and minor upgrade config in the current grade to its progress record in both
 * directions. The queries that test Progress.IsLocked or read Config depend on that link having
 * been made. Lookups by id search every grade, while the current and next queries fall back to the
 * user service's current building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Upgrades
{
    public class UpgradeInfoProvider : IUpgradeInfoProvider
    {
        /// <summary>
        /// Flattens every major upgrade of every building in every grade; the query is rebuilt and
        /// run again on each access.
        /// </summary>
        protected IEnumerable<MajorUpgrade> MajorUpgrades =>
            gradeDataProvider.Grades
                .SelectMany(grade => grade.Buildings)
                .SelectMany(building => building.MajorUpgrades);

        [Inject] IUserService userService = default;
        [Inject] IGradeDataProvider gradeDataProvider = default;

        public void ConnectUpgradesConfigWithProgress()
        {
            Grade gradeConfig = userService.CurrentGradeConfig;
            GradeProgress gradeProgress = userService.CurrentGradeProgress;

            foreach (var buildingConfig in gradeConfig.Buildings)
            {
                // Only the current grade is linked here; this method does not touch configs in
                // other grades.
                var buildingProgress = gradeProgress.Buildings[buildingConfig.BuildingId];

                foreach (var majorUpgradeConfig in buildingConfig.MajorUpgrades)
                {
                    var majorUpgradeProgress = buildingProgress.MajorUpgrades[majorUpgradeConfig.MajorUpgradeId];

                    majorUpgradeConfig.Progress = majorUpgradeProgress;
                    majorUpgradeProgress.Config = majorUpgradeConfig;


                    foreach (var minorUpgradeConfig in majorUpgradeConfig.MinorUpgrades)
                    {
                        // Minor upgrade progress is looked up on the building's progress, not on
                        // the major upgrade's.
                        var minorUpgradeProgress = buildingProgress.MinorUpgrades[minorUpgradeConfig.MinorUpgradeId];

                        minorUpgradeConfig.Progress = minorUpgradeProgress;
                        minorUpgradeProgress.Config = minorUpgradeConfig;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first major upgrade of the building at buildingIndex in the given grade. If
        /// the grade number or the index has no match, it logs a warning and returns null.
        /// </summary>
        public MajorUpgrade GetCharacterIntroduction(int gradeNumber, int buildingIndex)
        {
            var grade = gradeDataProvider.Grades.FirstOrDefault(grade => grade.GradeId
                                                                         == Grade.IdFromNumber(gradeNumber));
            if (grade == null)
            {
                Debug.LogWarning(
                    $"[{GetType().Name}] GetCharacterIntroduction - No grade with number: {gradeNumber}.");
                return null;
            }

            var building = grade.Buildings.ElementAtOrDefault(buildingIndex);
            if (building == null)
            {
                Debug.LogWarning($"[{GetType().Name}] GetCharacterIntroduction - No building at index: {buildingIndex}.");
                return null;
            }

            return building.MajorUpgrades.ElementAtOrDefault(0);
        }

        public int GetCurrentMajorUpgradeIndex(Building buildingConfig = null)
        {
            if (buildingConfig == null) buildingConfig = userService.CurrentBuildingConfig;
            // This is the index of the last unlocked major upgrade, or -1 from FindLastIndex when
            // every one is locked; for example, [unlocked, unlocked, locked] gives 1.
            return buildingConfig.MajorUpgrades.FindLastIndex(majorUpgrade => !majorUpgrade.Progress.IsLocked);
        }

        public MajorUpgrade GetCurrentMajorUpgrade(Building buildingConfig = null)
        {
            if (buildingConfig == null) buildingConfig = userService.CurrentBuildingConfig;
            var currentMajorUpgradeIndex = GetCurrentMajorUpgradeIndex(buildingConfig);
            var currentMajorUpgrade = buildingConfig.MajorUpgrades[currentMajorUpgradeIndex];
            return currentMajorUpgrade;
        }

        public MajorUpgrade GetNextMajorUpgrade(Building buildingConfig = null)
        {
            if (buildingConfig == null) buildingConfig = userService.CurrentBuildingConfig;
            // The next index is the count of unlocked upgrades, clamped to the last index: with 4
            // upgrades and 2 unlocked it is 2, and with all 4 unlocked it stays at 3.
            var nextMajorUpgradeIndex =
                Mathf.Min(GetUnlockedMajorUpgradesForBuilding(buildingConfig).Count(),
                    buildingConfig.MajorUpgrades.Count - 1);
            var nextMajorUpgrade = buildingConfig.MajorUpgrades[nextMajorUpgradeIndex];
            return nextMajorUpgrade;
        }

        public IEnumerable<MajorUpgrade> GetUnlockedMajorUpgradesForBuilding(Building buildingConfig)
        {
            // Both filters are lazy, so they read IsLocked when enumerated, not when called.
            return buildingConfig.MajorUpgrades.Where(majorUpgrade => !majorUpgrade.Progress.IsLocked);
        }

        public IEnumerable<MajorUpgrade> GetLockedMajorUpgradesForBuilding(Building buildingConfig)
        {
            return buildingConfig.MajorUpgrades.Where(majorUpgrade => majorUpgrade.Progress.IsLocked);
        }

        public IEnumerable<MinorUpgrade> GetUnlockedMinorUpgradesForCurrentBuildingStage(
            Building buildingConfig = null)
        {
            if (buildingConfig == null) buildingConfig = userService.CurrentBuildingConfig;
            // Minor upgrades are filtered only within the current major upgrade, as chosen by
            // GetCurrentMajorUpgrade.
            return GetCurrentMajorUpgrade(buildingConfig).MinorUpgrades
                .Where(upgrade => !upgrade.Progress.IsLocked);
        }

        public IEnumerable<MinorUpgrade> GetLockedMinorUpgradesForCurrentBuildingStage(Building buildingConfig = null)
        {
            if (buildingConfig == null) buildingConfig = userService.CurrentBuildingConfig;
            return GetCurrentMajorUpgrade(buildingConfig).MinorUpgrades
                .Where(upgrade => upgrade.Progress.IsLocked);
        }

        public MajorUpgrade GetMajorUpgradeFromMinorUpgrade(MinorUpgrade minorUpgradeProgress)
        {
            return minorUpgradeProgress.MajorUpgrade;
        }

        /// <summary>
        /// This overload depends on the Config link set by ConnectUpgradesConfigWithProgress.
        /// </summary>
        public MajorUpgrade GetMajorUpgradeFromMinorUpgrade(MinorUpgradeProgress minorUpgradeProgress)
        {
            return minorUpgradeProgress.Config.MajorUpgrade;
        }

        public MajorUpgrade GetMajorUpgradeFromMinorUpgradeId(string minorUpgradeId)
        {
            var minorUpgradeProgress = GetMinorUpgrade(minorUpgradeId);
            return minorUpgradeProgress.MajorUpgrade;
        }

        public MajorUpgrade GetMajorUpgrade(string majorUpgradeId)
        {
            // FirstOrDefault yields the default value when no grade has the id, and the first
            // match wins if ids repeat across grades.
            return MajorUpgrades.FirstOrDefault(majorUpgrade => majorUpgrade.MajorUpgradeId == majorUpgradeId);
        }

        public MinorUpgrade GetMinorUpgrade(string minorUpgradeId)
        {
            // Searches minor upgrades across all grades in the same order, yielding the default
            // value when none has the id.
            return MajorUpgrades.SelectMany(majorUpgrade => majorUpgrade.MinorUpgrades)
                .FirstOrDefault(minorUpgrade => minorUpgrade.MinorUpgradeId == minorUpgradeId);
        }
    }
}
