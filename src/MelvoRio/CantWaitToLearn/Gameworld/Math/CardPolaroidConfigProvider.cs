using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld.Math
{
    public class CardPolaroidConfigProvider : CardConfigProviderBase
    {
        protected CardRewardConfig cardRewardConfig;

        protected Dictionary<string, CardRewardConfig> cardRewardConfigDict = new Dictionary<string, CardRewardConfig>();

        [Inject]
        IGradeDataProvider gradeDataProvider;

        [Inject]
        IUserService userService;


		/// <summary>
		/// Results are cached per buildingId, so later progress changes are not reflected until
		/// this provider is recreated. Returns null when the current grade has no progress entry
		/// for the building, and that null is not cached.
		/// </summary>
		public override CardRewardConfig ParseConfig(string buildingId)
		{
            // Check if that is already in the dictionary... if so, return it to the requesting party
            if (cardRewardConfigDict.ContainsKey(buildingId))
            {
                return cardRewardConfigDict[buildingId];
            }

            // Written to the field, so GetConfig returns the config of whichever building was
            // parsed last.
            cardRewardConfig = new CardRewardConfig();

            // get PlayerGrade
            string gradeId = Grade.IdFromNumber(userService.Progress.PlayerGrade.Value);
            var userGradeProgress = userService.Progress.Grades[gradeId];

            // in order to prevent exceptions just return null
            if (!userGradeProgress.Buildings.ContainsKey(buildingId))
            {
                return null;
            }

            // If we have a building ID check those building MajorUpgrades and list them in an order. 
            // Loop through those MajorUpgrades till the second last (!) since the last does not have a higher state.
            var sortedMajorUpgrades = userGradeProgress.Buildings[buildingId].MajorUpgrades.OrderBy(obj => obj.Key).ToList();
            // One stack per adjacent pair of major upgrades: with 3 upgrades sorted by key, 2
            // stacks are built. With 0 or 1 upgrades no stack is added and an empty config is
            // cached.
            for (int i = 0; i < sortedMajorUpgrades.Count - 1; i++)
            {
                // Check the MajorUpgrade ID and the next MajorUpgrade isLocked etc...
                var majorUpgrade = sortedMajorUpgrades[i];
                var majorUpgradeId = majorUpgrade.Key;
                var nextMajorUpgrade = sortedMajorUpgrades[i + 1];
                // The card for stage i counts as earned once stage i+1 is unlocked.
                var cardUnlocked = !nextMajorUpgrade.Value.IsLocked;
                
                // Create a new Stack Configuration
                var cardRewardStackData = new CardRewardStackData();
                // The stack is added even when it stays empty, so stack positions stay aligned
                // with upgrade order.
                cardRewardConfig.cardRewardStacks.Add(cardRewardStackData);
                
                // Only if the next MajorUpgrade is unlocked, add the card to the stack
                if (cardUnlocked)
                {                
                    var cardRewardData = new CardRewardData();
                    // The card name is the major upgrade key, not an image reference.
                    cardRewardData.name = majorUpgradeId;

                    cardRewardStackData.cardRewardData.Add(cardRewardData);   
                }
            }
                        
            // Save the created object in the dictionary for one-time creation, then return it
            cardRewardConfigDict[buildingId] = cardRewardConfig;

            return cardRewardConfig;
		}

        /// <summary>
        /// Falls back to random debug data when ParseConfig has not yet produced a config.
        /// </summary>
        public CardRewardConfig GetConfig()
		{
			if (cardRewardConfig != null)
			{
				return cardRewardConfig;
			}
			else
			{
				return CreateDebugConfig();
			}
        }

		public CardRewardConfig CreateDebugConfig()
		{
            var cardRewardConfig = new CardRewardConfig();

			// Both stacks hold one card and are built the same way; the names only separate them
			// by position.
			var cardRewardStackDataLock = CreateRandomCardRewardStackData(1);
			var cardRewardStackDataUnlock = CreateRandomCardRewardStackData(1);
			cardRewardConfig.cardRewardStacks.Add(cardRewardStackDataLock);
			cardRewardConfig.cardRewardStacks.Add(cardRewardStackDataUnlock);

            return cardRewardConfig;
		}

        private CardRewardStackData CreateRandomCardRewardStackData(int numCards)
        {
            // test mode
			var cardRewardStackData = new CardRewardStackData();

			for (int i = 0; i < numCards; i++)
			{
				cardRewardStackData.cardRewardData.Add(CreateRandomCardRewardData());
			}

            return cardRewardStackData;
        }

        private CardRewardData CreateRandomCardRewardData()
        {
            var cardRewardData = new CardRewardData();
			string[] cardNames = { "majorupgrade-g1-b1", "majorupgrade-g1-b2" };
			// Random.Range with int bounds excludes the upper bound, so both indexes 0 and 1 are
			// reachable.
			cardRewardData.name = cardNames[Random.Range(0, cardNames.Length)];

            return cardRewardData;
        }
    }
}
