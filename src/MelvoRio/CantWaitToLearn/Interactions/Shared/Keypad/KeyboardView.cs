/*
 * Turns the keyboard's buttons into streams. Key presses go out as characters, while shift,
 * backspace, spacebar and submit each have their own subject, and any of those four buttons may be
 * left unassigned. The keyboard holds the shift state and the excluded character list, and
 * KeyButton instances subscribe to both.
 */
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad {
	public class KeyboardView : MonoBehaviour {
		public ISubject<char> KeyPressedRx = new Subject<char>();
		public ISubject<bool> ShiftKeyToggledRx = new Subject<bool>();
		public ISubject<bool> BackspacePressedRx = new Subject<bool>();
		public ISubject<bool> SubmitPressedRx = new Subject<bool>();
		public ISubject<bool> SpacebarPressedRx = new Subject<bool>();
		public ISubject<List<char>> ExcludedCharsRx = new Subject<List<char>>();

		[SerializeField] private Button shiftButton;
		[SerializeField] private Button backspaceButton;
		[SerializeField] private Button spacebarButton;
		[SerializeField] private Button submitButton;

		private bool shiftActive;
		private List<char> excludedChars = new List<char>();

		private void Awake() {
			SetShiftKeyActive(false);

			if (shiftButton)
				shiftButton.OnClickAsObservable().Subscribe(_ => SetShiftKeyActive(!shiftActive));
			if (backspaceButton)
				backspaceButton.OnClickAsObservable().Subscribe(_ => BackspacePressedRx.OnNext(true));
			if (spacebarButton)
				spacebarButton.OnClickAsObservable().Subscribe(_ => SpacebarPressedRx.OnNext(true));
			if (submitButton)
				submitButton.OnClickAsObservable().Subscribe(_ => SubmitPressedRx.OnNext(true));
		}

		private void Start() {
			// Publishing in Start rather than Awake gives each KeyButton's Awake time to subscribe
			// first. These are plain Subjects, so a subscriber that arrives later misses the
			// value.
			ExcludedCharsRx.OnNext(excludedChars);
		}

		public void PressedKey(KeyButton keyButton) {
			KeyPressedRx.OnNext(keyButton.Character);
			// Shift applies to one key only: any key press turns it off again, which sends every
			// KeyButton back to lower case.
			SetShiftKeyActive(false);
		}

		private void SetShiftKeyActive(bool active) {
			shiftActive = active;
			ShiftKeyToggledRx.OnNext(active);
		}
	}
}
