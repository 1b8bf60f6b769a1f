/*
 * Debug panel offering one button per preset value of Unity's global time scale. It registers
 * itself with the injected manager in Start, which makes the manager call Initialize and build the
 * buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Syvovo.DebugMenu.TimeScale
{
	public class TimeScaleDebugMenu : AbstractDebugMenuPanel
	{
		/// <summary>
		/// List of available time scales
		/// </summary>
		private readonly List<float> timeScales = new List<float>()
		{
			0.1f, 0.5f, 1f, 2f, 5f, 10f, 100f
		};

		[Header("--- Timescales Menu Configuration ---")]
		[SerializeField]
		protected Button animationButtonSource;

		[Inject]
		protected DebugMenuManager debugManager;

		public void Start()
		{
			// AddDebugPanel reparents this panel, calls Initialize and hides it until its tab is
			// selected.
			debugManager.AddDebugPanel(this);
		}

		public override void Initialize()
		{
			InitializeTimeScaleButtons();
		}

		protected void InitializeTimeScaleButtons()
		{
			// The template stays hidden, and only its clones are shown.
			animationButtonSource.gameObject.SetActive(false);

			foreach (float target in timeScales)
			{
				CreateTimeScaleButton(target);
			}
		}

		protected Button CreateTimeScaleButton(float timeScale)
		{
			Button newButton = Instantiate(animationButtonSource, animationButtonSource.transform.parent, false);
			newButton.GetComponentInChildren<Text>(true).text = $"Set animation timescale to {timeScale}";
			newButton.name = $"SetTimeScale - {timeScale}";
			// Each lambda captures its own loop value, so every button sets its own preset.
			newButton.onClick.AddListener(() => SetAnimationTimeScale(timeScale));

			newButton.gameObject.SetActive(true);

			return newButton;
		}

		protected void SetAnimationTimeScale(float timeScale)
		{
			// This affects all scaled time in the game. For example, 0.5 runs scaled time at half
			// speed.
			Time.timeScale = timeScale;
		}
	}
}
