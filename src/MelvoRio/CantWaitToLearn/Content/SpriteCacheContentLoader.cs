/*
 * Caches sprites through the base loader; on Reset it destroys each cached sprite's texture before
 * the base clears the cache.
 */
using Object = UnityEngine.Object;

namespace MelvoRio.CantWaitToLearn.Content
{
    public class SpriteCacheContentLoader : BaseCacheContentLoader<UnityEngine.Sprite, SpriteContentLoader>
    {
        public override Cysharp.Threading.Tasks.UniTask Reset()
        {
            foreach (UnityEngine.Sprite loadedSprite in contentCache.Entries)
            {
                Object.Destroy(loadedSprite.texture);
            }

            return base.Reset();
        }
    }
}
