/*
 * Declares lookups of building upgrades: the current major upgrade and its index, the next major
 * upgrade, upgrades by id, and the unlocked major and minor upgrades. It also finds the major
 * upgrade that a minor upgrade, its progress or its id belongs to, and
 * ConnectUpgradesConfigWithProgress links the config with progress.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.Upgrades
{
    public interface IUpgradeInfoProvider
    {
        void ConnectUpgradesConfigWithProgress();
        /// <summary>
        /// On this and the other methods, buildingConfig defaults to null, so callers may leave it
        /// out.
        /// </summary>
        int GetCurrentMajorUpgradeIndex(Building buildingConfig = null);
        MajorUpgrade GetCurrentMajorUpgrade(Building buildingConfig = null);
        MajorUpgrade GetNextMajorUpgrade(Building buildingConfig = null);
        IEnumerable<MajorUpgrade> GetUnlockedMajorUpgradesForBuilding(Building buildingConfig);
        IEnumerable<MinorUpgrade> GetUnlockedMinorUpgradesForCurrentBuildingStage(Building buildingConfig = null);
        MajorUpgrade GetMajorUpgradeFromMinorUpgrade(MinorUpgrade minorUpgradeProgress);
        MajorUpgrade GetMajorUpgradeFromMinorUpgrade(MinorUpgradeProgress minorUpgrade);
        MajorUpgrade GetMajorUpgradeFromMinorUpgradeId(string minorUpgradeId);
        MajorUpgrade GetMajorUpgrade(string majorUpgradeId);
        MinorUpgrade GetMinorUpgrade(string minorUpgradeId);

    }
}
