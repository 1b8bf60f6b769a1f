/*
 * Splits textures into page manifests in input order, filling only the newest page. When adding a
 * texture would overflow that page, a new page starts, and earlier pages are never revisited.
 * Pages are named page-0, page-1 and so on, and empty input still yields one empty page.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Syvovo.RuntimeAtlas
{
	public class DumbAtlasPageStrategy : IAtlasLayoutStrategy
	{
		public IEnumerable<AtlasManifest> GenerateAtlasPagesManifests(IEnumerable<Texture2D> textures, int atlasSize, int atlasPadding)
		{
			var atlasCounter = 0;
			var atlasPages = new List<AtlasManifest>();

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

			var currentAtlasPage = newPage();

			foreach(var texture in textures)
			{
				var atlasLayout = new List<Rect>();
				if(!AtlasUtil.TryGenerateAtlasLayout(currentAtlasPage.textures.Concat(new[] {texture}).Select(t => new Vector2(t.width, t.height)).ToArray(),
													atlasPadding,
													atlasSize,
													out atlasLayout))
				{
					// A texture too large to fit even alone still lands on a fresh page of its
					// own.
					currentAtlasPage = newPage();
				}

				currentAtlasPage.textures.Add(texture);
			}

			return atlasPages;
		}
	}
}
