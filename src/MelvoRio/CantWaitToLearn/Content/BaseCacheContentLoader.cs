/*
 * Wraps an inner loader, created through its parameterless constructor, with a per-instance
 * ContentCache keyed by resolved path. HasContent and LoadContent check the cache first and fall
 * back to the inner loader. Only non-null loads are stored, so a failed load is tried again on the
 * next call. Reset clears the cache, and subclasses override it to destroy the cached assets
 * first.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Content
{
    // Add cache logic to a content loader.
    public abstract class BaseCacheContentLoader<TMedia, TContentLoader> : IMediaContentLoader<TMedia>
        where TMedia : Object
        where TContentLoader : IMediaContentLoader<TMedia>, new()
    {
        protected readonly ContentCache<TMedia> contentCache;

        protected readonly TContentLoader contentLoader;

        public BaseCacheContentLoader()
        {
            contentCache = new ContentCache<TMedia>();
            contentLoader = new TContentLoader();
        }

        /// <summary>
        /// A positive answer from the inner loader is not cached; only LoadContent fills the cache.
        /// </summary>
        public async UniTask<bool> HasContent(string path)
        {
            bool hasContent = contentCache.HasContent(path);
            if (!hasContent)
            {
                hasContent = await contentLoader.HasContent(path);
            }

            return hasContent;
        }

        public async UniTask<TMedia> LoadContent(string path)
        {
            TMedia content = contentCache.GetContent(path);
            // TMedia is a UnityEngine.Object, so this comparison uses Unity's overloaded operator:
            // a cached asset that has been destroyed counts as null and is loaded again, then
            // overwrites the stale entry.
            if (content != null)
            {
                return content;
            }

            content = await contentLoader.LoadContent(path);
            if (content != null)
            {
                contentCache.SetContent(path, content);
            }

            return content;
        }

        public virtual UniTask Reset()
        {
            contentCache.Clear();
            return UniTask.CompletedTask;
        }
    }
}
