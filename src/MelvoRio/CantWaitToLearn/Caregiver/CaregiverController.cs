/*
 * Runs the caregiver accounts and settings panels by wiring view events to user-service calls,
 * scene loads and click sounds. Initialize subscribes the handlers and starts the asynchronous
 * view setup, which depends on whether the game is in classroom mode; LateDispose detaches the
 * account-view handlers and the event listener. Removing an account takes two steps: OnRemove
 * stores the profile in accountToRemove, and the accept or cancel handler then acts on it. Several
 * actions show the global loader, load a scene in Single mode and take the new scene's DiContainer
 * from the load callback to resolve objects in that scene.
 */
using System;
using Cdm.Authentication.Clients;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using Syvovo.Events;
using Syvovo.ScreenTransition;
using RSG;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.HUD;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public class CaregiverController : IInitializable, ILateDisposable
    {
        [Inject] IUserDataProvider userDataProvider;
        [Inject] AccountsPanelView accountsView;
        [Inject] SettingsPanelView settingsPanelView;

        /// <summary>
        /// The Id picks the FadeLoaderView bound under LoaderInstances.GlobalLoader. Every scene
        /// switch in this class puts that loader up first.
        /// </summary>
        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected FadeLoaderView globalLoaderView;

        [Inject] protected ZenjectSceneLoader sceneLoader;
        [Inject] UserDashboardView userDashboardView;
        [Inject] UserDashboardController userDashboardController;

        [Inject] IUserService userService;
        [Inject] AudioController audioController;
        [Inject] ProgrammeLibrary programmeLibrary;
        [Inject] LaunchDownloadableContentCommand.Factory launchDownloadContentFactory;
        [Inject] LaunchDownloadModeCommand.Factory launchDownloadModeFactory;
        [Inject] IEventDispatcher eventDispatcher;
        [Inject] DownloadModeModel downloadModeModel;
        [Inject] GameContextController gameContextController;
        [Inject] private GoogleDataService googleDataService;

        /// <summary>
        /// Raised only for an active account, after LogInAs has finished and selectedAccount has
        /// been set.
        /// </summary>
        public Action OnUserSelected { get; set; }

        UserProfileData selectedAccount;
        /// <summary>
        /// Holds the profile chosen in OnRemove until the confirmation is accepted or cancelled.
        /// </summary>
        UserProfileData accountToRemove;

        public void Initialize()
        {
            accountsView.OnEditAccount += OnEditAccount;
            accountsView.OnNewAccount += LoadOnBoarding;
            accountsView.OnRemovePressed += OnRemove;
            accountsView.OnAcceptConfirmation += OnConfirmationAccepted;
            accountsView.OnCancelConfirmation += OnConfirmationCancelled;
            accountsView.OnUserSelected += OnAccountSelected;
            settingsPanelView.OnMoreInfo += OnMoreInfo;
            settingsPanelView.OnPrivacyPolicy += OnPrivacyPolicy;
            settingsPanelView.OnEditContextInformation += OnEditContextInformation;
            settingsPanelView.OnEditDownloadMode += OnEditDownloadMode;
            settingsPanelView.OnLogout += OnLogout;

            // Each press carries a profile id and a new grade id, which are passed to the accounts
            // view so its list shows the change.
            userDashboardView.OnButtonChangeGradePressRX.Subscribe(data =>
            {
                var (userProfileId, newGradeId) = data;
                accountsView.ChangeGrade(userProfileId, newGradeId);
            });

            // Runs without being awaited, so Initialize returns before either view has finished
            // initialising.
            InitializeAccountsView().Forget();

            eventDispatcher.AddEventListener<DownloadModeChangedEvent>(HandleDownloadModeChanged);

        }

        private async UniTaskVoid InitializeAccountsView()
        {
            // Classroom mode hides the account button panel and shows the logout button; outside
            // classroom mode it is the other way round.
            accountsView.ShowButtonPanel(!gameContextController.IsInClassroomMode);
            settingsPanelView.ShowLogoutButton(gameContextController.IsInClassroomMode);

            // The accounts view is awaited first, so the settings panel initialises only after it.
            await accountsView.Initialize(gameContextController.IsInClassroomMode);
            await settingsPanelView.Initialize();
        }

        private void OnLogout()
        {
            LogOutGoogleClassroom().Forget();
        }

        private async UniTask LogOutGoogleClassroom()
        {
            // The loader covers the screen while the user logs out and the scene changes. Google
            // data is reset after logout, before ChooseContext loads.
            await globalLoaderView.ShowAsync();

            await userService.LogOut();

            googleDataService.Reset();

            await sceneLoader.LoadSceneAsync("ChooseContext");
        }

        private void OnMoreInfo()
        {
            // If there is no library or no current programme, the null-conditionals pass null as
            // the URL.
            Application.OpenURL(programmeLibrary?.CurrentProgramme?.MoreInfoUrl);
        }

        private void OnPrivacyPolicy()
        {
            Application.OpenURL(programmeLibrary?.CurrentProgramme?.PrivacyPolicyUrl);
        }

        void OnEditContextInformation()
        {
            // The scene name is captured before any load so the back action can reload this same
            // scene.
            var currentSceneName = SceneManager.GetActiveScene().name;

            // The load callback receives the new scene's container and stores it in the local
            // variable, which is returned once the load operation completes.
            async UniTask<DiContainer> LoadContextInfoSceneAsync(string scene)
            {
                DiContainer Container = null;
                await sceneLoader.LoadSceneAsync(scene, LoadSceneMode.Single, container => Container = container).AsAsyncOperationObservable();
                return Container;
            }

            // The back action reloads the original scene and opens the caregiver panel on that
            // scene's HUDController.
            async void GoToHudPanel() => (await LoadContextInfoSceneAsync(currentSceneName)).Resolve<HUDController>().GotoCaregiverPanelView();

            // After a 0.1 second delay the loader is shown. When its promise resolves,
            // ContextInformation loads, gets its back action and moves to the next screen.
            globalLoaderView.ShowWithDelay(0.1f).Then(async () =>
            {
                var Container = await LoadContextInfoSceneAsync("ContextInformation");
                Container.Resolve<ContextInformationController>().AssignBackAction(GoToHudPanel);
                Container.Resolve<ContextInformationView>().NextScreen(true);
            });
        }

        void OnEditDownloadMode()
        {
            PromptEditDownloadMode().Forget();
        }

        private async UniTaskVoid PromptEditDownloadMode()
        {
            // A null NewDownloadMode means no new mode was returned, and the settings text is then
            // left unchanged.
            var result = await launchDownloadModeFactory.Create().PromptDownloadModeSelection(true, true);
            if (result.NewDownloadMode != null)
            {
                settingsPanelView.UpdateDownloadModeText(result.NewDownloadMode.Value);
            }
        }

        /// <summary>
        /// The click sound plays for every selection. For an active account it plays only after the
        /// login has completed.
        /// </summary>
        async void OnAccountSelected(Guid username, bool active)
        {
            if (active)
            {
                var accountData = await userService.LogInAs(username);
                selectedAccount = accountData;
                OnUserSelected?.Invoke();
            }
            audioController.PlaySfx(AudioIds.Click, false);
        }

        /// <summary>
        /// Loads the scene whose name userService.GameworldScene supplies.
        /// </summary>
        void OnBackButtonPressed()
        {
            audioController.PlaySfx(AudioIds.Click, false);
            sceneLoader.LoadScene(userService.GameworldScene);
        }

        void OnRemove(Guid id)
        {
            // The profile is looked up by id in the dictionary of all profiles, blocking on the
            // task's Result. Its name fills the confirmation prompt.
            accountToRemove = userDataProvider.GetAllProfiles().Result[id];
            audioController.PlaySfx(AudioIds.Click, false);
            accountsView.ShowRemoveConfirmation(true, accountToRemove.PlayerName.Value);
        }

        void OnConfirmationCancelled()
        {
            audioController.PlaySfx(AudioIds.Click, false);
            // Hides the prompt, and OnTryRemove(false) tells the view that the removal attempt has
            // ended.
            accountsView.ShowRemoveConfirmation(false, String.Empty);
            accountsView.OnTryRemove?.Invoke(false);
        }

        async void OnConfirmationAccepted()
        {
            audioController.PlaySfx(AudioIds.Click, false);
            // The account is removed from the service before the view. If no profiles remain
            // afterwards, the user is sent to onboarding to create one.
            await userService.RemoveUserAccount(accountToRemove.PlayerGuid.Value);
            accountsView.RemoveAccount(accountToRemove.PlayerGuid.Value);
            accountsView.ShowRemoveConfirmation(false, accountToRemove.PlayerName.Value);
            accountsView.OnTryRemove?.Invoke(false);
            var profiles = await userDataProvider.GetAllProfiles();
            if (profiles.Count <= 0)
            {
                LoadOnBoarding();
            }
        }

        private void LoadOnBoarding()
        {
            var currentSceneName = SceneManager.GetActiveScene().name;
            audioController.PlaySfx(AudioIds.Click, false);
            // The current account id is taken before the logout so that the onboarding back button
            // can log that account in again.
            var currentAccountId = userService.Profile.PlayerGuid.Value;

            async UniTask<DiContainer> LoadOnboardAsync(string scene)
            {
                DiContainer Container = null;
                await sceneLoader.LoadSceneAsync(scene, LoadSceneMode.Single, container => Container = container).AsAsyncOperationObservable();
                return Container;
            }

            async UniTaskVoid InitialiseOnboardingPopup(DiContainer Container)
            {
                var onboardingView = Container.Resolve<OnboardingView>();
                // The back button is wired only when profiles are available to go back to.
                if (await userService.HasAvailableProfiles())
                {
                    onboardingView.OnTapBackButton = GoBackToCurrentAccount;
                }

                async void GoBackToCurrentAccount()
                {
                    audioController.PlayOneShot(AudioIds.Click);
                    userService.LogInAs(currentAccountId);
                    (await LoadOnboardAsync(currentSceneName)).Resolve<HUDController>().GotoCaregiverPanelView();
                }
            }

            // Logs the user out first, then loads the Onboarding scene and sets up its popup with
            // the new container.
            async void LogOutToOnBoarding()
            {
                await userService.LogOut();
                var Container = await LoadOnboardAsync("Onboarding");
                InitialiseOnboardingPopup(Container);
            }

            // The loader is shown after a 0.1 second delay, and the logout and onboarding sequence
            // starts when its promise resolves.
            globalLoaderView.ShowWithDelay(0.1f).Then(LogOutToOnBoarding);
        }

        void OnEditAccount(Guid id)
        {
            audioController.PlaySfx(AudioIds.Click, false);
            // Behind the loader, the dashboard is shown, its grade view is reset for the chosen
            // account, and then the loader is hidden.
            globalLoaderView.ShowWithDelay(0.1f).Then(() =>
            {
                userDashboardController.ShowUserDashboard(true);
                userDashboardController.ResetGradeView(id);
                globalLoaderView.Hide();
            });
        }

        void HandleDownloadModeChanged(DownloadModeChangedEvent evt)
        {
        }

        public void LateDispose()
        {
            // Detaches the account-view handlers and the download-mode listener so the views stop
            // calling into this controller after disposal.
            accountsView.OnEditAccount -= OnEditAccount;
            accountsView.OnNewAccount -= LoadOnBoarding;
            accountsView.OnRemovePressed -= OnRemove;
            accountsView.OnAcceptConfirmation -= OnConfirmationAccepted;
            accountsView.OnCancelConfirmation -= OnConfirmationCancelled;
            accountsView.OnUserSelected -= OnAccountSelected;
            accountsView.OnBackButton -= OnBackButtonPressed;
            accountsView.OnPrivacyPolicy -= OnPrivacyPolicy;
            eventDispatcher.RemoveEventListener<DownloadModeChangedEvent>(HandleDownloadModeChanged);
        }
    }
}
