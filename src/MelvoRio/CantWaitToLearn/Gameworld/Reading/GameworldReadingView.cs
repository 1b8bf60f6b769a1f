/*
 * A reading gameworld view that turns minor upgrade names into reward cards, taking the cards from
 * a card pool it shares with the card reward view. Each card is reparented under this view,
 * activated with tap feedback off, and given the name as its data.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Gameworld.Reading;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.Upgrades;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld.Reading
{
    public class GameworldReadingView : GameworldView
    {
        [Inject] private DiContainer container;
        [Inject] private GameworldView gameworldView;

        private List<CardBase> cardRewardsPool;

        public override async UniTask Initialize()
        {
            await base.Initialize();
        }

        public void AssignCardRewardPool(List<CardBase> cardRewardsPool)
        {
            this.cardRewardsPool = cardRewardsPool;
        }

        public List<GameObject> CreateMinorUpgradeGameObjects(List<string> stringList)
        {
            List<GameObject> minorUpgradeGOs = new List<GameObject>();

            // Cards are taken from the end of the pool backwards. With a pool of 5 and 2 names,
            // the cards at 4 and 3 are used. There must be no more names than pooled cards, and
            // cards stay in the pool, so a later call reuses the same ones.
            int count = cardRewardsPool.Count - 1;
            foreach (string rewardName in stringList)
            {
                CardReward reward = cardRewardsPool[count].GetComponent<CardReward>();
                reward.transform.SetParent(transform, true);
                reward.gameObject.SetActive(true);
                // Tap feedback stays off until CardReward.Opened turns it back on.
                reward.SetRandomEffectOnTap(false);

                reward.name = rewardName;

                string buildingId = userService.CurrentBuildingConfig.BuildingId;
                string majorUpgradeId = upgradeInfoProvider.GetMajorUpgradeFromMinorUpgradeId(rewardName).MajorUpgradeId;

                CardRewardData cardRewardData = new CardRewardData { name = rewardName };
                // SetData is async void, so the sprite may arrive after this list is returned.
                reward.GetComponent<CardReward>().SetData(cardRewardData);
                minorUpgradeGOs.Add(reward.gameObject);
                count--;
            }

            return minorUpgradeGOs;
        }
    }
}
