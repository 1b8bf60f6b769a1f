/*
 * Maps exercise ids to badge sprites through a serialized list authored as a ScriptableObject
 * asset; GetBadgeSprite returns the sprite of the first entry whose ExerciseId equals the given id
 * exactly, or null when none does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [CreateAssetMenu(fileName = "BadgesAssetConfig", menuName = "Streetwise/Create Badges Asset Config")]
    public class BadgesAssetsConfig : ScriptableObject
    {
        [Serializable]
        public class BadgeAsset
        {
            public string ExerciseId;
            public Sprite BadgeSprite;
        }
        
        public List<BadgeAsset> badgeAssets;
        
        public Sprite GetBadgeSprite(string exerciseId)
        {
            var asset = badgeAssets.Find(c => c.ExerciseId == exerciseId);

            return asset?.BadgeSprite;
        }
    }
}
