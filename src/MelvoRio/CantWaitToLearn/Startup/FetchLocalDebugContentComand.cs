/*
 * Stands in for the remote fetch steps by reading config, content and localization straight from a
 * LocalDebugContent folder next to the project's data path. The factory's player-pref flag, off by
 * default, tells callers whether to take this route. Each Execute method does its work
 * synchronously and returns a completed UniTask, so file errors are thrown at the call itself
 * rather than from the awaited task. ExecuteAppLocalization reads the remote config from the
 * provider, so a config must already be set, for example by ExecuteRemoteConfig.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Analytics;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.RemoteConfiguration.Model;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Startup
{
	public class FetchLocalDebugContentComand
	{
		public class Factory : PlaceholderFactory<FetchLocalDebugContentComand>
		{
			public bool IsLocalDebugContentActive()
			{
				return PlayerPrefsUtils.GetBool(PlayerPrefBools.IsDebugLocalContentActivated, false);
			}
		}

		[Inject]
		private readonly PersistentContentService persistentContentService;

		[Inject]
		private readonly RemoteConfigurationProvider remoteConfigurationProvider;

		[Inject]
		private readonly RemoteConfigurationProvider  remoteConfigProvider;

		[Inject]
		private readonly LocalizationProvider         localizationProvider;

		[Inject]
		private readonly IRemoteConfigKeys remoteConfigKeys;

		/// <summary>
		/// The root path on the LOCAL machine where remote content can be fetch from (assumed to be reachable here).
		/// </summary>
		public static string EditorLocalContentPath
		{
			get
			{
				// Points one level above Application.dataPath; Path.Combine keeps the '..' in the
				// string and leaves it for the file system to resolve.
				return Path.Combine(Application.dataPath, "../CwtlData/LocalDebugContent");
			}
		}

		public static string TargetPlatformLocalContentZipPath
		{
			get
			{
				return Path.Combine(Application.streamingAssetsPath, "CwtlData/LocalDebugContent.zip");
			}
		}

		public UniTask ExecuteRemoteConfig()
		{
			var repoRoot = EditorLocalContentPath;
			var remoteConfigPath = Path.Combine(repoRoot, "app-config.json");
			var remoteConfigText = File.ReadAllText(remoteConfigPath);
			// The JSON is read through an EncryptedPropertyJsonConverter built with the injected
			// private key, and the result replaces the provider's current remote config.
			var remoteConfig = JsonConvert.DeserializeObject<CWTLRemoteConfig>(remoteConfigText,
			                                                 new EncryptedPropertyJsonConverter(remoteConfigKeys.PrivateKey));

			remoteConfigurationProvider.SetRemoteConfig(remoteConfig);

			return UniTask.CompletedTask;
		}

		public UniTask ExecuteRemoteContent(Action<float> onProgress, string programmeDirectoryName)
		{
			// Each subfolder of <root>/<programme> is registered under its own folder name, as the
			// downloaded content is in FetchRemoteContentCommand; progress jumps straight to 1
			// because nothing is downloaded.
			foreach (var programmeContentPath in Directory.GetDirectories(Path.Combine(EditorLocalContentPath, programmeDirectoryName)))
			{
				var directoryName = Path.GetFileName(programmeContentPath);
				persistentContentService.SetContentLibraryPath(directoryName, programmeContentPath);
			}

			onProgress?.Invoke(1.0f);
			return UniTask.CompletedTask;
		}

		public UniTask ExecuteAppLocalization()
		{
			var localContentRootDirPath = EditorLocalContentPath;

			var remoteConfig      = remoteConfigProvider.GetRemoteConfig();
			// LocalizationFileAddress is used here as a path relative to the local root instead of
			// as a URL path.
			var appLocalizationPath =  Path.Combine(localContentRootDirPath, remoteConfig.LocalizationFileAddress);
			var appLocalizationCsv = File.ReadAllText(appLocalizationPath);
			Debug.Log($"[FetchLocalDebugContentComand] ExecuteAppLocalization: Loading app localization file from local at '{appLocalizationPath}'");
			localizationProvider.LoadLocalization(appLocalizationCsv);

			return UniTask.CompletedTask;
		}

		public UniTask ExecuteProgrammeLocalization(string programmeDirectoryName)
		{
			var localContentRootDirPath = EditorLocalContentPath;
			var localizationPath        = Path.Combine(Path.Combine(localContentRootDirPath, programmeDirectoryName), "localization");

			// The localization folder is also registered as a content library under the key
			// "localization", and each file in it is loaded as a separate localization CSV.
			persistentContentService.SetContentLibraryPath("localization", localizationPath);

			Debug.Log(localizationPath);

			foreach (var programmeLocalizationFile in Directory.GetFiles(localizationPath))
			{
				Debug.Log($"[FetchLocalDebugContentComand] ExecuteProgrammeLocalization: " +
				          $"Loading programme localization file from local at '{programmeLocalizationFile}'");
				var localizationCsv = File.ReadAllText(programmeLocalizationFile);
				localizationProvider.LoadLocalization(localizationCsv);
			}

			return UniTask.CompletedTask;
		}
	}
}
