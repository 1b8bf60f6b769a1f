/*
 * A reward card for one minor upgrade. SetData uses the upgrade name as the localization key, the
 * sprite name and the audio hash. Tapping loads the matching clip, stops every audio source in the
 * scene and plays the clip. Opened turns on random tap feedback, which GameworldReadingView turns
 * off for new cards.
 */
using Cysharp.Threading.Tasks;
using Polyglot;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld.Reading
{
    public class CardReward : CardBase
    {
        [SerializeField] private LocalizedTextMeshProUGUI nameTMP = default;
        [SerializeField] private Image image = default;
        [SerializeField] private AspectRatioFitter aspectRatioFitter = default;
        [SerializeField] private AudioSource audioSource = default;

        [Inject] private MinorUpgradesImageProvider minorUpgradesImageProvider;
        [Inject] private InteractionAudioHelper audioHelper;
        [Inject] private CachedImageProvider cachedImageProvider;
        [Inject] private Localization.LocalizationProvider localizationProvider;

        private IPlayableEntry playableEntry;

        public float AudioLength => audioSource.clip.length;
        
        public void SetRandomEffectOnTap(bool enabled)
        {
            GetComponent<RandomButtonFeedback>().enabled = enabled;
        }

        /// <summary>
        /// This is async void, so it returns before the sprite is loaded. The aspect ratio comes
        /// from the loaded sprite's preferred size; for example, 400 by 200 gives 2.
        /// </summary>
        public override async void SetData(CardRewardData data)
        {
            base.SetData(data);

            nameTMP.Key = data.name;
            image.sprite = await cachedImageProvider.GetSpriteByName(data.name);
            aspectRatioFitter.aspectRatio = image.preferredWidth / image.preferredHeight;

            // The audio is looked up by the card's name with an .ogg extension, so the name must
            // also match an audio entry.
            playableEntry = new CardEntry
            {
                AudioReference = new AudioReference
                {
                    hash = data.name,
                    ext = ".ogg"
                }
            };
        }

        public override void Opened()
        {
            SetRandomEffectOnTap(true);
            GetComponent<RandomButtonFeedback>().Reset();
        }

        public override async UniTask Tapped()
        {
            // A clip is fetched through the uncached call on every tap, and the first clip
            // returned is used.
            audioSource.clip = (await audioHelper.GetUncachedAudioClipsForPlayableEntry(playableEntry)).FirstOrDefault();
            StopAudio();
            audioSource.Play();
        }

        private void StopAudio()
        {
            // This stops every audio source in the scene, including this card's own, so a repeated
            // tap restarts the clip from the beginning.
            AudioSource[] alreadyPlayingAudios = FindObjectsOfType<AudioSource>();
            foreach (var audio in alreadyPlayingAudios)
            {
                audio.Stop();
            }
        }

        /// <summary>
        /// Passing true lets DestroyImmediate destroy the clip asset itself, releasing the clip
        /// loaded by the last tap together with the card.
        /// </summary>
        private void OnDestroy()
        {
            DestroyImmediate(audioSource.clip, true);
        }
    }
}
