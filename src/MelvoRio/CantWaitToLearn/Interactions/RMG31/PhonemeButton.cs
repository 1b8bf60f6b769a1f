/*
 * Shows one phoneme's subtitle on a button and plays that phoneme's first audio clip when the
 * button is clicked. Init fills the text and the clip through the injected audio helper. Start
 * wires the click to PlayAudio, falling back to the Button on the same GameObject when none is
 * assigned. Before playing, every AudioSource in the scene is stopped, so only this sound is
 * heard.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG31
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
            
            button.OnClickAsObservable().Subscribe(x => { PlayAudio(); }).AddTo(this);
        }

        public async UniTask Init(PhonicEntry phoneme)
        {
            phonemeText.text = phoneme.Subtitles;
            // Only the first clip returned is kept; with no clips the clip is left empty and
            // PlayAudio then does nothing.
            audioSource.clip = (await audioHelper.GetAudioClipsForPlayableEntry(phoneme)).FirstOrDefault();
        }
        
        public void PlayAudio()
        {
            if (!audioSource) return;
            if (!audioSource.clip) return;
            if (audioSource.isPlaying) return;
            StopAudio();
            audioSource.Play();
        }
        
        private void StopAudio()
        {
            AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
            foreach (var source in audioSources)
            {
                source.Stop();
            }
        }
    }
}
