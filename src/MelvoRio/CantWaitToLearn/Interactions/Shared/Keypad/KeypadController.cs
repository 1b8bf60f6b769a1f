/*
 * Collects digits typed on the KeypadView into the EnteredNumberRx string. Submit is reported
 * through OnSubmitButton, either from the submit button or automatically once maxDigits digits are
 * in. SetOptions sets the digit limit, auto-submit, placement and optional arrow positions, and
 * shows the view. Start initialises the view before subscribing to it, and GetEnteredNumber turns
 * the text into an integer.
 */
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad {
	public class KeypadController : MonoBehaviour {
		public IReactiveProperty<string> EnteredNumberRx { get; } = new ReactiveProperty<string>();
		public ISubject<bool> OnSubmitButton = new Subject<bool>();

		[Inject] private KeypadView view;
		[Inject] private AudioController audioController;

		/// <summary>
		/// Applies until SetOptions supplies a limit.
		/// </summary>
		private int maxDigits = 5;
		private bool shouldAutoSubmit;
		private List<Vector3> arrowDigitPositions;

		public void SetOptions(int maxDigits, bool shouldAutoSubmit = false, Vector2? position = null, List<Vector3> arrowDigitPositions = null) {
			this.maxDigits = maxDigits;
			this.shouldAutoSubmit = shouldAutoSubmit;
			this.arrowDigitPositions = arrowDigitPositions;

			view.gameObject.SetActive(true);
			if (position.HasValue)
				view.PositionKeypadWithMargin(position.Value);
			if (arrowDigitPositions != null)
				view.SetArrowPosition(arrowDigitPositions[0]);

			view.ShowHideBackspaceAndSubmit(!shouldAutoSubmit);
		}

		public void SetActive(bool active) {
			view.gameObject.SetActive(active);
		}

		/// <summary>
		/// Example: "007" trims to "7" and returns 7, "000" trims to empty and returns 0, and an
		/// empty entry returns null.
		/// </summary>
		public int? GetEnteredNumber() {
			if (string.IsNullOrEmpty(EnteredNumberRx.Value))
				return null;

			if (EnteredNumberRx.Value.Length == 1)
				return int.Parse(EnteredNumberRx.Value);

			// remove leading zero:
			string entered = EnteredNumberRx.Value.TrimStart('0');
			if (entered.Length == 0)
				return 0;

			return int.Parse(entered);
		}

		public void PositionKeypad(Vector2 position) {
			view.PositionKeypad(position);
		}

		public void Clear() {
			EnteredNumberRx.Value = string.Empty;
		}

		private void Start() {
			view.Init();
			Subscribe();
		}

		private void Subscribe() {
			view.OnButtonPressRx.Subscribe(digit => HandleNumberInput(digit)).AddTo(this);
			if (view.BackspaceButton != null)
				view.BackspaceButton.OnPointerClickAsObservable().Subscribe(x => HandleBackspaceInput()).AddTo(this);
			if (view.SubmitButton != null)
				view.SubmitButton.OnPointerClickAsObservable().Subscribe(x => OnSubmitButton.OnNext(true)).AddTo(this);

			// The arrow tracks the next digit slot. With 3 positions and "12" entered it moves to
			// index 2, and longer entries stay clamped at the last index.
			EnteredNumberRx.Where(x => arrowDigitPositions != null).Subscribe(number => {
				var arrowPos = arrowDigitPositions[0];
				if(!string.IsNullOrEmpty(number)) {
					int clamped = Mathf.Min(number.Length, arrowDigitPositions.Count - 1);
					arrowPos = arrowDigitPositions[clamped];
                }
				view.SetArrowPosition(arrowPos);
			}).AddTo(this);
		}

		private void HandleNumberInput(int digit) {
			// Digits beyond maxDigits are dropped without a click sound.
			if ((string.IsNullOrEmpty(EnteredNumberRx.Value) ? 0 : EnteredNumberRx.Value.Length) >= maxDigits)
				return;

			// Appending an int to a string adds its decimal text, so digit 7 turns "12" into
			// "127".
			EnteredNumberRx.Value += digit;
			// Auto-submit fires only on the press that reaches exactly maxDigits.
			if (EnteredNumberRx.Value.Length == maxDigits && shouldAutoSubmit)
				OnSubmitButton.OnNext(true);

			if (audioController != null) {
				audioController.PlayOneShot(AudioIds.Click, 1.0f);
			}
		}

		private void HandleBackspaceInput() {
			if (string.IsNullOrEmpty(EnteredNumberRx.Value)) {
				return;
			}

			EnteredNumberRx.Value = EnteredNumberRx.Value.Remove(EnteredNumberRx.Value.Length - 1);
			if (audioController != null) {
				audioController.PlayOneShot(AudioIds.IncorrectFeedback, 1.0f);
			}
		}
	}
}
