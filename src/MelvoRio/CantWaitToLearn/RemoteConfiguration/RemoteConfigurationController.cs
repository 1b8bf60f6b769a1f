/*
 * Loads the remote app configuration at startup: FetchConfig requests it from the stage's URL,
 * parses it with the stage's private key so encrypted properties come back decrypted, stores it in
 * the shared provider and writes the raw text to a cache file. When the request fails, the cached
 * file is parsed instead, and without a cache the failure is thrown. IsCriticalUpdateNeeded and
 * TriggerUpdateNeeded read the provider, so they give false or null values until FetchConfig has
 * stored a config.
 */
using System;
using System.IO;
using BestHTTP;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Syvovo.Events;
using Syvovo.Version;
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Network;
using MelvoRio.CantWaitToLearn.Network.Events;
using MelvoRio.CantWaitToLearn.RemoteConfiguration.Model;

namespace MelvoRio.CantWaitToLearn.RemoteConfiguration
{
    /// <summary>
    /// Fetches the remote app config from the stage's URL, decrypts its encrypted fields and hands
    /// it to the provider. The last good answer is kept on disk and used when the host cannot be
    /// reached; without one, startup needs the connection.
    /// </summary>
    public class RemoteConfigurationController : IRemoteConfigurationController
    {
        public const string CachedConfigFileName = "remote-app-config.json";

        [Inject] private readonly RemoteAppConfigSettings settings = null;
        [Inject] private readonly RemoteConfigurationProvider remoteConfigurationProvider = null;
        [Inject] private readonly IRemoteConfigKeys remoteConfigKeys = null;
        [Inject] private readonly IEventDispatcher eventDispatcher = null;
        [Inject] private readonly AppVersion appVersion = null;

        public static string CachedConfigPath => Path.Combine(Application.persistentDataPath, CachedConfigFileName);

        public async UniTask FetchConfig()
        {
            var request = new WebRequest(new Uri(settings.RemoteConfigUrl), HTTPMethods.Get);
            await request.Send();

            string configJson;
            if (request.IsSuccess)
            {
                configJson = request.Response.DataAsText;
                remoteConfigurationProvider.SetRemoteConfig(Parse(configJson));
                // The cache is written only after parsing succeeds, so a reply that fails to parse
                // throws before replacing the last good copy.
                File.WriteAllText(CachedConfigPath, configJson);
            }
            else
            {
                Debug.LogWarning($"[{GetType().Name}] Cannot fetch remote config from '{settings.RemoteConfigUrl}': {request.ResultState}, status {request.ResultStatusCode}. {request.RequestException?.Message}");
                if (!File.Exists(CachedConfigPath))
                {
                    // Only a network issue becomes RequiredConnectionNotAvailableException; a
                    // server error or other failure rethrows the request's exception, or a new one
                    // naming the status code.
                    if (request.ResultState == WebRequest.ResultStateType.NetworkIssue)
                    {
                        throw new RequiredConnectionNotAvailableException();
                    }

                    throw request.RequestException ?? new InvalidOperationException($"Remote config request failed with status {request.ResultStatusCode}");
                }

                // The cached copy is parsed again with the current key, so its encrypted fields
                // are decrypted the same way as a fresh reply.
                remoteConfigurationProvider.SetRemoteConfig(Parse(File.ReadAllText(CachedConfigPath)));
            }

            // Runs after either source, so maintenance mode also applies when working from the
            // cache.
            if (remoteConfigurationProvider.GetRemoteConfig()?.MaintenanceMode == true)
            {
                eventDispatcher.DispatchEvent(new MaintenanceModeActivatedEvent());
            }
        }

        /// <summary>
        /// True only when the installed version is strictly below the config's minimum version.
        /// </summary>
        public bool IsCriticalUpdateNeeded()
        {
            var minimumVersion = remoteConfigurationProvider.GetRemoteConfig()?.MinimumVersion;
            if (string.IsNullOrEmpty(minimumVersion))
            {
                return false;
            }

            // System.Version compares component by component: app "1.4.0" against minimum "1.10.0"
            // compares 4 with 10, so an update is needed. Either string failing to parse as a
            // version throws.
            return new Version(appVersion.GetVersionString()) < new Version(minimumVersion);
        }

        public void TriggerUpdateNeeded()
        {
            var remoteConfig = remoteConfigurationProvider.GetRemoteConfig();
            eventDispatcher.DispatchEvent(new CriticalUpdateRequiredEvent(appVersion.GetVersionString(), remoteConfig?.MinimumVersion, remoteConfig?.GetStoreUrl()));
        }

        private CWTLRemoteConfig Parse(string json)
        {
            return JsonConvert.DeserializeObject<CWTLRemoteConfig>(json, new EncryptedPropertyJsonConverter(remoteConfigKeys.PrivateKey));
        }
    }
}
