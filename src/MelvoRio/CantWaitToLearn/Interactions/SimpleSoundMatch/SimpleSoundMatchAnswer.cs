/*
 * An answer tile for the sound-match round that shows either text or an image, can load its own
 * audio, and records whether it is being dragged. Init must run first: it stores the answer id,
 * picks text or image, fills that content and subscribes to the drag events of the
 * DragAndDropAnswer on the same GameObject. A drag only counts once it has lasted 0.3 seconds.
 * When the drag ends, the flag clears one frame later and any pending timer is disposed.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch
{
    public class SimpleSoundMatchAnswer : SoundButton
    {
        [Inject] private WordsPhonicsLettersMediaProvider mediaProvider;
        
        [SerializeField] private Image answerImage;
        [SerializeField] private TMP_Text answerText;
        [SerializeField] private GameObject outline;

        private string answerId;

        private bool isBeingDragged;
        
        private IDisposable clickDelay;
        
        /// <summary>
        /// Each call adds two new drag subscriptions, bound to this component's lifetime by
        /// AddTo(this), so calling Init twice doubles the handlers.
        /// </summary>
        public async UniTask Init(SimpleSoundMatchInteractionData interactionData, SimpleSoundMatchPracticeData.AnswerData answerData)
        {
            answerId = answerData.AnswerId;
            
            var answerContentType = interactionData.AnswersContentType;
            var answerAudioContentType = interactionData.AnswersAudioType;

            answerText.gameObject.SetActive(answerContentType == SimpleSoundMatchContentType.Text);
            // Every content type other than Text shows the image object, even a type that the
            // switch below does not fill.
            answerImage.gameObject.SetActive(!(answerContentType == SimpleSoundMatchContentType.Text));

            // The base SoundButton.Init is awaited only when the answer audio type is Audio;
            // otherwise the tile gets no playable entry here.
            if(answerAudioContentType == SimpleSoundMatchContentType.Audio)
            {
                await Init(answerData.AnswerPlayableEntry);
            }
            
            switch (answerContentType)
            {
                case SimpleSoundMatchContentType.Image:
                    // Image answers set the tint to white and show the outline, while text answers
                    // hide it.
                    answerImage.color = Color.white;
                    answerImage.sprite = await mediaProvider.GetWordImage(answerData.AnswerImage);

                    outline.SetActive(true);
                    break;
                case SimpleSoundMatchContentType.Text:
                    answerText.text = answerData.AnswerText;
                    
                    outline.SetActive(false);
                    break;
            }
            
            DragAndDropAnswer draggableAnswer = GetComponent<DragAndDropAnswer>();
            
            draggableAnswer
                .OnDragEventRX
                .Where(evt => evt == DragEventType.OnBegin)
                .Subscribe(a =>
                {
                    // If the drag ends before 0.3 s, the timer is disposed and isBeingDragged
                    // never becomes true. If the drag lasts, for example, 0.5 s, the flag is set
                    // at 0.3 s.
                    clickDelay = Observable.Timer(TimeSpan.FromSeconds(0.3f))
                        .Subscribe(_=>
                        {
                            isBeingDragged = true;
                        });
                    
                })
                .AddTo(this);
            
            draggableAnswer
                .OnDragEventRX
                .Where(evt => evt == DragEventType.OnEnd)
                .Subscribe(a =>
                {
                    if (isBeingDragged)
                    {
                        // The flag stays true for the rest of the frame in which the drag ended
                        // and is cleared on the next frame.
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
                    
                })
                .AddTo(this);
        }

        /// <summary>
        /// Returns the id stored by Init, which is null if Init has not run.
        /// </summary>
        public string GetTargetId()
        {
            return answerId;
        }
    }
}
