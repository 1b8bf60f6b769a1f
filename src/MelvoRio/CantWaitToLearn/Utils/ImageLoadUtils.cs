using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class ImageLoadUtils
    {
        private static List<Texture2D> textures = new List<Texture2D>();

        /// <summary>
        /// The target stays disabled until the image has loaded; after an error it stays disabled.
        /// </summary>
        public static Davinci GetLoadImage(string path, Image target)
        {
            bool enableLogs = PlayerPrefsUtils.GetBool(PlayerPrefBools.EnableDavinciLogs, false);

            // We first disable it so the default image transparant does not show when loading the new image
            target.enabled = false;

            return Davinci.get()
                .load(path)
                .into(target)
                .setFadeTime(0) // we set the fading time to 0 else divinci will mess with our alpha setting
                .setCached(true)
                .setEnableLog(enableLogs)
                .withErrorAction(error =>
                {
                    Debug.LogError(
                        "[ImageLoadUtils] Could not load image at path '" + path + "' into '" + target.name +
                        "'. Error: '" + error + "'");
                })
                .withLoadedAction(() =>
                {
                    target.enabled = true;
                    // Loaded textures are tracked so ClearUnmanagedTextures can destroy them
                    // later.
                    textures.Add(target.sprite.texture);
                });
        }

        public static void ClearImagesCache()
        {
            ClearUnmanagedTextures();
            Davinci.ClearAllCachedFiles();
        }

        /// <summary>
        /// Destroys every texture loaded so far, including ones still shown by an Image.
        /// </summary>
        public static void ClearUnmanagedTextures()
        {
            foreach (Texture2D texture in textures)
            {
                Object.Destroy(texture);
            }

            textures.Clear();
        }
    }
}
