/*
 * Shows a confirm/cancel panel and hands the caller's choice back as an awaitable result.
 * PromptConfirmation sets the description text from the view data, activates the panel and returns
 * the task of a fresh completion source. The button subscriptions made in Start resolve that task
 * as Confirmed or Cancelled and hide the panel. A prompt issued while an earlier one is still
 * pending first resolves the earlier one as Aborted.
 */
using System;
using Polyglot;
using UniRx;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Placement.Model;

namespace MelvoRio.CantWaitToLearn.Placement.View
{
    public class PlacementPanelConfirmationView : MonoBehaviour
    {
        [SerializeField] private LocalizedTextMeshProUGUI descriptionTextField;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button cancelButton;
        
        /// <summary>
        /// Replaced on each prompt; both button handlers resolve whichever source is current at
        /// click time.
        /// </summary>
        private UniTaskCompletionSource<PlacementConfirmationResult> completionSource;

        private void Start()
        {
            confirmButton.OnClickAsObservable().Subscribe(_ =>
            {
                var result = new PlacementConfirmationResult(PlacementConfirmationResult.ResultState.Confirmed);
                completionSource.TrySetResult(result);
                gameObject.SetActive(false);
            }).AddTo(this);
            cancelButton.OnClickAsObservable().Subscribe(_ =>
            {
                var result = new PlacementConfirmationResult(PlacementConfirmationResult.ResultState.Cancelled);
                completionSource.TrySetResult(result);
                gameObject.SetActive(false);
            }).AddTo(this);
        }

        public UniTask<PlacementConfirmationResult> PromptConfirmation(PlacementViewData placementViewData)
        {
            InitializeCompletionSource();
            
            gameObject.SetActive(true);
            
            descriptionTextField.Key = placementViewData.ConfirmationLocalizationKey;
            descriptionTextField.SetParameters(placementViewData.ConfirmationLocalizationParameters);

            return completionSource.Task;
        }

        private void InitializeCompletionSource()
        {
            // Resolving the pending task as Aborted lets an earlier awaiter continue instead of
            // waiting on a source that is about to be dropped.
            if (completionSource != null && completionSource.Task.Status == UniTaskStatus.Pending)
            {
                completionSource.TrySetResult(new PlacementConfirmationResult(PlacementConfirmationResult.ResultState.Aborted));
            }
            
            completionSource = new UniTaskCompletionSource<PlacementConfirmationResult>();
        }
    }

    /// <summary>
    /// Outcome of one prompt; Aborted means a newer prompt replaced it before either button was
    /// pressed.
    /// </summary>
    public class PlacementConfirmationResult
    {
        public enum ResultState
        {
            Cancelled,
            Confirmed,
            Aborted
        }
        
        public ResultState State { get; }

        public PlacementConfirmationResult(ResultState result)
        {
            State = result;
        }
    }
}
