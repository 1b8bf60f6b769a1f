/*
 * One on-screen key of a KeyboardView. A click reports this key to the keyboard, an excluded
 * character disables the key and blanks its label, and shift toggles redraw its character in upper
 * or lower case.
 */
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad {
	public class KeyButton : MonoBehaviour {
		public char Character => character;

		[SerializeField] private char character;
		[SerializeField] private KeyboardView keyboard;
		[SerializeField] private Button button;
		[SerializeField] private TMP_Text characterText;

		private void Awake() {
			RenderCharacter();
			button.OnClickAsObservable().Subscribe(_ => keyboard.PressedKey(this)).AddTo(this);
			keyboard.ExcludedCharsRx.Subscribe(excludedChars => {
				if (excludedChars.Contains(character)) {
					button.interactable = false;
					characterText.text = "";
				}
			}).AddTo(this);
			keyboard.ShiftKeyToggledRx.Subscribe(shiftActive => {
				// The stored character itself changes case, so Character returns what is shown
				// when PressedKey reads it.
				character = shiftActive ? char.ToUpper(character) : char.ToLower(character);
				RenderCharacter();
			});
		}

		private void RenderCharacter() {
			characterText.text = character.ToString();
		}
	}
}
