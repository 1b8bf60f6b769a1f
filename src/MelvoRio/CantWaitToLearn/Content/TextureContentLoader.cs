/*
 * Checks for and loads textures at a path by sending a texture request through UnityWebRequest and
 * awaiting it with UniTask. HasContent and LoadContent each send their own request, and only a 404
 * reply is turned into a plain false or null result.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace MelvoRio.CantWaitToLearn.Content
{
    /// <summary>
    /// Loads textures through UnityWebRequest; paths must form a valid absolute Uri, such as a
    /// file path.
    /// </summary>
    public class TextureContentLoader : IMediaContentLoader<Texture2D>
    {
        /// <summary>
        /// A 404 reply yields false; any other failed request is not caught here, so its exception
        /// reaches the caller.
        /// </summary>
        public async UniTask<bool> HasContent(string path)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(new Uri(path));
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

        public async UniTask<Texture2D> LoadContent(string path)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(new Uri(path));
            try
            {
                await request.SendWebRequest().ToUniTask();
            }
            catch (UnityWebRequestException e) when (e.ResponseCode == 404)
            {
                // A missing file is logged and returned as null rather than thrown, so callers
                // must check for null.
                Debug.LogError($"[{GetType().Name}] Error getting image - web request failed. Url: '{e.UnityWebRequest.url}'. Error message: '{e.Message}'. Response Code: '{e.ResponseCode}'. Response Text: '{e.Text}'");

                return null;
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[{GetType().Name}] Error getting image. Result: {request.result};  Error: '{request.error}'; URL: '{request.url}'");
                return null;
            }

            return DownloadHandlerTexture.GetContent(request);
        }

        /// <summary>
        /// Holds no state, so there is nothing to clear.
        /// </summary>
        public UniTask Reset()
        {
            return UniTask.CompletedTask;
        }
    }
}
