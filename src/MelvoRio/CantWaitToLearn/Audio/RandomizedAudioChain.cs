/*
 * Picks background music ids at random from a fixed set and plays each one once through
 * AudioController, with the fade-in given at construction. AudioController decides when the next
 * pick happens.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace MelvoRio.CantWaitToLearn.Audio
{
	public class RandomizedAudioChain
	{
		private readonly IEnumerable<AudioIds> audioIds;

		private readonly AudioController audioController;

		private readonly float fadeInTime;

		private readonly Ease fadeInEase;

		public RandomizedAudioChain(AudioController audioController, IEnumerable<AudioIds> audioIds, float fadeInTime, Ease fadeInEase)
		{
			this.audioController = audioController;
			this.audioIds = audioIds;
			this.fadeInTime = fadeInTime;
			this.fadeInEase = fadeInEase;
		}

		public AudioSource PlayNextAudio()
		{
			AudioIds audioId = GetNextAudioId();
			return audioController.PlayBackgroundMusic(audioId, fadeInTime, fadeInEase, false);
		}

		/// <summary>
		/// The pick is uniform, so the same id can come up twice in a row. An empty set makes
		/// ElementAt throw.
		/// </summary>
		private AudioIds GetNextAudioId()
		{
			int randomIndex = UnityEngine.Random.Range(0,audioIds.Count());
			return audioIds.ElementAt(randomIndex);
		}
	}
}
