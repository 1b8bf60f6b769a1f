/*
 * A button that plays, in order, the audio clips fetched for a playable entry. Init must complete
 * first to load the clips, and until then playback calls do nothing. A click calls ForcePlayAudio,
 * which stops audio and starts a coroutine that plays each clip on this button's AudioSource.
 * PlayAudio does the same but returns early while the AudioController reports speech playing.
 * StopAudio silences every AudioSource the scene search finds, not only this button's.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Zenject;
using System;
using UniRx;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames
{
    public class SoundButton : MonoBehaviour
    {
        #region Auto Inject

        [Inject] private InteractionAudioHelper audioHelper;
        [Inject] private AudioController audioController;

        #endregion

        [SerializeField]
        private Button button;

        public Button ButtonRx => button;
        [SerializeField]
        private AudioSource audioSource;

        /// <summary>
        /// Stays null until Init completes, and both play methods check for that.
        /// </summary>
        private IEnumerable<AudioClip> audioClips;
        private Coroutine playAudioCoroutine;

        void Start()
        {
            // Falls back to a Button on the same GameObject when none is assigned in the
            // inspector.
            if (button == null)
                button = GetComponent<Button>();
            button.OnClickAsObservable().Subscribe(x =>
            {

                ForcePlayAudio();

            }).AddTo(this);
        }

        public virtual async UniTask Init(IPlayableEntry playableEntry)
        {
            var audioClips = await audioHelper.GetAudioClipsForPlayableEntry(playableEntry);
            this.audioClips = audioClips;
        }

        /// <summary>
        /// Returns the length of the clip currently on the source. During a sequence that is only
        /// the current clip, not the whole sequence, and it is 0 when there is no source or no
        /// clip.
        /// </summary>
        public float GetAudioTime()
        {
            if (!audioSource)
                return 0;

            if (!audioSource.clip)
                return 0;

            return audioSource.clip.length;
        }

        public void ForcePlayAudio()
        {
            StopAudio();

            if(audioClips != null)
                playAudioCoroutine = StartCoroutine(PlayAudioClipsInSequenceCoroutine());
        }

        public void PlayAudio()
        {
            if (audioController.IsSpeechPlaying())
                return;

            StopAudio();

            if (audioClips != null)
                playAudioCoroutine = StartCoroutine(PlayAudioClipsInSequenceCoroutine());
        }

        public void StopAudio()
        {
            // sometimes sound buttons audio keeps playing if it hasn't been stopped properly, this will stop all of them
            foreach (AudioSource soundButton in FindObjectsOfType(typeof(AudioSource)) as AudioSource[])
            {
                soundButton.Stop();
            }

            // No coroutine of this button is running, so only the scene-wide stop above applies.
            if (playAudioCoroutine == null)
                return;

            StopCoroutine(playAudioCoroutine);

            audioSource.Stop();
            playAudioCoroutine = null;
        }

        public IEnumerator PlayAudioClipsInSequenceCoroutine()
        {
            foreach (var audioClip in audioClips)
            {
                audioSource.clip = audioClip;
                audioSource.Play();

                //wait for the clip is finished playing
                while (audioSource.isPlaying)
                {
                    yield return null;
                }
            }
        }
    }
}
