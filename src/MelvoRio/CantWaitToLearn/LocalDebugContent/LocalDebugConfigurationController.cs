/*
 * Loads the app configuration from a JSON file in the local debug content folder instead of
 * fetching it, stores it in the shared RemoteConfigurationProvider, and answers update checks from
 * that stored config. FetchConfig has to run before IsCriticalUpdateNeeded or TriggerUpdateNeeded,
 * because both read the config back from the provider.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Syvovo.Events;
using Syvovo.Version;
using System.IO;
using Version = System.Version;
using Zenject;

namespace MelvoRio.CantWaitToLearn.LocalDebugContent
{

    public class LocalDebugConfigurationController : RemoteConfiguration.IRemoteConfigurationController
    {
        [Inject] private readonly RemoteConfiguration.RemoteConfigurationProvider remoteConfigurationProvider = null;
        [Inject] private readonly IEventDispatcher eventDispatcher = null;
        [Inject] private readonly AppVersion appVersion = null;
        [Inject] private readonly RemoteConfiguration.Model.IRemoteConfigKeys remoteConfigKeys = null;

        public UniTask FetchConfig()
        {
            // The file is read synchronously, so the returned task is already complete, and a
            // missing app-config.json throws straight to the caller rather than through the task.
            var remoteConfigJSON = File.ReadAllText(Path.Combine(LocalDebugContentConfig.LocalDebugContentPath, "app-config.json"));
            var remoteConfig = JsonConvert.DeserializeObject<RemoteConfiguration.CWTLRemoteConfig>(remoteConfigJSON, new RemoteConfiguration.EncryptedPropertyJsonConverter(remoteConfigKeys.PrivateKey));
            remoteConfigurationProvider.SetRemoteConfig(remoteConfig);
            return UniTask.CompletedTask;
        }

        public bool IsCriticalUpdateNeeded()
        {
            var remoteConfig = remoteConfigurationProvider.GetRemoteConfig();
            var localVersion = appVersion.GetVersionString(withBuildNumber: false);
            var version = remoteConfig.MinimumVersion;
            // System.Version compares each component as a number. A local "1.4" against a minimum
            // of "1.10" gives 1.4 < 1.10, so the result is true, where a plain string comparison
            // would say otherwise. Both strings must parse, or the constructor throws.
            Version localVer = new(localVersion);
            Version currentVer = new(version);
            return localVer < currentVer;
        }

        public void TriggerUpdateNeeded()
        {
            var remoteConfig = remoteConfigurationProvider.GetRemoteConfig();
            var evt = new Network.Events.CriticalUpdateRequiredEvent(appVersion.GetVersionString(withBuildNumber: false), remoteConfig.MinimumVersion, remoteConfig.GetStoreUrl());
            eventDispatcher.DispatchEvent(evt);
        }
    }

}
