/*
 * Builds the card reward config for a building from the player's progress in the current grade. It
 * creates one stack per major upgrade that has minor upgrades, then fills the stacks with the
 * unlocked minor upgrades. Each result is cached under its story id, which serves as the building
 * key. Later calls for the same id return the cached object as it was first built.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;
using MelvoRio.CantWaitToLearn.Upgrades;

namespace MelvoRio.CantWaitToLearn.Gameworld.Reading
{
    public class CardRewardConfigProvider : CardConfigProviderBase
    {
        protected CardRewardConfig cardRewardConfig;
        protected Dictionary<string, CardRewardConfig> cardRewardConfigDict = new Dictionary<string, CardRewardConfig>();

        [Inject]
        private IGradeDataProvider gradeDataProvider;
        [Inject]
        private IUserService userService;
        [Inject]
        private IUpgradeInfoProvider upgradeInfoProvider;

        /// <summary>
        /// A storyId whose building is missing from the grade progress returns null and is not
        /// cached, so it is checked again on the next call.
        /// </summary>
        public override CardRewardConfig ParseConfig(string storyId)
        {
            if (cardRewardConfigDict.ContainsKey(storyId))
            {
                return cardRewardConfigDict[storyId];
            }

            cardRewardConfig = new CardRewardConfig();
            // The grade key comes from the player's grade number, so progress for that grade must
            // exist in Grades.
            string gradeId = Grade.IdFromNumber(userService.Progress.PlayerGrade.Value);
            GradeProgress gradeProgress = userService.Progress.Grades[gradeId];
            if (!gradeProgress.Buildings.ContainsKey(storyId))
            {
                return null;
            }

            BuildingProgress buildingProgress = gradeProgress.Buildings[storyId];

            Dictionary<string, MinorUpgradeProgress> minorUpgrades = buildingProgress.MinorUpgrades;
            Dictionary<string, MajorUpgradeProgress> majorUpgrades = buildingProgress.MajorUpgrades;

            Dictionary<string, CardRewardStackData> cardRewardStackDictionary = new Dictionary<string, CardRewardStackData>();

            foreach(MajorUpgradeProgress majorUpgradeProgress in majorUpgrades.Values)
            {
                string majorUpgradeId = majorUpgradeProgress.MajorUpgradeId;
                // A null MinorUpgrades list makes the comparison false, so a major upgrade with no
                // minor upgrades gets no stack.
                if (upgradeInfoProvider.GetMajorUpgrade(majorUpgradeId).MinorUpgrades?.Count > 0)
                {
                    CardRewardStackData cardRewardStackData = new CardRewardStackData();
                    cardRewardConfig.cardRewardStacks.Add(cardRewardStackData);
                    cardRewardStackDictionary.Add(majorUpgradeId, cardRewardStackData);
                }
            }

            // Unlocked minor upgrades are added in the reverse of the dictionary's order. Each one
            // goes to the stack of the major upgrade it belongs to.
            foreach(MinorUpgradeProgress minorUpgradeProgress in minorUpgrades.Values.Where(upgrade => !upgrade.IsLocked).Reverse())
            {
                string majorUpgradeId = upgradeInfoProvider.GetMajorUpgradeFromMinorUpgrade(minorUpgradeProgress).MajorUpgradeId;
                CardRewardData cardRewardData = new CardRewardData {name = minorUpgradeProgress.MinorUpgradeId };
                cardRewardStackDictionary[majorUpgradeId].cardRewardData.Add(cardRewardData);
            }

            cardRewardConfigDict[storyId] = cardRewardConfig;
            return cardRewardConfig;
        }
    }
}
