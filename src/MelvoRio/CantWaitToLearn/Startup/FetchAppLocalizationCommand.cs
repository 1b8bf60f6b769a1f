/*
 * Downloads the app localization text from the remote content host and hands it to
 * LocalizationProvider, which loads it and then persists it. The address joins the remote config's
 * content host with its localization file path, so a remote config must be available before
 * Execute runs. A failed request is only logged and never thrown, so startup carries on without
 * the remote text.
 */
using System;
using System.IO.Compression;
using BestHTTP;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using MelvoRio.CantWaitToLearn.FileSystem;
using MelvoRio.CantWaitToLearn.Utils;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Network;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Startup
{
	public class FetchAppLocalizationCommand
	{
		public class Factory : PlaceholderFactory<FetchAppLocalizationCommand>
		{ }

		[Inject]
		protected PersistentContentService persistentContentService;

		[Inject]
		protected LocalizationProvider     localizationProvider;

		[Inject]
		protected RemoteConfigurationProvider remoteConfigProvider;

		public async UniTask Execute()
		{
			var remoteConfig = remoteConfigProvider.GetRemoteConfig();
			var requestUri   = new Uri(UrlUtils.UrlCombine(remoteConfig.RemoteContentHostAddress, remoteConfig.LocalizationFileAddress));

			var request = new MelvoRio.CantWaitToLearn.Network.WebRequest(requestUri, HTTPMethods.Get);

			await request.Send();

			// Loading comes before persisting, and the location returned by the persist call is
			// only used in the log line.
			if (request.IsSuccess)
			{
				var data = request.Response.DataAsText;
				localizationProvider.LoadLocalization(data);
				var pathWhereLocalizationWasPersisted = localizationProvider.PersistAppLocalization(data);
				Debug.Log($"[{GetType().Name}] Loaded localization from '{requestUri}' (remote) and stored it in: {pathWhereLocalizationWasPersisted}");
			}
			else
			{
				// A network issue is expected when offline and is only a warning; any other
				// failure is logged as an error with its status code and, when present, the full
				// exception.
				if (request.ResultState == WebRequest.ResultStateType.NetworkIssue)
				{
					Debug.LogWarning($"[{GetType().Name}] Cannot fetch remote localisation due to network issue.");
					return;
				}

				Debug.LogError($"[{GetType().Name}] Cannot fetch remote localisation due to request error. Result: {request.ResultState}" +
				               $"Status code: {request.ResultStatusCode}. Exception: {request.RequestException?.Message}");

				if (request.RequestException != null)
				{
					Debug.LogException(request.RequestException);
				}
			}
		}
	}
}
