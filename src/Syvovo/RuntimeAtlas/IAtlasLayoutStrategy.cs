using System.Collections.Generic;
using UnityEngine;


namespace Syvovo.RuntimeAtlas
{
	/// <summary>
	/// Interface for classes that implement atlas layout strategy.
	/// </summary>
	public interface IAtlasLayoutStrategy
	{
		/// <summary>
		/// Returns a sequence of page manifests, so one call can span several pages.
		/// </summary>
		IEnumerable<AtlasManifest> GenerateAtlasPagesManifests(IEnumerable<Texture2D> textures, int atlasSize, int atlasPadding);
	}
}
