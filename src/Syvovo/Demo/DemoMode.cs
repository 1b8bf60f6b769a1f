using UnityEngine;

using Syvovo.Utils;

namespace Syvovo.Demo
{
	/// <summary>
	/// ScriptableObject that enables Demo Mode in the project
	/// </summary>
	public class DemoMode : ScriptableObject
	{
		public bool IsDemo;

		private const string DemoModeAssetPath = "Resources/DemoMode.asset";
		private const string DemoModeResourcesPath = "DemoMode";

		/// <summary>
		/// Get demo mode settings
		/// </summary>
		public static DemoMode GetDemoMode()
		{
			// The path is relative to any Resources folder and has no file extension.
			DemoMode settings = Resources.Load<DemoMode>(DemoModeResourcesPath);

			if (settings == null)
			{
				// If the asset is missing, this falls back to an unsaved in-memory instance with
				// demo mode off.
				settings = ScriptableObject.CreateInstance<DemoMode>();
				settings.IsDemo = false;
			}

			return settings;
		}

		public static string GetDemoModeAssetPath()
		{
			SyvovoLibHelper.EnsureSettingsInitialized();
			return SyvovoLibHelper.ResolveLocalSettingsPath(DemoModeAssetPath);
		}
	}
}
