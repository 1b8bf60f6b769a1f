using UnityEngine;

namespace MelvoRio.CantWaitToLearn.BuildVersion
{
	/// <summary>
	/// The number of the build, written by the build machine into the BuildVersion text asset;
	/// 0 when the asset is absent or holds no number.
	/// </summary>
	public class BuildVersionService
	{
		protected const string BuildVersionResourcesPath = "BuildVersion";

		public int GetBuildVersionNumber()
		{
			TextAsset resource = Resources.Load(BuildVersionResourcesPath) as TextAsset;
			return int.TryParse(resource?.text?.Trim(), out int buildVersionNumber) ? buildVersionNumber : 0;
		}
	}
}
