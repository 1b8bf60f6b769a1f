/*
 * Holds the user's download mode, which is read lazily from PlayerPrefs on first access and then
 * cached. It also answers whether content should stream under the current network reachability.
 * The setter persists the mode and dispatches a DownloadModeChangedEvent when the value differs
 * from the cached field. SetDownloadModeWithoutPersisting changes only the cache, so the stored
 * preference stays as it was until the setter next runs.
 */
using System.Collections.Generic;
using Syvovo.Events;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DownloadMode
{
    public class DownloadModeChangedEvent : AbstractEvent
    {
        public DownloadMode OldDownloadMode { get; set; }
        public DownloadMode NewDownloadMode { get; set; }
    }
    
    public class DownloadModeModel
    {
        public static readonly DownloadMode DOWNLOAD_MODE_DEFAULT = DownloadMode.StreamingWifiOnly;
        
        private DownloadMode? downloadMode;
        [Inject] private IEventDispatcher eventDispatcher;
        
        public static readonly Dictionary<DownloadMode, string> DownloadModeToLocalisationKey = new Dictionary<DownloadMode, string>
        {
            { DownloadMode.Offline, "download-mode-offline" },
            { DownloadMode.StreamingWifiOnly, "download-mode-wifi" },
            { DownloadMode.StreamingWifiAndCellular, "download-mode-wifi-and-cellular" }
        };

        public DownloadMode DownloadMode
        {
            get
            {
                if (downloadMode == null)
                {
                    downloadMode = PlayerPrefsUtils.GetEnum(PlayerPrefEnums.DownloadMode, DOWNLOAD_MODE_DEFAULT);
                }
                return downloadMode.Value;
            }
            set
            {
                // This compares against the cached field, not the getter. If nothing has been read
                // yet, the field is null, so even a value equal to the stored preference
                // dispatches an event, with equal old and new modes.
                if (downloadMode != value)
                {
                    // The event is dispatched before the field is updated, so OldDownloadMode read
                    // through the getter is still the previous mode (loaded from PlayerPrefs if it
                    // was not cached yet).
                    eventDispatcher.DispatchEvent(new DownloadModeChangedEvent
                    {
                        OldDownloadMode = DownloadMode,
                        NewDownloadMode = value
                    });
                }
                // Written on every set, even when the value is unchanged.
                PlayerPrefsUtils.SetEnum(PlayerPrefEnums.DownloadMode, value);
                downloadMode = value;
            }
        }
        
        public bool PreferStreaming => ModePrefersStreaming(DownloadMode);

        public bool ModePrefersStreaming(DownloadMode downloadMode)
        {
            return downloadMode == DownloadMode.StreamingWifiAndCellular ||
                   downloadMode == DownloadMode.StreamingWifiOnly;
        }

        /// <summary>
        /// Leaves PlayerPrefs untouched and dispatches no event. Later reads return this value
        /// until the setter runs.
        /// </summary>
        public void SetDownloadModeWithoutPersisting(DownloadMode downloadMode)
        {
            this.downloadMode = downloadMode;
        }

        /// <summary>
        /// Offline never streams. WiFi-only streams only with local area network reachability.
        /// WiFi-and-cellular streams with either LAN or carrier data. For example,
        /// StreamingWifiOnly on carrier data passes both checks below without matching and returns
        /// false.
        /// </summary>
        public bool ShouldStream()
        {
            if (DownloadMode == DownloadMode.Offline)
            {
                return false;
            }

            // If download mode is StreamingWifiOnly
            if (DownloadMode == DownloadMode.StreamingWifiOnly &&
                Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                return true;
            }

            bool hasNetwork =
                Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ||
                Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;

            // If download mode is StreamingWifiAndCellular
            if (DownloadMode == DownloadMode.StreamingWifiAndCellular && hasNetwork)
            {
                return true;
            }

            return false;
        }
    }
}
