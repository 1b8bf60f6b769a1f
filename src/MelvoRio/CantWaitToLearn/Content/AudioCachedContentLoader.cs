/*
 * Caches AudioClips through the base loader; on Reset it destroys every cached clip before the
 * base clears the cache.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Content
{
    public class AudioCachedContentLoader : BaseCacheContentLoader<AudioClip, AudioContentLoader>
    {
        public override Cysharp.Threading.Tasks.UniTask Reset()
        {
            foreach (AudioClip clip in contentCache.Entries)
            {
                Object.Destroy(clip);
            }

            return base.Reset();
        }
    }
}
