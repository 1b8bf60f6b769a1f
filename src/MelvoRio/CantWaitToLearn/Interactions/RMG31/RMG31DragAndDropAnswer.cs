/*
 * Holds one draggable word answer: its optional picture, the first audio clip for its word and the
 * word id that the controller compares against the correct word. A click plays the clip, but a
 * press that turns into a drag must not. OnBegin starts a 0.3 second timer that marks the answer
 * as dragged, and OnEnd clears that mark. Init must run before GetTargetId, and it needs a
 * DragAndDropAnswer on the same GameObject.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Localization;
using Zenject;
using Observable = UniRx.Observable;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG31
{
    public class RMG31DragAndDropAnswer : MonoBehaviour
    {
        [Inject] private InteractionAudioHelper audioHelper;

        [SerializeField] private Button button;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private Image answerImage;
        [SerializeField] private Image answerBackground;
        [SerializeField] private GameObject outline;
        
        private WordEntry wordEntry;
        
        
        private bool isBeingDragged;
        /// <summary>
        /// Pending 0.3 second timer from the latest drag begin; disposing it before it fires lets a
        /// short press still count as a click that plays audio.
        /// </summary>
        private IDisposable clickDelay;


        public Button ButtonRx => button;

        private void Start()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            
            button.OnClickAsObservable().Subscribe(x => { PlayAudio(); }).AddTo(this);
        }

        public async UniTask Init(WordEntry wordEntry, Sprite imageSprite)
        {
            this.wordEntry = wordEntry;
            
            // Without a sprite, the image keeps its prefab colour and sprite and the outline is
            // left unchanged.
            if (imageSprite != null)
            {
                answerImage.color = Color.white;
                answerImage.sprite = imageSprite;
                outline.SetActive(true);
            }
            
            audioSource.clip = (await audioHelper.GetAudioClipsForPlayableEntry(wordEntry)).FirstOrDefault();

            var dragAndDropAnswer = GetComponent<DragAndDropAnswer>();
            dragAndDropAnswer.OnDragEventRX.Where(evt => evt == DragEventType.OnBegin).Subscribe(a =>
            {
                //set delay before drag and drop answer can start dragging
                clickDelay = Observable.Timer(TimeSpan.FromSeconds(0.3f)).Subscribe(_ =>
                {
                    isBeingDragged = true;
                });
                
            }).AddTo(this);
            dragAndDropAnswer.OnDragEventRX.Where(evt => evt == DragEventType.OnEnd).Subscribe(a =>
            {
                //check if isBeingDragged, wait a frame till enabling play audio / set !isBeingDragged
                if (isBeingDragged)
                {
                    // The reset waits one frame so that a click raised by the same release still
                    // sees isBeingDragged and plays nothing.
                    Observable.TimerFrame(1).Subscribe(_ =>
                    {
                        isBeingDragged = false;
                        clickDelay?.Dispose();
                    });

                }
                else
                {
                    clickDelay?.Dispose();
                }
            }).AddTo(this);
        }


        public string GetTargetId()
        {
            return wordEntry.Word.Id;
        }
        
        /// <summary>
        /// Length of the word clip in seconds, or 0 without a source or clip; the controller adds
        /// it to its wait before submitting a correct answer.
        /// </summary>
        public float GetClipTime()
        {
            if (!audioSource) return 0;
            if (!audioSource.clip) return 0;
            return audioSource.clip.length;
        }

        public void PlayAudio()
        {
            if (isBeingDragged) return;
            if (!audioSource) return;
            if (!audioSource.clip) return;
            if (audioSource.isPlaying) return;
            // StopAudio stops every source in the scene, this one included, but this one was just
            // checked as not playing, so in effect other sounds are cut before this clip starts.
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
