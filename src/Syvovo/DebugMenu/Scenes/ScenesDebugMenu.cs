/*
 * Debug panel that builds one button per entry in a scenes config asset and loads that scene when
 * the button is clicked. A hidden template button is cloned into its own parent for each entry.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Syvovo.DebugMenu.Scenes
{
	/// <summary>
	/// Scenes debug menu
	/// </summary>
	public class ScenesDebugMenu : AbstractDebugMenuPanel
	{
		#region INSPECTOR PROPERTIES

		[Header("--- Scenes Menu Configuration ---")]
		[SerializeField]
		protected ScenesDebugConfig scenesConfig;

		[SerializeField]
		protected Button sceneButtonSource;

		#endregion

		/// <summary>
		/// List of generated scene buttons
		/// </summary>
		protected List<Button> sceneButtons;


		#region METHOD

		public override void Initialize()
		{
			InitializeSceneButtons();
		}

		protected void InitializeSceneButtons()
		{
			sceneButtons = new List<Button>();
			// The template is hidden so that only the clones appear in the list.
			sceneButtonSource.gameObject.SetActive(false);

			for (int i = 0; i < scenesConfig.ScenesDebugConfiguration.Count; i++)
			{
				var sceneConfig = scenesConfig.ScenesDebugConfiguration[i];
				var newButton = CreateSceneButton(sceneConfig.SceneID, sceneConfig.SceneTitle);
				sceneButtons.Add(newButton);

				// sceneConfig is declared inside the loop, so each lambda keeps its own entry's
				// ID.
				newButton.onClick.AddListener(() => { OnSceneButtonPressed(sceneConfig.SceneID); });
			}
		}

		protected Button CreateSceneButton(string sceneID, string sceneTitle)
		{
			Button newButton = Instantiate(sceneButtonSource, sceneButtonSource.transform.parent, false);
			var textCmp = newButton.GetComponentInChildren<Text>(true);
			// The label shows the title, with the ID on a second line. For example, title "Menu"
			// and ID "Main" give "Menu\n(Main)".
			textCmp.text = $"{sceneTitle}\n({sceneID})";
			textCmp.gameObject.name = sceneTitle;

			newButton.gameObject.SetActive(true);

			return newButton;
		}

		protected void OnSceneButtonPressed(string sceneID)
		{
			// Single mode unloads the currently loaded scenes and replaces them with the one
			// selected.
			SceneManager.LoadScene(sceneID, LoadSceneMode.Single);
		}
		#endregion
	}
}
