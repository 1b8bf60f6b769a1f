/*
 * Debug menu panel whose buttons raise app-wide events on demand: a lost or restored connection, a
 * stalled or resumed video, maintenance mode on or off, and a required critical update. Start
 * registers the panel with the debug menu manager; click listeners are attached only when
 * Initialize runs. Handlers build a fresh event and send it through the injected dispatcher, and
 * only the critical-update event carries data, taken from the app version and the remote
 * configuration.
 */
using Syvovo.DebugMenu;
using Syvovo.Events;
using Syvovo.Version;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Button = UnityEngine.UI.Button;
using MelvoRio.CantWaitToLearn.Network.Events;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.Video.Events;

namespace MelvoRio.CantWaitToLearn.DebugTools.Network
{
    public class NetworkConnectionDebugMenu : AbstractDebugMenuPanel
    {
        [SerializeField]
        protected Button connectionLostButton;
        [SerializeField]
        protected Button connectionRestoredButton;
        [SerializeField]
        protected Button videoStalledButton;
        [SerializeField]
        protected Button videoUnstalledButton;
        [SerializeField]
        protected Button maintenanceModeOnButton;
        [SerializeField]
        protected Button maintenanceModeOffButton;
        [SerializeField]
        protected Button criticalUpdateRequiredButton;
        [SerializeField]
        protected Button disconnectButton;
        
        [Inject]
        protected IEventDispatcher eventDispatcher;
        [Inject] 
        protected DebugMenuManager debugManager;
        /// <summary>
        /// Read only by the critical-update handler, for the minimum version and the store URL.
        /// </summary>
        [Inject] 
        protected RemoteConfigurationProvider configurationProvider;
        /// <summary>
        /// Supplies the running version string placed in the critical-update event.
        /// </summary>
        [Inject] 
        protected AppVersion appVersion;

        protected void Start()
        {
            debugManager.AddDebugPanel(this);
        }
        
        public override void Initialize()
        {
            AddEventListeners();
        }

        protected void AddEventListeners()
        {
            connectionLostButton.onClick.AddListener(OnConnectionLost);
            connectionRestoredButton.onClick.AddListener(OnConnectionRestored);
            videoStalledButton.onClick.AddListener(OnVideoStalled);
            videoUnstalledButton.onClick.AddListener(OnVideoUnstalled);
            maintenanceModeOnButton.onClick.AddListener(OnMaintenanceModeActivated);
            maintenanceModeOffButton.onClick.AddListener(OnMaintenanceModeDeactivated);
            criticalUpdateRequiredButton.onClick.AddListener(OnCriticalUpdateRequired);
            disconnectButton.onClick.AddListener(OnDisconnect);
        }

        /// <summary>
        /// Builds the event from the running version string plus the remote minimum version and
        /// store URL, so listeners can compare the two versions.
        /// </summary>
        private void OnCriticalUpdateRequired()
        {
            var versionString = appVersion.GetVersionString();
            // The remote config may be null; the ?. operators then pass null for both the minimum
            // version and the store URL instead of throwing.
            var remote = configurationProvider.GetRemoteConfig();
            var data = new CriticalUpdateRequiredEvent(versionString, remote?.MinimumVersion, remote?.GetStoreUrl());
            eventDispatcher.DispatchEvent(data);
        }
        
        private void OnMaintenanceModeActivated()
        {
            eventDispatcher.DispatchEvent(new MaintenanceModeActivatedEvent());
        }

        private void OnMaintenanceModeDeactivated()
        {
            eventDispatcher.DispatchEvent(new MaintenanceModeDeactivatedEvent());
        }

        private void OnConnectionLost()
        {
            eventDispatcher.DispatchEvent(new ConnectionLostEvent());
        }

        private void OnConnectionRestored()
        {
            eventDispatcher.DispatchEvent(new ConnectionRestoredEvent());
        }

        private void OnVideoStalled()
        {
            eventDispatcher.DispatchEvent(new VideoStalledEvent());
        }

        private void OnVideoUnstalled()
        {
            eventDispatcher.DispatchEvent(new VideoUnstalledEvent());
        }

        private void OnDisconnect()
        {
        }
    }
}
