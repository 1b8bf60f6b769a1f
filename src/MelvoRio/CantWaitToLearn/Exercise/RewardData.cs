/*
 * Serializable record for one reward: its ids, three sprites (a base image plus uncollected and
 * collected variants) and its RewardEntry.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    [System.Serializable]
    public class RewardData
    {
        public string InternalId { get; set; }
        public string rewardId;
        public Sprite rewardImage;
        public Sprite rewardImageUncollected;
        public Sprite rewardImageCollected;
        public RewardEntry rewardEntry;
    }
}
