/*
 * Runs the app's startup sequence on a scene object and then hands off to the first real scene.
 * Start calls StartupGame, which runs its steps in a fixed order: local migrations, remote
 * configuration, the programme library, localization, content status, demo and update downloads,
 * user data, and tracking. Most steps read state that an earlier step leaves in shared services,
 * such as the programme library or the remote content status, so the order matters. StartGame then
 * picks the next scene from the feature flags and the player prefs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Zenject;
using UniRx;
using Cysharp.Threading.Tasks;
using Cdm.Authentication.Clients;
using Cdm.Authentication.Browser;
using Syvovo.ScreenTransition;
using Syvovo.Events;
using Syvovo.Version;
using MelvoRio.CantWaitToLearn.AppSupport;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Classroom;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.LocalDebugContent;
using MelvoRio.CantWaitToLearn.Network;
using MelvoRio.CantWaitToLearn.Network.Events;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Util;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Splash;
using MelvoRio.CantWaitToLearn.Storage;
using MelvoRio.CantWaitToLearn.ExperienceApi.Controller;
using MelvoRio.CantWaitToLearn.PlaySession.Controller;
using MelvoRio.CantWaitToLearn.Analytics;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.User.Migration;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.RemoveContent;
using SemanticVersioning;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Utils;
using Newtonsoft.Json.Linq;

namespace MelvoRio.CantWaitToLearn.Startup
{
    using Programme = MelvoRio.CantWaitToLearn.Programme.Model.Programme;
    public class StartupController : MonoBehaviour
    {
        [Inject]
        protected StartupView startupView;

        [Inject]
        protected IRemoteConfigurationController remoteConfigurationController;

        [Inject]
        protected RemoteConfigurationProvider remoteConfigurationProvider;

        [Inject]
        private readonly IRemoteContentService remoteContentService;

        [Inject]
        protected FetchRemoteContentCommand.Factory fetchRemoteContentFactory;

        [Inject]
        protected LocalizationProvider localizationProvider;

        [Inject]
        protected FetchAppLocalizationCommand.Factory fetchLocalizationFactory;

        [Inject]
        protected FetchLocalDebugContentComand.Factory fetchLocalDebugContentFactory;

        [Inject]
        protected ZenjectSceneLoader sceneLoader;

        [Inject]
        protected IUserService userService;

        [Inject]
        protected TrackingService trackingService;

        [Inject]
        protected IExperienceApiService experienceApiService;

        [Inject]
        protected PlaySessionController playSessionController;

        [Inject]
        protected IEventDispatcher eventDispatcher;

        /// <summary>
        /// Bound under the GlobalLoader id; it is hidden when startup begins and shown again before
        /// each scene load or content download.
        /// </summary>
        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected FadeLoaderView globalLoaderView;

        /// <summary>
        /// Shared library that InitializeProgrammesFromRemoteConfig fills and that StartupGame
        /// reads back as the programme list.
        /// </summary>
        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;
        [Inject]
        private readonly UserDataMigrator userDataMigrator;
        [Inject]
        private readonly IContentCacheMigrator contentCacheMigrator;
        [Inject]
        private readonly LocalDebugContentConfig localDebugContentConfig;
        [Inject]
        private AppVersion appVersion;
        [Inject]
        private IUserDataProvider userDataProvider;

        [Inject]
        private CaregiverLockView caregiverlockView;
        [Inject]
        private CaregiverLockController caregiverlockController;

        [Inject]
        private LaunchDownloadableContentCommand.Factory launchDownloadContentFactory;

        [Inject]
        private LaunchDownloadModeCommand.Factory launchDownloadModeCommandFactory;

        [Inject]
        private LaunchRemoveContentFlowCommand.Factory launchRemoveContentFlowCommandFactory;

        [Inject]
        private FeatureFlags featureFlags;

        [Inject]
        protected GameContextController gameContextController;

        [Inject]
        protected ClassDataProvider classDataProvider;

        [Inject]
        protected AzureContainerStorageService azureContainerStorageService;
        /// <summary>
        /// A missing required connection is reported through its own event and is not rethrown. Any
        /// other exception raises the generic blocking error and is then rethrown.
        /// </summary>
        protected async UniTaskVoid Start()
		{
            startupView.ShowLoadingBar(false);
            eventDispatcher.DispatchEvent(new TrackScreenEvent("Startup"));
            try
            {
                await StartupGame();
            }
            catch (RequiredConnectionNotAvailableException)
            {
                eventDispatcher.DispatchEvent(new RequiredConnectionNotAvailableEvent());
            }
            catch (Exception)
            {
                eventDispatcher.DispatchEvent(new BlockingErrorEvent("generic-error-title", "generic-error-message", false));
                throw;
            }
        }

        /// <summary>
        /// Returns early, before any programme or user setup, when the remote config demands a
        /// critical update.
        /// </summary>
        protected async UniTask StartupGame()
        {
            await globalLoaderView.HideAsync(true);

            Input.multiTouchEnabled = false;

            localizationProvider.LoadPersistedAppLocalization();

            // Cache migrations run before the remote config is fetched and before any content
            // status is read.
            await contentCacheMigrator.ExecuteMigrations();

            await LoadRemoteConfig();

            if (remoteConfigurationController.IsCriticalUpdateNeeded())
            {
                remoteConfigurationController.TriggerUpdateNeeded();
                return;
            }

            // The null-conditional operators pass null on to InitializeProgrammesFromRemoteConfig
            // when either the provider or its config is missing.
            CWTLRemoteConfig remoteConfig = remoteConfigurationProvider?.GetRemoteConfig();
            await InitializeProgrammesFromRemoteConfig(remoteConfig?.Programmes);

            await FetchAppLocalization();

            // Read after InitializeProgrammesFromRemoteConfig, so the list includes the programmes
            // it just added.
            var programmes = programmeLibrary.Programmes;
            await contentCacheMigrator.ExecuteMigrateToChunksManifests(programmes);
            // The demo download step and the update filter below both query the status refreshed
            // here.
            await remoteContentService.RefreshRemoteContentStatus(programmes);

            await DownloadOrUpdateDemoContent(programmes);

            // The flag defaults to true, so the cleanup runs on a first launch. It is cleared
            // before the cleanup runs, so a failing cleanup is not retried on the next launch.
            if(PlayerPrefsUtils.GetBool(PlayerPrefBools.QueueCleanUnusedContentAtStartup, true))
            {
                PlayerPrefsUtils.SetBool(PlayerPrefBools.QueueCleanUnusedContentAtStartup, false);
                
                try
                {
                    Debug.Log($"[{GetType().Name}] Clean unused content at startup was queued!");
                    await launchRemoveContentFlowCommandFactory.Create().RemoveUnusedContent();
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[{GetType().Name}] Exception thrown whilst cleaning up unused content: {ex}");
                }
            }

            // A programme is updated when it has a critical update, or when it has an update and
            // the remote content is available. For example, HasUpdate true with IsRemoteAvailable
            // false leaves the programme out.
            List<Programme> programmesToUpdate = programmes
                .Where(p =>
                {
                    IProgrammeRemoteContentStatus programmeRemoteContentStatus = remoteContentService.GetProgrammeContentStatus(p);
                    return programmeRemoteContentStatus.HasCriticalUpdate || (programmeRemoteContentStatus.HasUpdate && programmeRemoteContentStatus.IsRemoteAvailable);
                })
                .ToList();

            if (programmesToUpdate.Count > 0)
            {
                // Waits on the caregiver confirmation, so startup does not go on until the update
                // has been confirmed and downloaded.
                await LoadContentUpdate(programmesToUpdate);
            }

            // User data migrations run before the provider and the user service are initialized.
            await userDataMigrator.ExecuteMigrations();
            await userDataProvider.Initialize();
            await userService.Initialize();

            azureContainerStorageService.Initialize();

            await InitializeTracking();
            trackingService.StartTrackingUser();

            await StartGame();
        }

        /// <summary>
        /// Keeps only enabled configs whose version range accepts the running app version, maps
        /// them to programmes, and adds them to the shared library.
        /// </summary>
        private async UniTask InitializeProgrammesFromRemoteConfig(IEnumerable<CWTLRemoteConfig.ProgrammeConfig> programmeConfigs)
        {
            var programmes = programmeConfigs
                .Where(p => p.Enabled)
                .Where(ProgrammeSupportsCurrentAppVersion)
                .Select(ProgrammeMapper.ProgrammeFromConfig)
                .ToArray();

            programmeLibrary.AddProgrammes(programmes);
            Debug.Log("Available programme's: " + string.Join(", ", programmeLibrary.Programmes.Select(p => p.Id)));

            await UniTask.CompletedTask;
        }

        /// <summary>
        /// The app version is parsed again for each config. Both the version and the range use
        /// strict parsing. For example, a range of "&gt;=1.2.0 &lt;2.0.0" accepts app version 1.5.0
        /// but rejects 2.0.0.
        /// </summary>
        private bool ProgrammeSupportsCurrentAppVersion(CWTLRemoteConfig.ProgrammeConfig programmeConfig)
        {
            SemanticVersioning.Version appVersionNumber = SemanticVersioning.Version.Parse(appVersion.GetVersionString(), loose: false);
            var programmeRange = new SemanticVersioning.Range(programmeConfig.SupportedVersionRange, false);
            return programmeRange.IsSatisfied(appVersionNumber);
        }

        private async UniTask InitializeTracking()
        {
            await experienceApiService.Initialize();
            await playSessionController.Initialize();
        }

        protected async UniTask LoadRemoteConfig()
        {
            Debug.Log($"[{GetType().Name}] Fetch remote config");

            await remoteConfigurationController.FetchConfig();
        }

        /// <summary>
        /// When local debug content is enabled, the remote app localization is not fetched, and the
        /// persisted localization loaded earlier stays in use.
        /// </summary>
        protected async UniTask FetchAppLocalization()
        {
            if (localDebugContentConfig.IsEnabled)
            {
                return;
            }

            await fetchLocalizationFactory.Create().Execute();
        }

        /// <summary>
        /// When the classroom integration flag is off, the local mode always runs, whatever is
        /// stored under "ClassroomMode". When the flag is on, a stored value of 1 goes to classroom
        /// login, and any other value or no key goes to context selection.
        /// </summary>
        protected async UniTask StartGame()
        {
            if (featureFlags.EnableGoogleClassroomIntegration)
            {
                if (PlayerPrefs.HasKey("ClassroomMode") && PlayerPrefs.GetInt("ClassroomMode") == 1)
                {
                    await GotoClassroomLogin();
                }
                else
                {
                    await ChooseGameContext();
                }
            }
            else
            {
                await GoToLocalModeStart();
            }
        }

        /// <summary>
        /// Leaves the game context mode unchanged, unlike the other two destinations.
        /// </summary>
        protected async UniTask ChooseGameContext()
        {
            await globalLoaderView.ShowAsync(false);

            const string targetSceneName = "ChooseContext";
            Debug.Log($"[{GetType().Name}] Loading scene {targetSceneName}...");
            await this.sceneLoader.LoadSceneAsync(targetSceneName);
        }

        protected async UniTask GotoClassroomLogin()
        {
            gameContextController.SetGameContextMode(GameContextMode.Classroom);

            await globalLoaderView.ShowAsync(false);

            const string targetSceneName = "ClassroomLogin";
            Debug.Log($"[{GetType().Name}] Loading scene {targetSceneName}...");
            await this.sceneLoader.LoadSceneAsync(targetSceneName);
        }

        /// <summary>
        /// Writing 0 to "ClassroomMode" means a later startup with the classroom integration
        /// enabled goes to context selection rather than classroom login.
        /// </summary>
        public async UniTask GoToLocalModeStart()
        {
            gameContextController.SetGameContextMode(GameContextMode.OnDevice);

            var hasSetupHouseholdNames = PlayerPrefsUtils.GetBool(PlayerPrefBools.HasCompletedSetup, false);
            
            PlayerPrefs.SetInt("ClassroomMode", 0);

            await globalLoaderView.ShowAsync(false);

            // Users who completed setup go to "Accounts"; everyone else goes to
            // "ContextInformation" first.
            if (hasSetupHouseholdNames)
            {
                await sceneLoader.LoadSceneAsync("Accounts");
            }
            else
            {
                await sceneLoader.LoadSceneAsync("ContextInformation");
            }
        }

        /// <summary>
        /// Shows the update panel, and the start button opens the caregiver lock. Only the first
        /// correct answer from the lock controller sets updateConfirmed. WaitUntil checks that flag
        /// once per frame, and then the download runs behind the global loader.
        /// </summary>
        private async UniTask LoadContentUpdate(IEnumerable<Programme> programmesToUpdate)
        {
            var updateConfirmed = false;
            startupView.ShowUpdatePanel(true);
            // Each click opens the lock view again. The subscription is disposed when this
            // component is destroyed.
            startupView.StartUpdateButton.OnClickAsObservable()
                .TakeUntilDestroy(this)
                .Subscribe(_ =>
                {
                    caregiverlockView.ChangeBackButtonToTurnOffView();
                    caregiverlockView.gameObject.SetActive(true);
                })
                .AddTo(this);
            caregiverlockController.OnCorrectAnswerAfterFeedback.Take(1).Subscribe((_) =>
            {
                updateConfirmed = true;
            }).AddTo(this);
            await UniTask.WaitUntil(() => updateConfirmed);

            await globalLoaderView.ShowAsync(false);
            caregiverlockView.gameObject.SetActive(false);

            await launchDownloadContentFactory.Create().ExecuteUpdate(false, programmesToUpdate);
        }

        /// <summary>
        /// Downloads a programme's demo packages when they are not stored locally or when they have
        /// updates. Otherwise that programme is skipped.
        /// </summary>
        private async UniTask DownloadOrUpdateDemoContent(IEnumerable<Programme> programmesToUpdate)
        {
            foreach (var programme in programmesToUpdate)
            {
                var programmeContentStatus = remoteContentService.GetProgrammeContentStatus(programme);
                if (!programmeContentStatus.DemoPackagesAreLocallyAvailable)
                {
                    await remoteContentService.DownloadDemoPackagesForProgramme(programme);
                }
                else if (programmeContentStatus.DemoPackagesHaveUpdates)
                {
                    await remoteContentService.DownloadDemoPackagesForProgramme(programme);
                }
            }
        }
    }
}
