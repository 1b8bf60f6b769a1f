/*
 * Loads a Texture2D through TextureContentLoader and wraps it in a sprite that covers the whole
 * texture, with its pivot at the centre.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MelvoRio.CantWaitToLearn.Content
{
    public class SpriteContentLoader : IMediaContentLoader<Sprite>
    {
        private TextureContentLoader textureLoader;

        public SpriteContentLoader()
        {
            textureLoader = new TextureContentLoader();
        }

        public async UniTask<bool> HasContent(string path)
        {
            return await textureLoader.HasContent(path);
        }

        /// <summary>
        /// No cache is kept here, so each call creates a new texture and a new sprite.
        /// </summary>
        public async UniTask<Sprite> LoadContent(string path)
        {
            Texture2D texture = await textureLoader.LoadContent(path);
            return CreateSpriteFromTexture(texture);
        }

        // Create a sprite based on a texture
        public static Sprite CreateSpriteFromTexture(Texture2D texture)
        {
            // A null texture gives a zero-sized rectangle.
            int height = texture != null ? texture.height : 0;
            int width = texture != null ? texture.width : 0;

            // For example, a 256×128 texture gives Rect(0, 0, 256, 128) with pivot (0.5, 0.5).
            return Sprite.Create(
                texture,
                new Rect(0, 0, width, height),
                new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// The inner texture loader is not reset here.
        /// </summary>
        public UniTask Reset()
        {
            return UniTask.CompletedTask;
        }
    }
}
