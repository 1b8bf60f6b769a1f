/*
 * Shows a phoneme label and plays its sound when clicked. Init sets the text, then loads the clip
 * by wrapping the audio id in a letter-sound entry with an .ogg extension and asking the injected
 * audio helper for its clips. Start routes clicks to PlayAudio, so a click before loading finishes
 * finds no clip and does nothing.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Linq;
using TMPro;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using UniRx;
using UnityEngine.Networking;
using System;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Helper;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG35
{
    public class PhonemeButton : MonoBehaviour
    {
        [Inject] private InteractionAudioHelper audioHelper;

        [SerializeField] private Button button;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private TMP_Text phonemeText;

        public Button ButtonRx => button;

        private void Start()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            button.OnClickAsObservable()
                .Subscribe(x => PlayAudio())
                .AddTo(this);
        }

        public async UniTask Init(string audioId, string phoneme)
        {
            phonemeText.text = phoneme;

            IPlayableEntry entry = new LetterSoundEntry
            {
                AudioReference = new AudioReference { hash = audioId, ext = ".ogg" }
            };

            // Only the first returned clip is used; an empty result leaves the clip null.
            audioSource.clip = (await audioHelper.GetAudioClipsForPlayableEntry(entry)).FirstOrDefault();
        }

        /// <summary>
        /// Clicks are ignored while the clip is still playing, so repeated taps don't restart it.
        /// </summary>
        public void PlayAudio()
        {
            if (!audioSource)
            {
                return;
            }
            if (!audioSource.clip)
            {
                return;
            }
            if (audioSource.isPlaying)
            {
                return;
            }
            audioSource.Play();
        }
    }
}
