/*
 * Resolves book image and audio references to files in the persistent content's books-media folder
 * and loads them through caching loaders. A null reference short-circuits to null without touching
 * the cache. Reset clears the sprite cache and then the audio cache. Dispose starts that reset
 * without waiting for it.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public class BooksMediaProvider : IProgrammeResettableProvider, IDisposable
    {
        private readonly IMediaContentLoader<Sprite> spriteContentLoader;
        private readonly IMediaContentLoader<AudioClip> audioContentLoader;
        
        [Inject] private readonly PersistentContentService persistentContentService;
        
        /// <summary>
        /// The loaders are constructed here rather than injected, so each provider instance owns
        /// its own pair of caches.
        /// </summary>
        public BooksMediaProvider()
        {
            audioContentLoader = new AudioCachedContentLoader();
            spriteContentLoader = new SpriteCacheContentLoader();
        }

        public async UniTask<Sprite> GetBookImage(ImageReference imageReference)
        {
            return await GetImage(imageReference);
        }

        public async UniTask<AudioClip> GetBookAudio(AudioReference audioReference)
        {
            return await GetAudio(audioReference);
        }
        
        public async UniTask Reset()
        {
            await spriteContentLoader.Reset();
            await audioContentLoader.Reset();
        }

        public void Dispose()
        {
            // Forget starts the reset without awaiting it: Dispose returns before the caches are
            // cleared, and a failure does not reach the caller.
            Reset().Forget();
        }

        private async UniTask<Sprite> GetImage(ImageReference imageReference)
        {
            if (imageReference == null)
                return null;
            
            // The path is the books-media folder plus the reference's file name, and the loader
            // caches by that path.
            var path = persistentContentService.GetFullPath("books-media", imageReference.Filename);
            return await spriteContentLoader.LoadContent(path);
        }

        private async UniTask<AudioClip> GetAudio(AudioReference audioReference)
        {
            if (audioReference == null)
                return null;
            
            var path = persistentContentService.GetFullPath("books-media", audioReference.Filename);
            return await audioContentLoader.LoadContent(path);
        }
    }
}
