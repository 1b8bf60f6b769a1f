/*
 * Passive view of the download-mode dialog. It exposes its buttons and radio buttons for the
 * controller to wire, and hides itself in Awake, so the prefab instance starts inactive. Show
 * pre-selects the radio button that matches the given mode before activating the GameObject; Hide
 * only deactivates it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.DownloadMode
{
    public class DownloadModeView : MonoBehaviour
    {
        public Button CancelButton => cancelButton;
        public Button ConfirmButton => confirmButton;
        public List<DownloadModeRadioButton> RadioButtons => radioButtons;
        
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button confirmButton;

        [SerializeField] private List<DownloadModeRadioButton> radioButtons;

        private void Awake()
        {
            Hide();
        }

        public void Show(DownloadMode populatedDownloadMode)
        {
            PreSelectDownloadMode(populatedDownloadMode);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ShowCancelButton(bool show)
        {
            cancelButton.gameObject.SetActive(show);
        }
        
        private void PreSelectDownloadMode(DownloadMode downloadMode)
        {
            // If no button matches, nothing is selected here and the buttons keep their current
            // state.
            var radioButton = radioButtons.FirstOrDefault(b => b.DownloadMode == downloadMode);
            // Unity's object-to-bool conversion, which is false for null.
            if (radioButton)
            {
                radioButton.SetSelected(true);
            }
        }
    }
}
