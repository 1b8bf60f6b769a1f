using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

using Syvovo.Events;
using Syvovo.Demo;

namespace Syvovo.DebugMenu
{
	/// <summary>
	/// Manages and configure debug menu panels
	/// </summary>
    public class DebugMenuManager : MonoBehaviour
    {
		/// <summary>
		/// Getter to know if the menu is currently active
		/// </summary>
		public bool IsActive { get; private set; }

		/// <summary>
		/// Getter to know if the menu is expanded
		/// </summary>
		public bool IsExpand { get; private set; }

		#region INSPECTOR PROPERTIES

		/// <summary>
		/// Debug panels to be displayed
		/// </summary>
		[SerializeField]
		protected List<AbstractDebugMenuPanel> availableDebugPanels;

		/// <summary>
		/// Parent of the debug menu panels
		/// </summary>
		[SerializeField]
		protected RectTransform debugPanelParent;

		/// <summary>
		/// Prefab of the debug menu button
		/// </summary>
		[SerializeField]
		protected DebugMenuSelectionButton panelSelectionButtonSource;

		/// <summary>
		/// The overlay canvas with debug menu
		/// </summary>
		[SerializeField]
		protected GameObject overlayCanvas;

		/// <summary>
		/// Animator for the debug menu panel
		/// </summary>
		[SerializeField]
		protected DebugMenuSelectionAnimator panelSelectionAnimator;

		/// <summary>
		/// Collapses the debug menu
		/// </summary>
		[SerializeField]
		protected Button debugMenuCollapseButton;

		/// <summary>
		/// Closes the debug menu for displaying the game
		/// </summary>
		[SerializeField]
		protected Button closeDebugMenuButton;

		#endregion

		/// <summary>
		/// Current menu opened
		/// </summary>
		private AbstractDebugMenuPanel currentMenu;

		/// <summary>
		/// Map of instantiated buttons
		/// </summary>
		private Dictionary<AbstractDebugMenuPanel, DebugMenuSelectionButton> instantiatedButtons;

		#region INJECTION

		[Inject]
		private IEventDispatcher eventDispatcher;

		[Inject]
		private AbstractDebugMenuPanel.Factory panelFactory;

		/// <summary>
		/// Demo mode setting, to activate debug menu
		/// </summary>
		[Inject]
		private DemoMode demoMode;

		#endregion

		#region MEHODS

		protected void Awake()
		{
			instantiatedButtons = new Dictionary<AbstractDebugMenuPanel, DebugMenuSelectionButton>();

			currentMenu = null;
			// Set to true first so the call below gets past its same-value guard and really hides
			// the overlay.
			IsActive = true;
			IsExpand = false;

			panelSelectionAnimator.Initialize();
			// The source button is only a template that is cloned per panel, so it stays hidden.
			panelSelectionButtonSource.gameObject.SetActive(false);

			SetDebugMenuActive(false);
		}

		protected void Start()
		{
			//Instantiate prebooked menus
			for (int i = 0; i < availableDebugPanels.Count; i++)
			{
				// Panels are created through the factory so that each one gets its injected
				// fields.
				var instance = InstantiateDebugPanel(availableDebugPanels[i]);
				AddDebugPanel(instance);
			}

			AddEventListeners();

			//Enables the debug panel in the editor if demo mode is active
			if (Application.isEditor && demoMode.IsDemo)
				SetDebugMenuActive(true);
		}

		/// <summary>
		/// Adds listeners to local and global events
		/// </summary>
		protected void AddEventListeners()
		{
			eventDispatcher.AddEventListener<SetDebugMenuActiveEvent>(OnDebugMenuToggle);
			debugMenuCollapseButton.onClick.AddListener(OnToggleCollapseDebugMenu);
			closeDebugMenuButton.onClick.AddListener(OnCloseDebugMenuPressed);
		}

		/// <summary>
		/// Removes listeners to local and global events
		/// </summary>
		protected void RemoveEventListeners()
		{
			eventDispatcher.RemoveEventListener<SetDebugMenuActiveEvent>(OnDebugMenuToggle);
		}

		protected void OnCloseCurrentMenu(AbstractEvent evt)
		{
			HideCurrentPanel();
		}

		protected void OnDebugButtonClicked(AbstractDebugMenuPanel menu)
		{
			//The panel is YET the current one, hide it
			if (currentMenu == menu)
			{
				// Clicking the tab of the panel that is already open closes it instead of
				// reopening it.
				HideCurrentPanel();
				return;
			}

			OpenPanel(menu);
		}

		/// <summary>
		/// Toggles the debug menu for easiest testing
		/// </summary>
		protected void OnDebugMenuToggle(AbstractEvent evt)
		{
			// Cast returns null for any other event type. This listener is only registered for
			// SetDebugMenuActiveEvent.
			var casted = evt.Cast<SetDebugMenuActiveEvent>();
			SetDebugMenuActive(casted.IsActive);
		}

		/// <summary>
		/// Toggles the debug menu between small and expanded versions
		/// </summary>
		protected void OnToggleCollapseDebugMenu()
		{
			ExpandDebugMenu(!IsExpand);
		}

		/// <summary>
		/// Closes the debug menu when the user presses the close debug button 
		/// on the selection panel
		/// </summary>
		protected void OnCloseDebugMenuPressed()
		{
			SetDebugMenuActive(false);
		}

		/// <summary>
		/// Adds a debug panel to the manager
		/// </summary>
		public void AddDebugPanel(AbstractDebugMenuPanel menu)
		{
			//Move to parent
			menu.transform.SetParent(debugPanelParent, false);
			// Initialize runs while the panel is still active. The panel is then hidden until its
			// tab is pressed.
			menu.Initialize();
			menu.gameObject.SetActive(false);

			//Instantiate the tab button
			var newButton = Instantiate(panelSelectionButtonSource, panelSelectionButtonSource.transform.parent);
			// The clone comes from the hidden template, so it has to be switched on.
			newButton.gameObject.SetActive(true);
			newButton.Initialize(menu.MenuName, menu.ButtonUnselectedColors, menu.ButtonSelectedColors);
			// Dictionary.Add throws if the same panel is added twice.
			instantiatedButtons.Add(menu, newButton);

			// The lambda captures this panel, so each tab opens its own panel.
			newButton.Button.onClick.AddListener(() => { OnDebugButtonClicked(menu); });
		}

		/// <summary>
		/// Removes a debug menu panel from the available scripts
		/// </summary>
		public void RemoveDebugPanel(AbstractDebugMenuPanel menu, bool destroyMenu)
		{
			// Hide first, while the panel's button is still in the map where HideCurrentPanel
			// looks it up.
			if (currentMenu == menu)
				HideCurrentPanel();

			// Throws KeyNotFoundException for a panel that was never added.
			var button = instantiatedButtons[menu];
			instantiatedButtons.Remove(menu);
			Destroy(button.gameObject);
			// With destroyMenu false, the panel object survives and stays with the caller.
			if (destroyMenu) Destroy(menu.gameObject);
		}

		/// <summary>
		/// Sets if the debug menu is active
		/// </summary>
		public void SetDebugMenuActive(bool active)
		{
			// Repeated calls with the same state do nothing.
			if (active == IsActive)
				return;

			if (!active)
			{
				// Closing also closes any open panel and snaps the selection strip back to hidden,
				// so the next open starts collapsed.
				HideCurrentPanel();
				IsExpand = false;
				panelSelectionAnimator.Reset();
			}

			IsActive = active;
			overlayCanvas.SetActive(active);

			// The strip object is switched on in both cases. Whether it is visible depends on the
			// animator's position.
			panelSelectionAnimator.gameObject.SetActive(true);
		}

		/// <summary>
		/// Expands or collapses the debug menu
		/// </summary>
		public void ExpandDebugMenu(bool isExpand)
		{
			if (isExpand == IsExpand)
				return;

			if (isExpand)
			{
				panelSelectionAnimator.ShowAnimated();
			}
			else
			{
				panelSelectionAnimator.HideAnimated();
				// Collapsing also closes the open panel.
				HideCurrentPanel();
			}

			IsExpand = isExpand;
		}

		protected AbstractDebugMenuPanel InstantiateDebugPanel(AbstractDebugMenuPanel debugMenuPrefab)
		{
			return panelFactory.Create(debugMenuPrefab);
		}

		/// <summary>
		/// Opens a debug menu panel
		/// </summary>
		protected void OpenPanel(AbstractDebugMenuPanel menu)
		{
			// The previous panel closes first, so only one panel and one selected tab exist at a
			// time.
			HideCurrentPanel();

			currentMenu = menu;
			menu.Toogle(true);

			instantiatedButtons[menu].SetSelected(true);
		}

		/// <summary>
		/// Hides the current panel
		/// </summary>
		protected void HideCurrentPanel()
		{
			// Does nothing when no panel is open, so callers need not check.
			if (currentMenu == null)
				return;

			currentMenu.Toogle(false);
			instantiatedButtons[currentMenu].SetSelected(false);
			currentMenu = null;
		}

		#endregion
	}

	/// <summary>
	/// Event for to show/hide the debug menu
	/// </summary>
	public class SetDebugMenuActiveEvent : AbstractEvent
	{
		/// <summary>
		/// True, if the debug menu has to appear on the screen
		/// </summary>
		public bool IsActive { get; private set; }

		/// <summary>
		/// Constructor for this event
		/// </summary>
		public SetDebugMenuActiveEvent(bool isActive)
		{
			IsActive = isActive;
		}
	}
}
