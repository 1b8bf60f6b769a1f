using System.Runtime.InteropServices;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Audio
{
	/// <summary>
	/// On iOS, sets the audio session category to playback when created, so the game's sound is
	/// heard with the silent switch on. Other platforms have no session category to set.
	/// </summary>
	public class ZZZSetAudioSessionCategory : MonoBehaviour
	{
		protected void Awake()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				_SetAudioSessionCategoryPlayback();
			}
		}

		[DllImport("__Internal")]
		private static extern void _SetAudioSessionCategoryPlayback();
	}
}
