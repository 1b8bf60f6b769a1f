/*
 * Loads sprites and audio clips for words, phonics and letters from the "words-media" folder of
 * persistent content. Every getter turns the reference's Filename into a full path through the
 * injected PersistentContentService and passes it to one of two caching loaders, one for sprites
 * and one for audio. The word, phonic and letter audio getters share the same path logic and the
 * same audio cache. Reset clears both caches, and Dispose starts that reset without waiting for
 * it.
 */
using System;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using UnityEngine;
using Zenject;
using PersistentContentService = MelvoRio.CantWaitToLearn.Content.PersistentContentService;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    public class
        WordsPhonicsLettersMediaProvider : IProgrammeResettableProvider, IDisposable
    {
        private const string wordsFolderName = "words-media";

        private readonly IMediaContentLoader<Sprite> spriteContentLoader;
        private readonly IMediaContentLoader<AudioClip> audioContentLoader;

        /// <summary>
        /// Zenject fills this field after the constructor has run, so the getters only work once
        /// injection has happened.
        /// </summary>
        [Inject]
        private readonly PersistentContentService persistentContentService;

        public WordsPhonicsLettersMediaProvider()
        {
            // The loaders are created here rather than injected, so each provider instance owns
            // its own caches.
            audioContentLoader = new AudioCachedContentLoader();
            spriteContentLoader = new SpriteCacheContentLoader();
        }

        public async UniTask<Sprite> GetWordImage(ImageReference imageReference)
        {
            return await GetImage(imageReference);
        }

        public async UniTask<AudioClip> GetWordAudio(AudioReference audioReference)
        {
            return await GetAudio(audioReference);
        }

        public async UniTask<AudioClip> GetPhonicAudio(AudioReference audioReference)
        {
            return await GetAudio(audioReference);
        }

        public async UniTask<AudioClip> GetLetterAudio(AudioReference audioReference)
        {
            return await GetAudio(audioReference);
        }

        public async UniTask Reset()
        {
            // The sprite cache finishes resetting before the audio cache reset begins.
            await spriteContentLoader.Reset();
            await audioContentLoader.Reset();
        }

        public void Dispose()
        {
            // Forget starts the reset and returns at once, so Dispose can return before either
            // cache is cleared, and any reset error does not reach the caller.
            Reset().Forget();
        }

        /// <summary>
        /// Return an image as sprite.
        /// </summary>
        private async UniTask<Sprite> GetImage(ImageReference imageReference)
        {
            // A null reference returns a null sprite without calling the loader, which covers
            // entries that have no illustration.
            if (imageReference == null) return null;
            var filePath = persistentContentService.GetFullPath(wordsFolderName, imageReference.Filename);
            return await spriteContentLoader.LoadContent(filePath);
        }

        /// <summary>
        /// Return an audio clip.
        /// </summary>
        private async UniTask<AudioClip> GetAudio(AudioReference audioReference)
        {
            if (audioReference == null) return null;
            // The path is always built under the words-media folder, whether the clip belongs to a
            // word, a phonic or a letter.
            var filePath = persistentContentService.GetFullPath(wordsFolderName, audioReference.Filename);
            return await audioContentLoader.LoadContent(filePath);
        }
    }
}
