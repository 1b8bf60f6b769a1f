using UnityEngine;
using Zenject;
using Syvovo.ScreenTransition;
using Syvovo.Stage;

namespace MelvoRio.CantWaitToLearn.App
{
	/// <summary>
	/// Sets frame pacing once at start-up and exposes the sleep setting for callers that need the
	/// screen kept on.
	/// </summary>
	public class AppScreenService : IInitializable
	{
		public void Initialize()
		{
			SetBestFramerate();
		}

		/// <summary>
		/// False hands control back to the OS sleep setting instead of fixing a timeout of our own.
		/// </summary>
		public void SetScreenNeverSleep(bool isNeverSleep)
		{
			Screen.sleepTimeout = isNeverSleep ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
		}

		public void SetBestFramerate()
		{
			// Android - power drain is (too) high if vSync is set to 1, so use framerate cap
			// Ios - There is no framerate cap, and the default vSyncCount of 1 works fine
			// Standalone - Unknown specs, so vSync locking is chosen here.
			// Editor - To keep defaults for vSyncCount, nothing is set here.
			if(Application.platform == RuntimePlatform.Android)
			{
				SetFramerate(60);
			}
			else
			{
				SetVSyncCount(1);
			}
		}

		/// <summary>
		/// vSyncCount must be 0, because Unity ignores targetFrameRate while vSync is active.
		/// </summary>
		protected void SetFramerate(int framerate)
		{
			Debug.Log($"[{GetType().Name}] Set vSyncCount to 0 and frame rate to {framerate}");
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = framerate;
		}

		/// <summary>
		/// -1 clears any earlier frame cap so vSync alone sets the pace.
		/// </summary>
		protected void SetVSyncCount(int vSyncCount)
		{
			Debug.Log($"[{GetType().Name}] Set vSyncCount to {vSyncCount} and frame rate to -1");
			QualitySettings.vSyncCount = vSyncCount;
			Application.targetFrameRate = -1;
		}
	}
}
