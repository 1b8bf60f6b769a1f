/*
 * Loads OGG Vorbis audio from a URI with UnityWebRequest. HasContent answers false only on a 404,
 * and LoadContent logs and returns null on a 404 or any other unsuccessful result.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace MelvoRio.CantWaitToLearn.Content
{
    public class AudioContentLoader : IMediaContentLoader<AudioClip>
    {
        /// <summary>
        /// Both requests decode with this format.
        /// </summary>
        public const AudioType DefaultAudioType = UnityEngine.AudioType.OGGVORBIS;

        /// <summary>
        /// Checks availability by downloading the whole clip. UnityWebRequestExceptions with any
        /// code other than 404 are not caught and propagate to the caller.
        /// </summary>
        public async UniTask<bool> HasContent(string path)
        {
            // new Uri requires an absolute URI or an absolute file path.
            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(new Uri(path), DefaultAudioType);
            try
            {
                await request.SendWebRequest().ToUniTask();
            }
            catch (UnityWebRequestException e) when (e.ResponseCode == 404)
            {
                return false;
            }

            return true;
        }

        public async UniTask<AudioClip> LoadContent(string path)
        {
            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(new Uri(path), DefaultAudioType);
            try
            {
                UnityWebRequest operation = await request.SendWebRequest().ToUniTask();
            }
            catch (UnityWebRequestException e) when (e.ResponseCode == 404)
            {
                Debug.LogError($"[{GetType().Name}] Error getting audio - web request failed. Url: '{e.UnityWebRequest.url}'. Error message: '{e.Message}'. Response Code: '{e.ResponseCode}'. Response Text: '{e.Text}'");

                return null;
            }

            // Covers unsuccessful results that arrive without a 404 exception.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[{GetType().Name}] Error getting image. Result: {request.result};  Error: '{request.error}'; URL: '{request.url}'");
                return null;
            }

            return DownloadHandlerAudioClip.GetContent(request);
        }

        /// <summary>
        /// No state is held here; caching and clip cleanup belong to AudioCachedContentLoader.
        /// </summary>
        public UniTask Reset()
        {
            return UniTask.CompletedTask;
        }
    }
}
