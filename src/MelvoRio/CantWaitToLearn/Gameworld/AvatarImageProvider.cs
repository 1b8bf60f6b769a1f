/*
 * Serves the avatar sprites assigned in the Inspector, using each sprite's name as its avatar id.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class AvatarImageProvider : MonoBehaviour
    {
        [SerializeField] private List<Sprite> avatarSprites;
        
        public IEnumerable<string> AvatarIds => avatarSprites.Select(avatarSprite => avatarSprite.name);

        public IEnumerable<Sprite> AvatarSprites => avatarSprites;

        /// <summary>
        /// Rebuilt on every read; ToDictionary throws if two sprites share a name.
        /// </summary>
        public Dictionary<string, Sprite> AvatarSpritesById => avatarSprites.ToDictionary(avatarSprite => avatarSprite.name);

        public Sprite GetAvatarSpriteById(string avatarId)
        {
            // Returns null when no sprite's name matches.
            return avatarSprites.FirstOrDefault(avatarSprite => avatarSprite.name == avatarId);
        }
    }
}
