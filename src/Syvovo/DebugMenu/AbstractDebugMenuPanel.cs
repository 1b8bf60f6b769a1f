using UnityEngine;
using UnityEngine.UI;

using Zenject;

namespace Syvovo.DebugMenu
{
	/// <summary>
	/// Base debug menu panel
	/// </summary>
	public abstract class AbstractDebugMenuPanel : MonoBehaviour
	{
		/// <summary>
		/// Name of the debug menu
		/// </summary>
		public string MenuName;

		/// <summary>
		/// DebugMenuManager.AddDebugPanel calls this after reparenting the panel and before hiding
		/// it.
		/// </summary>
		public abstract void Initialize();

		/// <summary>
		/// Shows or hides the debug menu
		/// </summary>
		public virtual void Toogle(bool isActive)
		{
			// The manager shows and hides panels only through this call. Overrides still need to
			// change the active state.
			gameObject.SetActive(isActive);
		}

		#region INSPECTOR PROPERTIES

		[Header("---Selected Colors ---")]
		public ColorBlock ButtonSelectedColors = ColorBlock.defaultColorBlock;

		[Header("--- Unselected Colors ---")]
		public ColorBlock ButtonUnselectedColors = ColorBlock.defaultColorBlock;

		#endregion

		/// <summary>
		/// Factory class for instantiating debug menu panels
		/// </summary>
		public class Factory : PlaceholderFactory<Object, AbstractDebugMenuPanel> { }
	}
}
