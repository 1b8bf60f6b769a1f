/*
 * An empty MonoBehaviour with no fields or behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Syvovo.RuntimeAtlas.Sample
{
	public class AtlasGeneratorSample : MonoBehaviour
	{

	}
}
