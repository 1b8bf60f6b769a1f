/*
 * Draws the numeric keypad and reports a pressed digit button as its index in digitButtons, so the
 * array order defines the digit values. It also moves the arrow along one axis, places the keypad
 * on screen, and can hide the backspace and submit controls. The view starts inactive;
 * KeypadController calls Init and shows it in SetOptions.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad {
	public class KeypadView : MonoBehaviour {
		public Button BackspaceButton => backspaceButton;
		public Button SubmitButton => submitButton;

		public ISubject<int> OnButtonPressRx = new Subject<int>();

		[SerializeField] private bool isHorizontal;

		[SerializeField] private Button[] digitButtons;

		[SerializeField] private GameObject backspaceDivider;
		[SerializeField] private Button backspaceButton;

		[SerializeField] private GameObject submitDivider;
		[SerializeField] private Button submitButton;

		[SerializeField] private RectTransform arrow;

		private void Awake() {
			gameObject.SetActive(false);
		}

		public void Init() {
			for (int i = 0; i < digitButtons.Length; i++) {
				// The copy gives each lambda its own index. Capturing i would report
				// digitButtons.Length for every button.
				int index = i;
				digitButtons[i].OnPointerClickAsObservable().Subscribe(x => OnButtonPressRx.OnNext(index)).AddTo(this);
			}

			if (isHorizontal) {
				Vector2 buttonSize = new Vector2(100, 100);
				for (int i = 0; i < digitButtons.Length; i++) {
					digitButtons[i].GetComponent<RectTransform>().sizeDelta = buttonSize;
				}
			}

			// Workaround to force update size of layout
			LayoutGroup layoutGroup = GetComponent<LayoutGroup>();
			if (layoutGroup) {
				// The view is activated only for the forced rebuild. A vertical group is then
				// disabled so it stops re-laying the children, and the view is hidden again.
				gameObject.SetActive(true);
				LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
				if (layoutGroup is VerticalLayoutGroup) layoutGroup.enabled = false;
				gameObject.SetActive(false);
			}
		}

		public void SetArrowPosition(Vector2 pos) {
			// Arrow are optional
			if (arrow == null)
				return;
			// A horizontal keypad moves the arrow only along x and a vertical one only along y; z
			// becomes 0.
			arrow.position = new Vector3(isHorizontal ? pos.x : arrow.position.x, isHorizontal ? arrow.position.y : pos.y);
		}

		public void PositionKeypad(Vector2 position) {
			transform.position = position;
		}

		public void PositionKeypadWithMargin(Vector2 position) {
			RectTransform rectTransform = transform.GetComponent<RectTransform>();
			rectTransform.position = position;
			// Shifts the keypad 80 right and 50 down, then clamps x so the left edge stays at or
			// above 0 and x stays at most 940 (1920/2 minus 20). Example: width 300 and anchored x
			// 100 gives posX -50, so x becomes 150.
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x + 80, (rectTransform.anchoredPosition.y - 50f));

			float halfWidth = rectTransform.rect.width * 0.5f;
			float posX = rectTransform.anchoredPosition.x - halfWidth;
			if (posX < 0) {
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x - posX, rectTransform.anchoredPosition.y);
			}

			float rightMargin = 20;
			float maxRight = 1920/2f - rightMargin;
			float posXRight = rectTransform.anchoredPosition.x - maxRight;
			if (posXRight > 0) {
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x - posXRight, rectTransform.anchoredPosition.y);
			}
		}

		public void ShowHideBackspaceAndSubmit(bool show) {
			if (backspaceButton) {
				backspaceButton.gameObject.SetActive(show);
			}
			if (backspaceDivider) {
				backspaceDivider.SetActive(show);
			}
			if (submitButton) {
				submitButton.gameObject.SetActive(show);
			}
			if (submitDivider) {
				submitDivider.SetActive(show);
			}
		}
	}
}
