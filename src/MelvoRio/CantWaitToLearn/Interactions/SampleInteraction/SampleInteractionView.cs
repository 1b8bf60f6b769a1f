/*
 * Presents the sample interaction: it puts the question text on a question panel, can play the
 * panel's show animation, and exposes the two answer buttons as a single stream.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Interactions.Shared.QuestionPanel;

namespace MelvoRio.CantWaitToLearn.Interactions.SampleInteraction
{
    public class SampleInteractionView : MonoBehaviour
    {
        
        [SerializeField] private QuestionPanelView questionPanelView;
        [SerializeField] protected Button correctButton;
        [SerializeField] protected Button incorrectButton;
        /// <summary>
        /// The correct button emits true and the incorrect one false; each read of this property
        /// builds a new merged observable.
        /// </summary>
        public IObservable<bool> ActionSubmitAsObservable => Observable.Merge(correctButton.OnClickAsObservable().Select(_ => true), incorrectButton.OnClickAsObservable().Select(_ => false));

        // Init the prefab with data (question text, answer text, etc...)
        public void Init(SampleInteractionData data)
        {
            questionPanelView.SetQuestion(data.Question);
        }
        
        public void PlayQuestionPanelEnlarge()
        {
            questionPanelView.PlayShowAnimation(true);
        }
    }
}
