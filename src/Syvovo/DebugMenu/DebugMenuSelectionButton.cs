using UnityEngine;
using UnityEngine.UI;

namespace Syvovo.DebugMenu
{
	/// <summary>
	/// Debug Menu Selection Button is the button used to select debug menu panels
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class DebugMenuSelectionButton : MonoBehaviour
	{
		/// <summary>
		/// The button component
		/// </summary>
		public Button Button { get; private set; }

		public Text ButtonNameText;

		/// <summary>
		/// Colors to use when the button is unselected
		/// </summary>
		private ColorBlock _unselectedColors;

		/// <summary>
		/// Colors to use when the button is selected
		/// </summary>
		private ColorBlock _selectedColors;

		public void Initialize(string menuName, ColorBlock unselectedColors, ColorBlock selectedColors)
		{
			_unselectedColors = unselectedColors;
			_selectedColors = selectedColors;

			// Button stays null until this line, so SetSelected must not be called before
			// Initialize.
			Button = GetComponent<Button>();
			ButtonNameText.text = menuName;
			SetSelected(false);
		}

		public void SetSelected(bool isSelected)
		{
			// ColorBlock is a struct, so the stored copies are not linked to the panel's fields.
			Button.colors = isSelected ? _selectedColors : _unselectedColors;
		}
	}
}
