/*
 * Plans one atlas page: its id and the textures assigned to it. ToObject reduces it to the id and
 * the texture names.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Syvovo.RuntimeAtlas
{
	public class AtlasManifest
	{
		public string id;
		public List<Texture2D> textures = new List<Texture2D>();

		public object ToObject()
		{
			return new
			{
				id = id,
				textures = textures.Select((t, index) => new { name = t.name }).ToArray()
			};
		}
	}
}
