/*
 * Drives the download-mode dialog as a one-shot prompt. Open makes a fresh completion source and
 * shows the view with the given mode pre-selected, and the caller then awaits WaitForCompletion.
 * Button listeners are attached in Start and detached in OnDestroy. Confirm completes the task
 * with the selected radio button's mode but leaves the view open for the caller to Close, while
 * Cancel marks the task canceled and hides the view itself.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DownloadMode
{
    public class DownloadModeController : MonoBehaviour
    {
        [Inject] private DownloadModeView view;
        
        private UniTaskCompletionSource<DownloadModeResult> completionSource;

        private void Start()
        {
            AddListeners();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        public UniTask Open(bool canCancel, DownloadMode populatedDownloadMode)
        {
            // A new source on each Open, so a result from an earlier prompt never completes the
            // current wait.
            InitializeCompletionSource();
            view.Show(populatedDownloadMode);
            view.ShowCancelButton(canCancel);
            return UniTask.CompletedTask;
        }

        public UniTask Close()
        {
            view.Hide();
            return UniTask.CompletedTask;
        }
        
        private void AddListeners()
        {
            view.CancelButton.onClick.AddListener(HandleCancelButton);
            view.ConfirmButton.onClick.AddListener(HandleConfirmButton);
        }
        
        private void RemoveListeners()
        {
            view.CancelButton.onClick.RemoveListener(HandleCancelButton);
            view.ConfirmButton.onClick.RemoveListener(HandleConfirmButton);
        }

        private void InitializeCompletionSource()
        {
            completionSource = new UniTaskCompletionSource<DownloadModeResult>();
        }

        private void HandleCancelButton()
        {
            // The ?. turns a click before any Open into a no-op. A canceled UniTask makes its
            // awaiter throw OperationCanceledException instead of returning a result.
            completionSource?.TrySetCanceled();
            Close();
        }

        private void HandleConfirmButton()
        {
            var selectedButton = view.RadioButtons.FirstOrDefault(b => b.Selected);
            var result = new DownloadModeResult(DownloadModeResult.ResultState.Confirmed, selectedButton.DownloadMode);
            completionSource?.TrySetResult(result);
        }
        
        public UniTask<DownloadModeResult> WaitForCompletion()
        {
            // Valid only after Open, because before it completionSource is null.
            return completionSource.Task;
        }
    }
}
