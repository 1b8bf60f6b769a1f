/*
 * Asset holding the mixer groups, music fade timings and mixer parameter names that
 * AudioController uses. It also converts linear volume levels into mixer decibel values.
 */
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;

namespace MelvoRio.CantWaitToLearn.Audio
{
	[CreateAssetMenu(fileName = "GeneralAudioConfig", menuName = "Streetwise/Audio/Create General Audio Config")]
	public class GeneralAudioConfig : ScriptableObject
	{
		private const string AppMusicGroup = "App Music";

		private const string MixersGroup = "Audio Mixers";

		public AudioMixerGroup SfxMixerGroup;
        public AudioMixerGroup VoiceMixerGroup;
        public AudioMixerGroup BackgroundMusicMixerGroup;

        /// <summary>
        /// Every volume parameter is set on the mixer that owns the background music group.
        /// </summary>
        protected AudioMixer AudioMixer => BackgroundMusicMixerGroup.audioMixer;

		/// <summary>
		/// level01 is clamped to the range 0 to 1. A level of 0 maps to -80, and any other level
		/// maps to 20 times its natural log, so 1 gives 0 and 0.5 gives about -13.9.
		/// </summary>
		public void SetVolume(string volumeParameter, float level01)
		{
			level01 = Mathf.Clamp01(level01);
			float value = ((level01 <= 0f) ? (-80f) : (Mathf.Log(level01) * 20f));
			AudioMixer.SetFloat(volumeParameter, value);
		}

		public float AppMusicFadeInTime = 0.5f;

		public Ease AppMusicFadeInEase = Ease.Linear;

		public float AppMusicFadeout = 0.5f;

		public Ease AppMusicFadeOutEase = Ease.Linear;

		public string BackgroundMusicVolume = "BackgroundMusicVolume";

		public string SfxVolumeParameter = "SfxVolume";

		public string VoiceVolumeParameter = "VoiceVolume";
	}
}
