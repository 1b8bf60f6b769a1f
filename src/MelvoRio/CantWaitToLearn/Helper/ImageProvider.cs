/*
 * Loads images from the content service's images folder through UnityWebRequestTexture, copies
 * each into a 16-bit ARGB4444 texture and wraps it in a Sprite. Every sprite created this way is
 * recorded in unmanagedSprites, and ClearUnmanagedTextures or Dispose destroys their textures.
 * GetImage logs failures and returns null; GetImageIfExists returns null without logging when the
 * request throws.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Content;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Helper
{
    public class ImageProvider : IDisposable
    {
        /// <summary>
        /// Filled only by ExtractTextureFromDownloadHandlerTexture. A caller that keeps a sprite
        /// after ClearUnmanagedTextures holds one whose texture has been destroyed.
        /// </summary>
        public List<Sprite> unmanagedSprites = new List<Sprite>();

        [Inject] protected PersistentContentService contentService;

        /// <summary>
        /// Builds a reference from the bare name with a .png extension and uses the name as the
        /// texture name.
        /// </summary>
        private async UniTask<Sprite> GetPNGImageByName(string imageName)
        {
            var imageReference = new ImageReference
            {
                hash = imageName,
                ext = ".png"
            };

            return  await GetImage(imageReference, imageName);
        }

        /// <summary>
        /// Get Sprite by imageReference.
        /// </summary>
        /// <param name="imageReference">An image reference for the image we want to load.</param>
        /// <param name="textureName">The name given to the loaded texture.</param>
        /// <returns></returns>
        protected async UniTask<Sprite> GetSprite(ImageReference imageReference, string textureName = null)
        {
            return  await GetImage(imageReference, textureName);
        }

        /// <summary>
        /// Get Sprite by local image filename.
        /// </summary>
        /// <param name="fileName">The filename of the image we want to load.</param>
        /// <param name="textureName">The name given to the loaded texture.</param>
        /// <returns></returns>
        protected async UniTask<Sprite> GetSprite(string fileName, string textureName)
        {
            return   await GetImageIfExists(fileName, textureName);
        }

        private int GetNextPowerOfTwo(int number)
        {
            // Rounds up to a power of two; for example, 300 has a log2 of about 8.23, whose
            // ceiling is 9, giving 512.
            int power = (int)Math.Ceiling(Math.Log(number, 2));
            return (int)Math.Pow(2, power);
        }

        /// <summary>
        /// Get a PNG Sprite by name.
        /// </summary>
        /// <param name="imageName">The image name (sans extension) of the image we want to get from contentService.</param>
        /// <returns></returns>
        [Obsolete("This method assumes a specific extension for the sprite - please find a better way to load your image by name, like GetImage if you have an ImageReference for it.")]
        public async virtual UniTask<Sprite> GetSpriteByName(string imageName)
        {
            return  await GetPNGImageByName(imageName);
        }

        protected async UniTask<Sprite> GetImage(ImageReference imageReference, string textureName)
        {
            // The full path is turned into a Uri so that the local file can be read through a web
            // request.
            var filePath = contentService.GetFullPath("images", imageReference.Filename);
            var request = UnityWebRequestTexture.GetTexture(new Uri(filePath));

            try
            {
                // With UniTask, awaiting a request that ends in an error throws
                // UnityWebRequestException, which is caught below.
                await request.SendWebRequest();
            }
            catch (UnityWebRequestException e)
            {
                Debug.LogError($"[{GetType().Name}] Error getting image - web request failed. Url: '{e.UnityWebRequest.url}'. Error message: '{e.Message}'. Response Code: '{e.ResponseCode}'. Response Text: '{e.Text}'");
                return null;
            }

            // Failed loads yield null, so callers must handle a missing sprite.
            if (request.result == UnityWebRequest.Result.ProtocolError || request.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.LogError($"[{GetType().Name}] Error getting image. Result: {request.result};  Error: '{request.error}'; URL: '{request.url}'");
                return null;
            }

            var result = ExtractTextureFromDownloadHandlerTexture((DownloadHandlerTexture)request.downloadHandler);

            // Names the copied texture, not the downloaded one, which has already been destroyed.
            result.texture.name = textureName;

            return result;
        }

        public async UniTask<Sprite> GetImageIfExists(string fileName, string textureName)
        {
            var filePath = contentService.GetFullPath("images", fileName);
            var request = UnityWebRequestTexture.GetTexture(new Uri(filePath));

            try
            {
                await request.SendWebRequest();
            }
            catch (UnityWebRequestException)
            {
                // A thrown request error is swallowed without logging, which suits files that may
                // be absent.
                return null;
            }

            if (request.result == UnityWebRequest.Result.ProtocolError || request.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.LogError($"[{GetType().Name}] Error getting image. Result: {request.result};  Error: '{request.error}'; URL: '{request.url}'");
                return null;
            }
            var result = ExtractTextureFromDownloadHandlerTexture((DownloadHandlerTexture)request.downloadHandler);
           
            result.texture.name = textureName;
            
            return result;
        }

        public void ClearUnmanagedTextures()
        {
            foreach (Sprite sprite in unmanagedSprites)
            {
                // Skips entries that are null or already destroyed, since Unity's equality check
                // treats destroyed objects as null.
                if (sprite != null && sprite.texture != null)
                {
                    UnityEngine.Object.Destroy(sprite.texture);
                }
            }
            unmanagedSprites.Clear();
        }

        public void Dispose()
        {
            ClearUnmanagedTextures();
        }

        private Sprite ExtractTextureFromDownloadHandlerTexture(DownloadHandlerTexture downloadHandlerTexture)
        {
            var texture = downloadHandlerTexture.texture;
            // ARGB4444 stores 16 bits per pixel, half of a 32-bit texture, at 4 bits per channel;
            // there are no mipmaps, and Clamp stops edge pixels from wrapping.
            var newTexture = new Texture2D(texture.width, texture.height, TextureFormat.ARGB4444, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            newTexture.SetPixels32(0, 0, texture.width, texture.height, texture.GetPixels32());
            // Apply uploads to the GPU and, with makeNoLongerReadable set to true, frees the
            // CPU-side pixel copy, so the pixels cannot be read back afterwards.
            newTexture.Apply(false, true);
            // The downloaded texture is no longer needed once its pixels have been copied.
            UnityEngine.Object.Destroy(texture);

            var rect = new Rect(0, 0, newTexture.width, newTexture.height);
            // Centre pivot, 100 pixels per unit, full-rect mesh and no border.
            var sprite = Sprite.Create(newTexture, rect, new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, Vector4.zero, false);
            unmanagedSprites.Add(sprite);
            return sprite;
        }
    }
}
