/*
 * Drives a draggable answer tile that shows a phonic's subtitle and plays its sound on click,
 * while keeping drags from also counting as clicks. Init loads the first audio clip for the phonic
 * and subscribes to the sibling DragAndDropAnswer's drag events. The isBeingDragged flag that
 * those events maintain is what PlayAudio checks before playing.
 */
using UnityEngine.UI;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Linq;
using TMPro;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using UniRx;
using MelvoRio.CantWaitToLearn.Helper;
using Zenject;
using System;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG35
{
    public class RMG35DragAndDropAnswer : MonoBehaviour
    {
        [Inject] private InteractionAudioHelper audioHelper;

        [SerializeField] private Button button;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private TMP_Text answerText;

        private bool isBeingDragged;
        private IDisposable clickDelay;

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

        public async UniTask Init(PhonicEntry phoneme)
        {

            answerText.text = phoneme.Subtitles;
            audioSource.clip = (await audioHelper.GetAudioClipsForPlayableEntry(phoneme)).FirstOrDefault();
            DragAndDropAnswer answer = GetComponent<DragAndDropAnswer>();
            answer.OnDragEventRX
                .Where(evt => evt == DragEventType.OnBegin)
                .Subscribe(_ =>
                {
                    // A press only counts as a drag once it has lasted 0.3 seconds. Released after
                    // 0.1 s, the timer is disposed on OnEnd before it fires, and the click still
                    // plays audio. Held for 0.5 s, the flag is set and the click on release is
                    // ignored.
                    clickDelay = Observable.Timer(TimeSpan.FromSeconds(0.3f)).Subscribe(x =>
                    {
                        isBeingDragged = true;
                    });
                })
                .AddTo(this);

            answer.OnDragEventRX
                    .Where(evt => evt == DragEventType.OnEnd)
                    .Subscribe(_ =>
                    {
                        // Even though we're using Timer(... Frame), it could still be that the player double clicks and the second time the phrase is being played before the OnEnd is there.
                        // This ensures we don't play the phrase when the dragEventType == OnEnd.
                        if (isBeingDragged)
                        {
                            // The flag is cleared one frame later rather than at once, so a click
                            // delivered in the same frame as the drag end still sees it set.
                            Observable.TimerFrame(1).Subscribe(x =>
                            {
                                isBeingDragged = false;
                                clickDelay?.Dispose();
                            });

                        }
                        else
                        {
                            // Cancels the pending timer so a short press doesn't turn into a drag
                            // after release.
                            clickDelay?.Dispose();
                        }
                    })
                    .AddTo(this);
        }

        public void PlayAudio()
        {
            if(isBeingDragged)
            {
                return;
            }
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
