/*
 * ScriptableObject whose asset name serves as the character id, paired with an inspector-set
 * character type.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Character
{
    [CreateAssetMenu(fileName = "CharacterX", menuName = "Streetwise/Create Character ID")]
    public class CharacterIdConfig : ScriptableObject
    {
        [SerializeField] protected CharacterType type;

        public string Id => name;
        public CharacterType Type => type;
    }
}
