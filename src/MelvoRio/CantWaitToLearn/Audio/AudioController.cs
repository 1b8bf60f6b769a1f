/*
 * Plays sound effects, speech and background music through AudioSource components added to this
 * GameObject. Banks register their clips, and each clip gets its own AudioSource, stored under its
 * audio id. Play calls look up the id and pick one of those sources. Speech runs on a separate
 * voice source with a clip queue. Background music tracks one current source and uses DOTween for
 * fade-outs and fade-ins. Mute flags are loaded from PlayerPrefs, saved back to them, and drive
 * the mixer volume parameters through VolumeSetting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UniRx;
using DG.Tweening;
using Zenject;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Audio
{
	public class AudioController : MonoBehaviour, IInitializable, IDisposable
	{
		[Inject]
		protected GeneralAudioConfig audioConfig;

		/// <summary>
		/// The music source that is playing or fading in. A new music request fades this one out
		/// first, and null means no music.
		/// </summary>
		protected AudioSource currentBackgroundMusic;

        /// <summary>
        /// Waits for the current chained track to end. Only one chain exists at a time, so music
        /// calls dispose it before starting another.
        /// </summary>
        protected IDisposable backgroundMusicChainDisposable;

        protected AudioSource standaloneAudioSource;
        protected AudioSource voiceAudioSource;
        protected HashSet<AudioBankConfig> audioBanks = new HashSet<AudioBankConfig>();
        /// <summary>
        /// All clips of an id share one list here. For example, an id with three clips maps to
        /// three sources.
        /// </summary>
        protected Dictionary<AudioIds, List<AudioSource>> audioSourcesByClipName = new Dictionary<AudioIds, List<AudioSource>>();
        protected Queue<AudioClip> voiceQueue = new Queue<AudioClip>();

        public VolumeSetting BackgroundMusicVolume { get; private set; } = new VolumeSetting();
        public VolumeSetting SfxVolume { get; private set; } = new VolumeSetting();

        /// <summary>
        /// Zenject runs this inject method after field injection, so audioConfig is already set.
        /// The mute flags are loaded before ObserveSetting subscribes, so the first delayed
        /// emission saves the stored value back.
        /// </summary>
        [Inject]
		public void Initialize()
		{
			standaloneAudioSource = CreateAudioSource(audioConfig.SfxMixerGroup, null);
			voiceAudioSource = CreateAudioSource(audioConfig.VoiceMixerGroup, null);

            SfxVolume.IsMuted.Value = PlayerPrefsUtils.GetBool(PlayerPrefBools.SfxMuted);
            BackgroundMusicVolume.IsMuted.Value = PlayerPrefsUtils.GetBool(PlayerPrefBools.MusicMuted);

            ObserveSetting(BackgroundMusicVolume, audioConfig.BackgroundMusicVolume, PlayerPrefBools.MusicMuted);
            ObserveSetting(SfxVolume, audioConfig.SfxVolumeParameter, PlayerPrefBools.SfxMuted);
		}

        /// <summary>
        /// A mute change sets Volume to 0 or 1 and saves the flag, and every Volume change goes to
        /// the mixer. The mute stream is delayed one frame, so at startup the mixer first gets
        /// volume 1 and then the loaded mute state.
        /// </summary>
        protected void ObserveSetting(VolumeSetting audioSetting, string volumeParameter, PlayerPrefBools prefKey)
        {
            audioSetting.IsMuted.TakeUntilDestroy(this).DelayFrame(1).Subscribe(isMuted =>
            {
                audioSetting.Volume.Value = isMuted ? 0 : 1;
                PlayerPrefsUtils.SetBool(prefKey, isMuted);
            });

            audioSetting.Volume.TakeUntilDestroy(this).Subscribe(volume => { audioConfig.SetVolume(volumeParameter, volume); });
        }

		[Inject]
		public void Dispose()
		{
			// Iterates over a copy because UnregisterAudio removes each bank from the set being
			// enumerated.
			foreach(AudioBankConfig audioBank in audioBanks.ToList())
			{
				UnregisterAudio(audioBank);
			}
		}

		/// <summary>
		/// Registering the same bank twice still adds its sources twice, because only the set
		/// ignores the duplicate.
		/// </summary>
		public void RegisterAudio(AudioBankConfig audioBank)
		{
			audioBanks.Add(audioBank);

			AudioMixerGroup audioMixerGroup = GetAudioMixerGroup(audioBank.Group);

			foreach(AudioBankConfig.AudioEntry audioEntry in audioBank.AudioEntries)
			{
				foreach(AudioClip clip in audioEntry.Clips)
				{
					AudioSource sfx = CreateAudioSource(audioMixerGroup, clip);
					AddAudioSourceForClipName(audioEntry.id, sfx);
				}
			}
		}

		/// <summary>
		/// Destroys and drops every source stored under each of the bank's ids, including sources
		/// another bank added under the same id. The null check skips sources Unity has already
		/// destroyed.
		/// </summary>
		public void UnregisterAudio(AudioBankConfig audioBank)
		{
			foreach(AudioBankConfig.AudioEntry audioEntry in audioBank.AudioEntries)
			{
				if (!audioSourcesByClipName.TryGetValue(audioEntry.id, out List<AudioSource> audioSources))
				{
					continue;
				}

				foreach( AudioSource audioSource in audioSources)
				{
					if(audioSource!=null)
					{
						Destroy(audioSource);
					}
				}
				audioSourcesByClipName.Remove(audioEntry.id);
			}

			audioBanks.Remove(audioBank);
		}


		/// <summary>
		/// Unknown or empty ids log a warning and return null. Random.Range(int, int) excludes its
		/// upper bound, so three sources give an index from 0 to 2.
		/// </summary>
		protected AudioSource GetAudio(AudioIds audioId, bool randomize = true)
		{
			if (!audioSourcesByClipName.ContainsKey(audioId) || audioSourcesByClipName[audioId].Count == 0)
			{
				Debug.LogWarning($"Attempted to get audio for audio id: '${audioId}', but failed because either the given audio id doesn't exist or there are no clips associated with the given audio id.");
				return null;
			}

			List<AudioSource> audioSources = audioSourcesByClipName[audioId];

			if (!randomize)
			{
				return audioSources[0];
			}

			int index = UnityEngine.Random.Range(0, audioSources.Count);
			return audioSources[index];
		}

		/// <summary>
		/// Any other group yields null, which leaves the source with no mixer routing.
		/// </summary>
		protected AudioMixerGroup GetAudioMixerGroup(AudioBankConfig.AudioGroup group)
		{
			switch(group)
			{
				case AudioBankConfig.AudioGroup.BackgroundMusic:
					return audioConfig.BackgroundMusicMixerGroup;
				case AudioBankConfig.AudioGroup.Sfx:
					return audioConfig.SfxMixerGroup;
				default:
					return null;
			}
		}

		protected AudioSource CreateAudioSource(AudioMixerGroup mixerGroup, AudioClip clip)
		{
			AudioSource audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.dopplerLevel = 0;
			audioSource.playOnAwake = false;
			audioSource.clip = clip;
			audioSource.outputAudioMixerGroup = mixerGroup;
			return audioSource;
		}

		private void AddAudioSourceForClipName(AudioIds audioId, AudioSource audioSource)
		{
			if (!audioSourcesByClipName.ContainsKey(audioId))
			{
				audioSourcesByClipName.Add(audioId, new List<AudioSource>());
			}

			audioSourcesByClipName[audioId].Add(audioSource);
		}
		
		/// <summary>
		/// Sources are shared per clip, so if the chosen source is already sounding, Play restarts
		/// it instead of layering a second copy.
		/// </summary>
		public AudioSource PlaySfx(AudioIds audioId, bool isLoop = false, float fadeDuration = 0, Ease fadeEase = Ease.Linear)
		{
			AudioSource audio = GetAudio(audioId);
			if (audio == null)
			{
				LogNoAudioFound(audioId);
				return null;
			}

			PlaySfx(audio, isLoop, fadeDuration, fadeEase);
			return audio;
		}

		public AudioSource PlayOneShot(AudioIds audioId, float volume = 1f)
		{
			AudioSource audio = GetAudio(audioId);
			if (audio == null)
			{
				LogNoAudioFound(audioId);
				return null;
			}

			audio.PlayOneShot(audio.clip, volume);
			return audio;
		}

		public AudioSource PlayOneShot(AudioClip audioClip)
		{
			standaloneAudioSource.PlayOneShot(audioClip);
			return standaloneAudioSource;
		}

		/// <summary>
		/// Needs at least one clip. With none, Range(0, 0) returns 0 and ElementAt(0) throws.
		/// </summary>
		public AudioSource PlayRandomizedOneShot(IEnumerable<AudioClip> audioClips)
		{
			int randomIndex = UnityEngine.Random.Range(0, audioClips.Count());
			AudioClip clip = audioClips.ElementAt(randomIndex);
			return PlayOneShot(clip);
		}

		/// <summary>
		/// DOKill cancels any fade still running on this source, so a pending fade-out cannot stop
		/// it after the restart. With fadeDuration 2, the volume ramps from 0 to 1 over two
		/// seconds.
		/// </summary>
		protected void PlaySfx(AudioSource audio, bool isLoop, float fadeDuration, Ease fadeEase = Ease.Linear)
		{
			audio.DOKill();

			if (fadeDuration > 0)
			{
				audio.volume = 0;
				audio.DOFade(1, fadeDuration).SetEase(fadeEase);
			}
			else
			{
				audio.volume = 1;
			}

			audio.loop = isLoop;

			audio.Play();
		}

		public void StopSfx(AudioIds audioId, float fadeDuration = 0, Ease fadeEase = Ease.Linear)
		{
			AudioSource audio = GetAudio(audioId);
			if (audio != null)
			{
				StopAudio(audio, fadeDuration, fadeEase);
			}
		}

		/// <summary>
		/// A fade-out stops the source only when its tween completes, so killing the tween cancels
		/// that stop.
		/// </summary>
		protected void StopAudio(AudioSource audio, float fadeDuration = 0, Ease fadeEase = Ease.Linear)
		{
			audio.DOKill();

			if (fadeDuration > 0)
			{
				audio.DOFade(0, fadeDuration).SetEase(fadeEase).OnComplete(() => audio.Stop());
			}
			else
			{
				audio.Stop();
			}
		}

		public void PlaySpeech(AudioClip audioClip)
		{
			voiceAudioSource.DOKill();
			voiceAudioSource.volume = 1;
			voiceAudioSource.clip = audioClip;
			voiceAudioSource.Play();
		}

		public void QueueSpeech(AudioClip clip)
		{
			voiceQueue.Enqueue(clip);
		}

		/// <summary>
		/// If the voice source is already playing, the queue is left alone and the callback runs at
		/// once. Otherwise the queued clips play in turn and null clips are skipped. Each clip is
		/// polled every frame until it ends or the source is destroyed. DOKill(true) first
		/// completes any voice fade, including the stop at the end of a fade-out.
		/// </summary>
		public async UniTask PlaySpeechQueue(Action callback = null)
		{
			voiceAudioSource.DOKill(true);

			if (!voiceAudioSource.isPlaying)
			{
				while (voiceQueue.Count > 0)
				{
					AudioClip currentClip = voiceQueue.Dequeue();

					if (currentClip == null)
						continue;

					voiceAudioSource.volume = 1;
					voiceAudioSource.clip = currentClip;
					voiceAudioSource.Play();
					
					while (voiceAudioSource != null && voiceAudioSource.isPlaying)
						await UniTask.NextFrame();
				}
			}

			callback?.Invoke();
		}

		/// <summary>
		/// Clearing the queue lets a running PlaySpeechQueue exit and invoke its callback once the
		/// current clip stops.
		/// </summary>
		public void StopSpeech(float fadeDuration = 0)
		{
			if (fadeDuration > 0)
			{
				StopAudio(voiceAudioSource, 0.25f);
			}
			else
			{
				voiceAudioSource?.Stop();
			}

			voiceQueue.Clear();
		}

		public bool IsSpeechPlaying()
		{
			return voiceAudioSource.isPlaying;
		}

		public AudioSource PlayRandomizedAndLoopingBackgroundMusicChain(IEnumerable<AudioIds> audioIds)
		{
			DisposeBackgroundMusicChain();

			RandomizedAudioChain chain = new RandomizedAudioChain(this, audioIds, audioConfig.AppMusicFadeInTime, audioConfig.AppMusicFadeInEase);
			return PlayNextAudioFromAudioChain(chain);
		}

		/// <summary>
		/// Each step plays a new random pick and subscribes a per-frame check that recurses here
		/// once that source stops. If the pick is the source that just ended, PlayBackgroundMusic
		/// returns it without replaying, so the check fires again next frame.
		/// </summary>
		private AudioSource PlayNextAudioFromAudioChain(RandomizedAudioChain audioChain)
		{
			DisposeBackgroundMusicChain();

			AudioSource audioSource = audioChain.PlayNextAudio();

			backgroundMusicChainDisposable = Observable.EveryUpdate()
					.TakeUntilDestroy(this)
					.TakeUntilDestroy(audioSource)
					.First(_ => !audioSource.isPlaying)
					.Subscribe(_ => PlayNextAudioFromAudioChain(audioChain));
		
			return audioSource;
		}

		public AudioSource PlayBackgroundMusicChain(AudioIds entryAudioId, AudioIds loopAudioId, bool loop = true)
		{
			return PlayBackgroundMusicChain(entryAudioId, loopAudioId, audioConfig.AppMusicFadeInTime, audioConfig.AppMusicFadeInEase, loop);
		}

		/// <summary>
		/// The entry id plays once. When it stops, the loop id starts with no fade-in.
		/// </summary>
		public AudioSource PlayBackgroundMusicChain(AudioIds entryAudioId, AudioIds loopAudioId, float fadeInTime, Ease fadeInEase, bool loop = true)
		{
			DisposeBackgroundMusicChain();

			AudioSource entryAudioSource = PlayBackgroundMusic(entryAudioId, fadeInTime, fadeInEase,false);

			backgroundMusicChainDisposable = Observable.EveryUpdate()
					.TakeUntilDestroy(this)
					.TakeUntilDestroy(entryAudioSource)
					.First(_ => !entryAudioSource.isPlaying)
					.Subscribe(_ => PlayBackgroundMusic(loopAudioId, 0, Ease.Linear, loop));
		
			return entryAudioSource;
		}

		public AudioSource PlayBackgroundMusic(AudioIds audioId, bool loop = true, float volume = 1)
		{
			return PlayBackgroundMusic(audioId, audioConfig.AppMusicFadeInTime, audioConfig.AppMusicFadeInEase, loop, volume);
		}

		/// <summary>
		/// loop is set before the same-source check, so asking again for the current track only
		/// updates its looping. Otherwise the old track fades out while the new one fades in from
		/// 0, so the two overlap.
		/// </summary>
		public AudioSource PlayBackgroundMusic(AudioIds audioId, float fadeInTime, Ease fadeInEase, bool loop = true, float volume = 1)
		{
			AudioSource audioSource = GetAudio(audioId);
			if (audioSource == null)
			{
				LogNoAudioFound(audioId);
				return null;
			}

			DisposeBackgroundMusicChain();

			audioSource.loop = loop;
			if (currentBackgroundMusic == audioSource)
			{
				return audioSource;
			}

			if (currentBackgroundMusic != null)
			{
				StopAudio(currentBackgroundMusic, audioConfig.AppMusicFadeout, audioConfig.AppMusicFadeOutEase);
			}

			audioSource.DOKill();
			audioSource.volume = 0;
			audioSource.DOFade(volume, fadeInTime).SetEase(fadeInEase); 
			audioSource.Play();

			currentBackgroundMusic = audioSource;

			return audioSource;
		}

		
		public void StopBackgroundMusic()
		{
			StopBackgroundMusic(audioConfig.AppMusicFadeout, audioConfig.AppMusicFadeOutEase);
		}

		/// <summary>
		/// Clearing currentBackgroundMusic immediately lets a new track start while this one is
		/// still fading out.
		/// </summary>
		public void StopBackgroundMusic(float fadeOutTime, Ease fadeOutEase)
		{
			if (currentBackgroundMusic == null)
				return;

			DisposeBackgroundMusicChain();
			StopAudio(currentBackgroundMusic, fadeOutTime, fadeOutEase);
			currentBackgroundMusic = null;
		}

		protected void LogNoAudioFound(AudioIds audioId)
		{
            Debug.LogError($"[{GetType().Name}] No audio clip assigned for '{audioId}' in the current loaded Audio Banks: {string.Join("; ", audioBanks.Select(a => a.name))}");
		}

        private void DisposeBackgroundMusicChain()
        {
            if (backgroundMusicChainDisposable != null)
            {
                backgroundMusicChainDisposable.Dispose();
                backgroundMusicChainDisposable = null;
            }
        }
    }

    /// <summary>
    /// AudioController links these two values, so muting sets Volume to 0 and unmuting sets it to
    /// 1.
    /// </summary>
    [System.Serializable]
    public class VolumeSetting
    {
        public IReactiveProperty<bool> IsMuted { get; private set; } = new ReactiveProperty<bool>(false);
        public IReactiveProperty<float> Volume { get; private set; } = new ReactiveProperty<float>(1);
    }
}
