/*
 * Maps character ids to character view prefabs in a ScriptableObject asset, with a default prefab
 * as fallback.
 */
using System.Collections.Generic;
using UnityEngine;


namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback
{
    [CreateAssetMenu(fileName = "FeedbackCharactersConfig", menuName = "Streetwise/Create Feedback Characters Config")]
    public class FeedbackCharactersConfig : ScriptableObject
    {
        public List<BaseCharacterView> characters;
        public BaseCharacterView defaultCharacter;


        /// <summary>
        /// An empty id or an empty list returns defaultCharacter. Otherwise the first entry whose
        /// CharacterId equals the id is returned, or null if none matches; there is no fallback to
        /// the default in that case.
        /// </summary>
        public BaseCharacterView GetCharacterPrefab(string characterId)
        {
            if (string.IsNullOrEmpty(characterId))
            {
                return defaultCharacter;
            }

            if (characters.Count == 0)
            {
                return defaultCharacter;
            }

            return characters.Find(c => c.CharacterId == characterId);
        }
    }
}
