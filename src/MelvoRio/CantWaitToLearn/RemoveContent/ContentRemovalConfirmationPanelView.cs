/*
 * Confirmation panel for removing content. It starts hidden and is shown or hidden by toggling its
 * GameObject. It displays the amount to remove through a localized text parameter, and it exposes
 * its cancel and confirm buttons so a controller can subscribe to them and hide the cancel button.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Polyglot;
using MelvoRio.CantWaitToLearn.Localization;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.RemoteContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.RemoveContent
{
    public class ContentRemovalConfirmationPanelView : MonoBehaviour
    {
        [SerializeField]
        private LocalizedTextMeshProUGUI _confirmationTextField;
        
        [SerializeField]
        private Button _cancelButton;
        
        [SerializeField]
        private Button _confirmButton;
        
        [Inject]
        private LocalizationProvider localizationProvider;
        
        public Button CancelButton => _cancelButton;
        public Button ConfirmButton => _confirmButton;

        private void Awake()
        {
            // Hidden on Awake so the panel only appears after an explicit Show; Hide finishes
            // synchronously, so discarding its task loses nothing.
            Hide().Forget();
        }

        public async UniTask Show()
        {
            gameObject.SetActive(true);
            await UniTask.CompletedTask;
        }

        public async UniTask Hide()
        {
            gameObject.SetActive(false);
            await UniTask.CompletedTask;
        }
        
        /// <summary>
        /// Size is in whole megabytes and is set as the parameter of the localized text, so each
        /// call replaces the previous one.
        /// </summary>
        public void SetContentSize(long size)
        {
            _confirmationTextField.SetParameters((float)size);
        }
        
        public void SetCancelButtonActive(bool active)
        {
            _cancelButton.gameObject.SetActive(active);
        }
    }
}
