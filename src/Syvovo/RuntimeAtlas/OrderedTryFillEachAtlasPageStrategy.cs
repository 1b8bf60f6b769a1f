/*
 * Sorts textures by pixel area, largest first, before first-fit packing; a 64x64 texture (4096)
 * thus goes before a 100x10 one (1000).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Syvovo.RuntimeAtlas
{
	public class OrderedTryFillEachAtlasPageStrategy : TryFillEachAtlasPageStrategy
	{
		public override IEnumerable<AtlasManifest> GenerateAtlasPagesManifests(IEnumerable<Texture2D> textures, int atlasSize, int atlasPadding)
		{
			textures = textures.OrderByDescending(t => t.width * t.height).ToList();
			return base.GenerateAtlasPagesManifests(textures, atlasSize, atlasPadding);
		}
	}
}
