/*
 * The settings panel in the caregiver menu. Initialize connects its buttons to public Action hooks
 * that the owning code assigns. One frame later it fills in the game context text and the download
 * mode label. The context text is fetched from the localization provider using the game context
 * string saved in player prefs and the current language. The download mode label is set by giving
 * its localized text field the key mapped from the current mode.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using Polyglot;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public class SettingsPanelView : MonoBehaviour
    {
        [Inject] private IUserService userService;
        [Inject] private LocalizationProvider localizationProvider;
        [Inject] private ProgressProvider progressProvider;
        [Inject] private IUserDataProvider userDataProvider;
        
        [Inject] private DownloadModeModel downloadModeModel;
        
        [Inject] private ProgrammeLibrary programmeLibrary;

        /// <summary>
        /// Each Action hook is optional. A click whose hook is unassigned does nothing.
        /// </summary>
        public Action OnMoreInfo { get; set; }
        [SerializeField] private Button moreInfoButton;

        public Action OnPrivacyPolicy { get; set; }
        [SerializeField] private Button privacyPolicyButton;
        
        [SerializeField] private Button editContextInformationButton;
        
        [SerializeField] private Button logoutButton;
        
        public Action OnEditContextInformation { get; set; }
        [SerializeField] private LocalizedTextMeshProUGUI contextInformationTextField;
        public Action OnEditDownloadMode { get; set; }
        [SerializeField] private Button editDownloadModeButton;
        [SerializeField] private LocalizedTextMeshProUGUI downloadModeTextField;

        /// <summary>
        /// Set by the owning code. Initialize does not change the button's visibility.
        /// </summary>
        public void ShowLogoutButton(bool show)
        {
            logoutButton.gameObject.SetActive(show);
        }

        public Action OnLogout { get; set; }

        /// <summary>
        /// Adds listeners on every call, so calling it twice makes each click fire its hook twice.
        /// </summary>
        public async UniTask Initialize()
        {
            moreInfoButton.onClick.AddListener(OnMoreInfoClick);
            privacyPolicyButton.onClick.AddListener(OnPrivacyPolicyClick);
            editContextInformationButton.onClick.AddListener(EditContextInformationButton);
            editDownloadModeButton.onClick.AddListener(HandleEditDownloadModeButton);
            logoutButton.onClick.AddListener(OnLogoutButtonClick);

            //Ensure localisation is updated before setting language drop down
            //There is a race condition in which the update method has sometimes not been called before setting the dropdown value.
            Observable.TimerFrame(1).Subscribe(_ =>
            {
                var gameContext = PlayerPrefsUtils.GetString(PlayerPrefStrings.GameContext);
                Language language = localizationProvider.GetCurrentLanguage();
                var contextValue = localizationProvider.GetText(gameContext, language);
                // The looked-up text is passed as a parameter to the field, not as its key.
                contextInformationTextField.SetParameters(contextValue);
                UpdateDownloadModeText(downloadModeModel.DownloadMode);
            });
        }

        /// <summary>
        /// Called once from Initialize, and can be called again to refresh the label after the
        /// download mode changes.
        /// </summary>
        public void UpdateDownloadModeText(DownloadMode.DownloadMode downloadMode)
        {
            var language = localizationProvider.GetCurrentLanguage();
            var downloadModeCoreLocalisationKey = DownloadModeModel.DownloadModeToLocalisationKey[downloadMode];
            
            // Assigns the key rather than a finished string, so the localized field produces the
            // text for it.
            downloadModeTextField.Key = downloadModeCoreLocalisationKey;
        }

        /// <summary>
        /// Each click handler forwards to its Action only when one is assigned.
        /// </summary>
        private void OnPrivacyPolicyClick()
        {
            OnPrivacyPolicy?.Invoke();
        }

        private void EditContextInformationButton()
        {
            OnEditContextInformation?.Invoke();
        }

        private void HandleEditDownloadModeButton()
        {
            OnEditDownloadMode?.Invoke();
        }

        private void OnMoreInfoClick()
        {
            OnMoreInfo?.Invoke();
        }

        private void OnLogoutButtonClick()
        {
            OnLogout?.Invoke();
        }
    }
}
