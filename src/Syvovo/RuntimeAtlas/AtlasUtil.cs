/*
 * Checks whether a set of sizes fits one square atlas using Unity's GenerateAtlas; a layout whose
 * rects are all zero-sized also counts as not fitting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Syvovo.RuntimeAtlas
{
	public static class AtlasUtil
	{
		public static bool TryGenerateAtlasLayout(Vector2[] sizes, int padding, int atlasSize, out List<Rect> resultRects)
		{
			resultRects = new List<Rect>();
			var success = Texture2D.GenerateAtlas(sizes, padding, atlasSize, resultRects);
			return success ? !resultRects.All(r => r.size == Vector2.zero) : false;
		}
	}
}
