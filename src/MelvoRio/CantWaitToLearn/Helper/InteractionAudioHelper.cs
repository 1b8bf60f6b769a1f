/*
 * Loads audio clips for playable entries from the persistent content store with UnityWebRequest,
 * building each path from the entry's content library, a subfolder picked by the entry's concrete
 * type, and the reference's filename. GetAudioClipsForPlayableEntry goes through a dictionary
 * cache keyed by that combined path. GetUncachedAudioClipsForPlayableEntry loads fresh clips that
 * the cache never records. Reset, which SceneUnload also calls, destroys every cached clip and
 * empties the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Helper
{
    public class InteractionAudioHelper : IProgrammeResettableProvider
    {
        [Inject]
        protected PersistentContentService contentService;

        /// <summary>
        /// Keys are Path.Combine(library, subfolder, filename), so the same filename in two
        /// libraries or subfolders gets separate entries; every clip stored here is destroyed by
        /// Reset.
        /// </summary>
        protected Dictionary<string, AudioClip> audioClipCollection = new Dictionary<string, AudioClip>();

        protected const AudioType DefaultAudioType = AudioType.OGGVORBIS;


        public async UniTask<IEnumerable<AudioClip>> GetUncachedAudioClipsForPlayableEntry(IPlayableEntry playableEntry)
        {
            var subfolder = GetSubFolderByType(playableEntry);

            if (playableEntry.AudioReferences == null)
            {
                return Enumerable.Empty<AudioClip>();
            }

            // Awaiting the sequence of UniTasks starts every load and waits for all of them; the
            // resulting clips keep the order of AudioReferences and may contain nulls for failed
            // or null references.
            return await playableEntry.AudioReferences.Select(audioReference => GetAudioclip(playableEntry.ContentLibraryId, subfolder, audioReference));
        }

        public async UniTask<IEnumerable<AudioClip>> GetAudioClipsForPlayableEntry(IPlayableEntry playableEntry)
        {
            var subfolder = GetSubFolderByType(playableEntry);

            if (playableEntry.AudioReferences == null)
            {
                return Enumerable.Empty<AudioClip>();
            }

            return await playableEntry.AudioReferences.Select(audioReference => GetCachedAudioclip(playableEntry.ContentLibraryId, subfolder, audioReference));
        }


        protected async UniTask<AudioClip> GetCachedAudioclip(string contentLibraryId, string subFolder, AudioReference audioReference)
        {
            string audioKey = Path.Combine(contentLibraryId, subFolder, audioReference.Filename);
            // A hit returns the same AudioClip instance that earlier callers received, so
            // destroying it anywhere affects all of them.
            if(audioClipCollection.TryGetValue(audioKey, out var clip))
            {
                return clip;
            }
            clip = await GetAudioclip(contentLibraryId, subFolder, audioReference);
            // A null result from a failed request is not stored, so a later call tries the
            // download again.
            if (clip != null)
            {
                audioClipCollection[audioKey] = clip;
            }
            return clip;
        }

        protected async UniTask<AudioClip> GetAudioclip(string contentLibraryId, string subFolder, AudioReference audioReference)
        {
            // A null reference produces a null entry in the caller's results rather than an
            // exception.
            if (audioReference == null)
                return null;
            var path = contentService.GetFullPath(contentLibraryId, Path.Combine(subFolder, audioReference.Filename)); //full path includes filename
            // The clip is always decoded as Ogg Vorbis, whatever extension the filename has.
            var request = UnityWebRequestMultimedia.GetAudioClip(new Uri(path), DefaultAudioType);

            try
            {
                await request.SendWebRequest().ToUniTask();
            }
            catch(Exception e)
            {
                Debug.LogError($"Error loading audio: {path}. Is it in the remote content?");
                // When sending throws, a silent clip named "empty" is returned instead of null:
                // 2000 samples, mono, at 1000 Hz, which is two seconds. Because it is non-null,
                // the cached path stores it.
                return AudioClip.Create("empty", 2000, 1, 1000, false);
            }
            
            // Connection and protocol errors are logged and give null, which the cached path does
            // not store.
            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log($"{request.error}, URL:{request.url}");
                return null;
            }
            else
            {
                return DownloadHandlerAudioClip.GetContent(request);
            }
        }

        protected string GetSubFolderByType(IPlayableEntry playableEntry)
        {
            switch (playableEntry)
            {
                case InstructionEntry _:
                    return "MinigameInstructions";
                case NumberEntry _:
                    return "Numbers";
                case WordEntry _:
                    // Word and letter entries get a subfolder only when their library id is
                    // "audio"; otherwise they fall through to the empty subfolder.
                    switch (playableEntry.ContentLibraryId)
                    {
                        case "audio":
                            return "Words";
                    }
                    break;
                case LetterSoundEntry letterSoundEntry:
                    switch (letterSoundEntry.ContentLibraryId)
                    {
                        case "audio":
                            return "Letters";
                    }
                    break;
                case CardEntry _:
                    return "Cards";
                case CharacterEntry _:
                    return "Character";
                default:
                    break;
            }
            
            // An empty subfolder is skipped by Path.Combine, so the file is looked up directly
            // under the library.
            return "";
        }

        public void SceneUnload()
        {
            // Reset finishes synchronously, so its returned task needs no awaiting here.
            Reset();  
        }

        public UniTask Reset()
        {
            foreach(var clip in audioClipCollection.Values)
            {
                // Passing true allows destroying asset objects too; any caller still holding one
                // of these clips is left with a destroyed object.
                UnityEngine.Object.DestroyImmediate(clip, true);
            }
            audioClipCollection.Clear();

            return UniTask.CompletedTask;
        }
    }
}
