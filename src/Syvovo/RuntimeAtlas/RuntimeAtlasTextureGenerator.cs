/*
 * Turns page manifests into real atlas textures and sprites. For each manifest it packs the listed
 * textures with PackTextures, which returns one normalized rect per texture in input order. It
 * then cuts a centered sprite named after each source texture. Pages are built lazily as the
 * result is enumerated.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Syvovo.RuntimeAtlas
{
	public class RuntimeAtlasTextureGenerator
	{
		public int AtlasSize { get; }
		public int AtlasPadding { get; }

		public RuntimeAtlasTextureGenerator(int maxAtlasSize, int atlasPadding)
		{
			AtlasSize = maxAtlasSize;
			AtlasPadding = atlasPadding;
		}

		public IEnumerable<AtlasPage> PackAtlasPages(IEnumerable<AtlasManifest> atlasManifests)
		{
			return atlasManifests.Select(manifest =>
			{
				var atlasTexture = new Texture2D(AtlasSize, AtlasSize)
				{
					name = manifest.id
				};

				//calc layout
				var textureToUvRect = atlasTexture.PackTextures(manifest.textures.ToArray(), AtlasPadding, AtlasSize, true).ToList();
				var sprites = manifest.textures.Select((texture, index) =>
				{
					var spr = CreateSpriteFromAtlasTexture(atlasTexture, textureToUvRect[index]);
					spr.name = texture.name;

					return spr;
				}).ToList();

				return new AtlasPage
				{
					id = manifest.id,
					atlasTexture = atlasTexture,
					spriteRects = textureToUvRect,
					sprites = sprites
				};
			});
		}

		private Sprite CreateSpriteFromAtlasTexture(Texture2D atlasTexture, Rect spriteUvRect)
		{
			// PackTextures may shrink the atlas, so each normalized rect is scaled by the final
			// size: x 0.5 and width 0.25 in a 1024-pixel atlas give x 512 and width 256.
			var spriteUvRectInPixel = new Rect(
				spriteUvRect.x * atlasTexture.width,
				spriteUvRect.y * atlasTexture.height,
				spriteUvRect.width * atlasTexture.width,
				spriteUvRect.height * atlasTexture.height);

			return Sprite.Create(atlasTexture, spriteUvRectInPixel, new Vector2(.5f, .5f),
				100, 0, SpriteMeshType.FullRect, Vector4.zero, false);
		}
	}
}
