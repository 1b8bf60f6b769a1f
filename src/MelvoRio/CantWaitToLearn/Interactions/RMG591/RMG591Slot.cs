/*
 * Shows one word with a single phoneme removed, as text before and after the gap, plus an optional
 * picture. Clicking the slot, or the picture if it has its own Button, plays the word's audio.
 * InitWithData sets the clip, so clicks before it runs do nothing. Playing first stops every
 * active AudioSource in the scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using Zenject;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG591
{
    public class RMG591Slot : MonoBehaviour
    {
        [Inject]
        protected InteractionItemProvider imageHelper;

        [Inject]
        protected InteractionAudioHelper audioHelper;

        [SerializeField]
        private Button button;

        public Button ButtonRx => button;

        [SerializeField]
        protected GameObject helperAudioContainer;

        [SerializeField]
        protected GameObject helperImageContainer;

        [SerializeField]
        protected AudioSource audioSource;

        [SerializeField]
        protected Image helperImage;

        [SerializeField]
        protected TMP_Text beforeSlotText;

        [SerializeField]
        protected TMP_Text afterSlotText;

        void Start()
        {
            if (button == null) button = GetComponent<Button>();

            // AddTo ties each subscription to this object's lifetime, so it is disposed when the
            // object is destroyed.
            button.OnClickAsObservable()
                .Subscribe(x => PlayAudio())
                .AddTo(this);

            // The picture plays audio only when its container has its own Button component.
            var helperButton = helperImageContainer.GetComponent<Button>();
            if (helperButton != null)
                helperButton.OnClickAsObservable()
                    .Subscribe(x => PlayAudio())
                    .AddTo(this);
        }

        public async UniTask InitWithData(WordEntry wordEntry, PhonicEntry phonicEntryAnswer, Sprite wordSprite)
        {
            // All Word breakdown
            var beforeBreakDown = "";
            var afterBreakDown = "";
            var isBeforeBreakDown = true;

            // Every entry with the answer's id is left out, not only the first. For example, with
            // subtitles b, a, n, a, n, a and answer a, the text before is "b" and the text after
            // is "nn".
            foreach (WordData.BreakdownEntry entry in wordEntry.Word.Breakdown)
            {
                var phonicEntry = new PhonicEntry(entry.Phoneme);

                if (phonicEntry.Phonic.Id == phonicEntryAnswer.Phonic.Id)
                {
                    isBeforeBreakDown = false;
                }
                else
                {
                    if (isBeforeBreakDown)
                    {
                        beforeBreakDown += phonicEntry.Subtitles;
                    }
                    else
                    {
                        afterBreakDown += phonicEntry.Subtitles;
                    }
                }
            }

            beforeSlotText.text = beforeBreakDown;
            afterSlotText.text = afterBreakDown;

            // PhonicsPhrase (e.g. Word)
            helperAudioContainer.SetActive(true);

            // When a picture is shown, the audio container's own Image is hidden so only the
            // picture remains visible.
            if(wordSprite != null)
            {
                helperImageContainer.SetActive(true);
                helperImage.enabled = true;
                helperImage.color = Color.white;
                helperImage.sprite = wordSprite;
                helperAudioContainer.GetComponent<Image>().enabled = false;
            }

            // Audio
            IEnumerable<AudioClip> audioClips = await audioHelper.GetAudioClipsForPlayableEntry(wordEntry);
            // Only the first clip is kept. With no clips, FirstOrDefault gives null and PlayAudio
            // then returns early.
            audioSource.clip = audioClips.FirstOrDefault();
        }

        public void PlayAudio()
        {
            if (!audioSource)
                return;
            if (!audioSource.clip)
                return;
            // Taps while this clip is already playing are ignored, so repeated taps don't restart
            // it.
            if (audioSource.isPlaying)
                return;

            StopAudio();

            audioSource.Play();
        }
        
        private void StopAudio()
        {
            // FindObjectsOfType scans the whole scene on every play and stops each active source,
            // this one included, so only one sound plays at a time.
            AudioSource[] audios = FindObjectsOfType<AudioSource>();
            foreach (AudioSource audio in audios)
            {
                audio.Stop();
            }
        }
    }
}
