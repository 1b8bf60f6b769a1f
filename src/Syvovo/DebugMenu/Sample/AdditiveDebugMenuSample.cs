/*
 * Sample that adds and removes one extra debug panel at runtime through two buttons. It creates
 * the panel with the injected container and registers and unregisters it with the injected
 * manager.
 */
using UnityEngine;
using UnityEngine.UI;

using Zenject;

namespace Syvovo.DebugMenu.Sample
{
	/// <summary>
	/// For presenting Zenject and debug panel features
	/// </summary>
	public class AdditiveDebugMenuSample : MonoBehaviour
	{
		#region INSPECTOR PROPERTIES

		[SerializeField]
		protected AbstractDebugMenuPanel additiveDebugPanelPrefab;

		[SerializeField]
		protected Button addPanelButton;

		[SerializeField]
		protected Button removePanelButton;

		#endregion

		#region INJECTION

		[Inject]
		protected DiContainer container;

		[Inject]
		protected DebugMenuManager debugMenuManager;

		#endregion

		/// <summary>
		/// Additive debug menu panel
		/// </summary>
		protected AbstractDebugMenuPanel debugPanel;

		#region METHOD

		public void Start()
		{
			addPanelButton.interactable = true;
			// Only one of the two buttons is interactable at a time. This keeps debugPanel
			// pointing to the registered panel whenever remove can be pressed.
			removePanelButton.interactable = false;

			addPanelButton.onClick.AddListener(OnAddPanelPressed);
			removePanelButton.onClick.AddListener(OnRemovePanelPressed);
		}

		public void OnDestroy()
		{
			
		}

		protected void OnAddPanelPressed()
		{
			// Instantiating through the container fills the [Inject] fields on the new panel.
			debugPanel = container.InstantiatePrefabForComponent<AbstractDebugMenuPanel>(additiveDebugPanelPrefab);
			// The manager reparents the panel, initializes it and creates its tab button.
			debugMenuManager.AddDebugPanel(debugPanel);

			addPanelButton.interactable = false;
			removePanelButton.interactable = true;
		}

		protected void OnRemovePanelPressed()
		{
			// Passing true destroys the panel's GameObject as well as its tab button.
			debugMenuManager.RemoveDebugPanel(debugPanel, true);
			debugPanel = null;

			addPanelButton.interactable = true;
			removePanelButton.interactable = false;
		}

		#endregion
	}
}
