/*
 * Debug panel that scales the screen resolution by a slider and sets the target frame rate from a
 * text field. Initialize records the starting resolution, which SetFactor and
 * UpdateDisplaySettings use as their reference.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace Syvovo.DebugMenu.DisplaySettings
{
	public class DisplaySettingsMenu : AbstractDebugMenuPanel
	{
		#region INSPECTOR PROPERTIES

		[SerializeField]
		protected TextMeshProUGUI originalResolutionText;

		[SerializeField]
		protected string originalResolutionFormat = "Original Resolution: {0}x{1}";

		[SerializeField]
		protected TextMeshProUGUI currentResolutionText;

		[SerializeField]
		protected string currentResolutionFormat = "Current Resolution: {0}x{1}";

		[SerializeField]
		protected TextMeshProUGUI currentFactorText;

		[SerializeField]
		protected string currentFactorFormat = "Resolution Factor: {0}%";

		[SerializeField]
		protected Slider resolutionFactorSlider;

		[SerializeField]
		protected TMP_InputField currentFps;

		[SerializeField]
		protected Button setFpsButton;

		#endregion

		protected Vector2 originalResolution;
		protected Vector2 currentResolution;

		protected void OnEnable()
		{
			// The slider value is set before its listener is attached, so refreshing the display
			// here does not trigger SetResolution.
			UpdateDisplaySettings();

			resolutionFactorSlider.onValueChanged.AddListener(SetFactor);
			setFpsButton.onClick.AddListener(SetFps);
		}

		protected void OnDisable()
		{
			// Listeners exist only while the panel is enabled, matching the AddListener calls in
			// OnEnable.
			resolutionFactorSlider.onValueChanged.RemoveListener(SetFactor);
			setFpsButton.onClick.RemoveListener(SetFps);
		}

		public override void Initialize()
		{
			originalResolution = currentResolution = new Vector2(Screen.width, Screen.height);
			originalResolutionText.text = string.Format(originalResolutionFormat, originalResolution.x, originalResolution.y);
		}

		public void SetFactor(float value)
		{
			// The factor is the slider position relative to its maximum. For example, with value
			// 50, maximum 100 and original 1920x1080, this gives 0.5, so the resolution becomes
			// 960x540 and the text shows 50%.
			float factor = value / resolutionFactorSlider.maxValue;
			int width = Mathf.RoundToInt(originalResolution.x * factor);
			int height = Mathf.RoundToInt(originalResolution.y * factor);

			SetResolution(width, height);

			currentFactorText.text = string.Format(currentFactorFormat, Mathf.RoundToInt(factor * 100f));
		}

		public void SetResolution(int width, int height)
		{
			currentResolution.x = width;
			currentResolution.y = height;

			// The third argument requests fullscreen.
			Screen.SetResolution(width, height, true);
			currentResolutionText.text = string.Format(currentResolutionFormat, width, height);

			Debug.LogFormat("[DisplaySettingsMenu] Set resolution to {0}x{1}", width, height);
		}

		public void SetFps()
		{
			// An empty field is ignored and leaves the frame rate unchanged.
			if (string.IsNullOrEmpty(currentFps.text))
				return;

			int targetFPS = int.Parse(currentFps.text);

			// Zero or negative input is not applied; the field is reset to show the current target
			// instead.
			if (targetFPS <= 0)
			{
				currentFps.text = Application.targetFrameRate.ToString();
			}
			else
			{
				Application.targetFrameRate = targetFPS;
				Debug.LogFormat("[DisplaySettingsMenu] Set FPS to {0}", targetFPS);
			}
		}

		protected void UpdateDisplaySettings()
		{
			//Resolutions
			currentResolution.x = Screen.width;
			currentResolution.y = Screen.height;
			currentResolutionText.text = string.Format(currentResolutionFormat, currentResolution.x, currentResolution.y);

			// Converts the current width back into a slider position, the inverse of SetFactor.
			// For example, a current width of 960, an original of 1920 and a maximum of 100 put
			// the slider at 50.
			resolutionFactorSlider.value = resolutionFactorSlider.maxValue * (currentResolution.x / originalResolution.x);

			//FPS
			currentFps.text = Application.targetFrameRate.ToString();
		}
	}
}
