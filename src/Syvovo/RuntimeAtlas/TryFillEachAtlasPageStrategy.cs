/*
 * Assigns each texture to the earliest page whose current textures plus the new one still fit.
 * Pages are tested in creation order, and a new page starts only when none fits. Empty input
 * yields a single empty page-0.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Syvovo.RuntimeAtlas
{
	public class TryFillEachAtlasPageStrategy : IAtlasLayoutStrategy
	{
		public virtual IEnumerable<AtlasManifest> GenerateAtlasPagesManifests(IEnumerable<Texture2D> textures, int atlasSize, int atlasPadding)
		{
			var atlasPages = new List<AtlasManifest>();
			var atlasCounter = 0;

			AtlasManifest newPage()
			{
				var newPage =  new AtlasManifest
				{
					id = string.Format("page-{0}", atlasCounter)
				};
				atlasPages.Add(newPage);
				atlasCounter++;
				return newPage;
			}

			newPage();

			foreach(var texture in textures)
			{
				var atlasPage = atlasPages.FirstOrDefault(p => AtlasUtil.TryGenerateAtlasLayout(p.textures.Concat(new[] { texture }).Select(t => new Vector2(t.width, t.height)).ToArray(),
																						atlasPadding,
																						atlasSize,
																						out var atlasLayout));
				// A new page is opened even for a texture too large to fit alone.
				if(atlasPage == null)
				{
					atlasPage = newPage();
				}
				atlasPage.textures.Add(texture);
			}

			return atlasPages;
		}
	}
}
