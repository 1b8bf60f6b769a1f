/*
 * Scene view for startup: it passes progress calls on to the loading bar and shows the
 * update-available panel, whose start button StartupController subscribes to.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;
using UniRx;
using MelvoRio.CantWaitToLearn.Splash;
using TMPro;
using Color = UnityEngine.Color;

namespace MelvoRio.CantWaitToLearn.Startup
{
    public class StartupView : MonoBehaviour
    {
        [SerializeField]
        protected LoadingBarView loadingBarView;

        [Header("Update Available Panel")]
        [SerializeField]
        private GameObject updateAvailablePanel = null;

        [SerializeField]
        private Button startUpdateButton = null;

        public Button StartUpdateButton => startUpdateButton;

        /// <summary>
        /// Hides the loading bar on Awake, and StartupController.Start hides it again when startup
        /// begins.
        /// </summary>
        protected void Awake()
        {
            ShowLoadingBar(false);
        }

        public void ShowProgressText()
        {
            loadingBarView.ShowProgressText();
        }

        /// <summary>
        /// The value is a fraction, with 0 as empty and 1 as full, as the parameter name states.
        /// </summary>
        public void UpdateLoader(float percentage01)
		{
            loadingBarView.UpdateLoader(percentage01);
        }

        public void UpdateDownloadProgressText(float downloadCurrent, float downloadTotal)
        {
            loadingBarView.UpdateDownloadProgressText(downloadCurrent, downloadTotal);
        }
        
        public void ShowProcessingDownloadedDataMessage()
        {
            loadingBarView.ShowProcessingDownloadedDataMessage();
        }

        /// <summary>
        /// Only switches the panel's GameObject on or off; the button inside it is exposed
        /// separately through StartUpdateButton.
        /// </summary>
        public void ShowUpdatePanel(bool show)
        {
            updateAvailablePanel.SetActive(show);
        }

        public void ShowLoadingBar(bool show)
        {
            loadingBarView.ShowLoader(show);
        }
    }
}
