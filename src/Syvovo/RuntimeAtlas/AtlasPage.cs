/*
 * Holds one packed atlas: the texture, the sprites cut from it and their normalized rects; Destroy
 * frees only the texture.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Syvovo.RuntimeAtlas
{
	public class AtlasPage
	{
		public string id;
		public Texture2D atlasTexture;
		public List<Sprite> sprites = new List<Sprite>();
		public List<Rect> spriteRects = new List<Rect>();

		public void Destroy()
		{
			GameObject.Destroy(atlasTexture);
		}
	}
}
