using System.Collections.Generic;
using UnityEngine;

using Sirenix.OdinInspector;

namespace Syvovo.DebugMenu.Scenes
{
	/// <summary>
	/// Configuration for displaying available scenes
	/// </summary>
	[CreateAssetMenu(menuName = "Syvovo/Debug Menu/Scenes Debug Config", fileName = "ScenesDebugConfig")]
	public class ScenesDebugConfig : ScriptableObject
	{
		public List<SceneConfig> ScenesDebugConfiguration;

		[System.Serializable]
		public class SceneConfig
		{
			/// <summary>
			/// SceneID goes to SceneManager.LoadScene, so it must name a scene in the build
			/// settings.
			/// </summary>
			[ValueDropdown(nameof(GetBuildScenes))]
			public string SceneID;

			/// <summary>
			/// Shown above the ID on the scene button.
			/// </summary>
			public string SceneTitle;

			/// <summary>
			/// Gets the scene options for the dropdown
			/// </summary>
			protected static ValueDropdownList<string> GetBuildScenes()
			{
				return new ValueDropdownList<string>();
			}
		}
	}
}
