/*
 * Adds a sprite cache in front of ImageProvider. A hit returns the stored sprite without loading.
 * A miss loads through the base class and stores the result, including a null from a failed load.
 * Reset destroys every cached sprite and empties the cache.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;

namespace MelvoRio.CantWaitToLearn.Helper
{
    /// <summary>
    /// Provides images from contentService, and caches them to reduce having to load them more than once.
    /// </summary>
    public class CachedImageProvider : ImageProvider, IProgrammeResettableProvider
    {
        /// <summary>
        /// Shared by GetSprite, which keys by ImageReference.Filename, and GetSpriteByName, which
        /// keys by the bare image name.
        /// </summary>
        protected Dictionary<string, Sprite> spriteCollection = new Dictionary<string, Sprite>();

        public async UniTask<Sprite> GetSprite(ImageReference imageReference, string textureName = null)
        {
            if (spriteCollection.ContainsKey(imageReference.Filename))
            {
                return spriteCollection[imageReference.Filename];
            }

            // Concurrent misses for the same filename each start a load, and the last one to
            // finish keeps the slot.
            Sprite sprite = await base.GetSprite(imageReference, textureName);
            spriteCollection[imageReference.Filename] = sprite;
            return spriteCollection[imageReference.Filename];
        }

        [System.Obsolete("This method assumes a specific extension for the sprite - please find a better way to load your image by name, like GetImage if you have an ImageReference for it.")]
        public override async UniTask<Sprite> GetSpriteByName(string imageName)
        {
            if (spriteCollection.ContainsKey(imageName))
            {
                return spriteCollection[imageName];
            }

            Sprite sprite = await base.GetSpriteByName(imageName);
            // Uses the indexer like GetSprite, so another awaiting call for the same name that
            // finished first is overwritten.
            spriteCollection[imageName] = sprite;
            return sprite;
        }

        public UniTask Reset()
        {
            foreach (var sprite in spriteCollection.Values)
            {
                Object.DestroyImmediate(sprite, true);
            }

            spriteCollection.Clear();
            // Returns an already completed UniTask, so awaiting callers resume immediately.
            return UniTask.CompletedTask;
        }
    }
}
