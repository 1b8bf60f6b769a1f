/*
 * Declares the rewards view: creating reward objects under an optional parent, adding them,
 * sending one toward a world position, upgrading minor or major presents asynchronously, and
 * reporting whether a present exists or is active.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise;

namespace MelvoRio.CantWaitToLearn.Rewards
{
    public interface IRewardsCollectionsSystemView
    {
        UniTask AddReward(RewardData rewardData, GameObject rewardGO);
        UniTask SentRewardToLessonView(string rewardId, Vector3 target);
        GameObject CreateReward(RewardData rewardData, Transform parent = null);
        UniTask<RewardData> UpgradeMinorPresent();
        UniTask<RewardData> UpgradeMajorPresent();
        bool PresentActive { get; }
        bool HasPresent();
    }
}
