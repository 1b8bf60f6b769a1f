/*
 * Holds an unlocked and a locked sprite per character id in a ScriptableObject asset.
 * GetCharacterMapAssets returns the first entry whose CharacterId.Id equals the given id exactly,
 * or null when none does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Character;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [CreateAssetMenu(fileName = "OverworldMapAssetsConfig", menuName = "Streetwise/Create Overworld Map Assets Config")]
    public class OverworldMapAssetsConfig : ScriptableObject
    {
        [Serializable]
        public class OverworldMapAssets
        {
            public CharacterIdConfig CharacterId;
            public Sprite UnlockedSprite, LockedSprite;
        }
        
        public List<OverworldMapAssets> mapAssets;
        
        public OverworldMapAssets GetCharacterMapAssets(string characterId)
        {
            var asset = mapAssets.Find(c => c.CharacterId.Id == characterId);

            return asset;
        }
    }
}
