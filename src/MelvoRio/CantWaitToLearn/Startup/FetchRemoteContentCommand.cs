/*
 * Downloads a programme's full content archive, unpacks it into a versioned cache folder and
 * registers its top-level folders as content libraries. Prepare must run first: it fetches the
 * manifest list, picks the entry whose name contains "full-content", caches the list on disk and
 * sets TotalDownloadSizeBytes to zero when that version is already unpacked. When the manifest
 * request fails, Prepare falls back to the cached list and fails only if no unpacked copy of it
 * exists. Execute then downloads and unpacks only when a size is pending, and ExecuteAsPromise
 * wraps Execute for promise-based callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using BestHTTP;
using Cysharp.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using MelvoRio.CantWaitToLearn.FileSystem;
using MelvoRio.CantWaitToLearn.Utils;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.FileSystem.Util;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Network;
using Zenject;
using LanguageProvider = Polyglot.LanguageProvider;
using WebRequest = MelvoRio.CantWaitToLearn.Network.WebRequest;

namespace MelvoRio.CantWaitToLearn.Startup
{
	public class FetchRemoteContentCommand
	{
		public class Factory : PlaceholderFactory<FetchRemoteContentCommand>
		{ }

		protected PersistentContentService persistentContentService;
		protected RemoteContentHostConfig  remoteContentHostConfig;
		protected ProgrammeLibrary         programmeLibrary;
		protected LocalizationProvider     localizationProvider;

		/// <summary>
		/// hostUrl is read once from the current programme at construction, while
		/// ProgrammeDirectoryName reads the current programme's Id on every access to build cache
		/// paths.
		/// </summary>
		protected string hostUrl;
		protected string manifestEndpoint;

		public const string ManifestCacheFilename = "ContentManifest.json";
		public const string FullContentDirectoryName = "full-content";

		public float TotalDownloadSizeBytes { get; private set; }
		public RemoteContentManifest FullContentManifest { get; private set; }
		public string ProgrammeDirectoryName => programmeLibrary?.CurrentProgramme?.Id;

		[Inject]
		public FetchRemoteContentCommand(RemoteContentHostConfig  remoteContentHostConfig,
		                                 PersistentContentService persistentContentService,
		                                 ProgrammeLibrary         programmeLibrary,
		                                 LocalizationProvider     localizationProvider)
		{
			this.remoteContentHostConfig = remoteContentHostConfig;
			this.persistentContentService = persistentContentService;
			this.programmeLibrary = programmeLibrary;
			this.localizationProvider = localizationProvider;
			this.hostUrl = programmeLibrary?.CurrentProgramme?.RemoteContentHostAddress;
			this.manifestEndpoint = remoteContentHostConfig.AssetsManifest;

			TotalDownloadSizeBytes = 0.0f;
			FullContentManifest = null;
		}

		public async UniTask Prepare()
		{
			var manifestEndpointUri = new Uri(UrlUtils.UrlCombine(hostUrl, manifestEndpoint));
			var request = new MelvoRio.CantWaitToLearn.Network.WebRequest(manifestEndpointUri, HTTPMethods.Get);
			await request.Send();

			if (!request.IsSuccess) //Unable to download manifest. Try to fetch content from cache manifest
			{
				Debug.LogWarning($"[{GetType().Name}] Cannot send request due to network issue. State: {request.RequestState}. Code: {request.ResultStatusCode}. Exception: {request.RequestException?.Message}");
				Debug.Log($"[{GetType().Name}] Attempting to use cache instead...");

				FullContentManifest = LoadCachedContentManifest();

				// On this fallback path TotalDownloadSizeBytes keeps its initial zero, so Execute
				// will only register the already unpacked folders.
				if (FullContentManifest == null || !IsLocallyAvailable(FullContentManifest))
				{
					if (request.ResultState == WebRequest.ResultStateType.NetworkIssue)
					{
						throw new RequiredConnectionNotAvailableException();
					}

					throw request.RequestException;
				}

				return;
			}

			var json = request.Response.DataAsText;

			// The manifest is a list; the first entry whose Name contains "full-content" is kept,
			// and the whole list JSON is cached so the offline path can apply the same filter.
			FullContentManifest = JsonConvert
				.DeserializeObject<List<RemoteContentManifest>>(json)
				.Find(entry => entry.Name.Contains(FullContentDirectoryName));

			CacheContentManifest(json);

			TotalDownloadSizeBytes = IsLocallyAvailable(FullContentManifest) ? 0.0f : FullContentManifest.SizeBytes;
		}

		private void CacheContentManifest(string manifestJson)
		{
			var cachedManifestPath = Path.Combine(
				PersistentContentService.CachePath, ProgrammeDirectoryName,
				ManifestCacheFilename
			);

			FileSystemUtils.EnsureDirectoryToFilePathExists(cachedManifestPath);
			File.WriteAllText(cachedManifestPath, manifestJson);
		}

		private RemoteContentManifest LoadCachedContentManifest()
		{
			var cachedManifestPath = Path.Combine(
				PersistentContentService.CachePath, ProgrammeDirectoryName,
				ManifestCacheFilename
			);

			if (!File.Exists(cachedManifestPath))
			{
				return null;
			}

			var cachedManifestJson = File.ReadAllText(cachedManifestPath);

			return JsonConvert
			      .DeserializeObject<List<RemoteContentManifest>>(cachedManifestJson)
			      .Find(entry => entry.Name.Contains(FullContentDirectoryName));
		}

		public async UniTask Execute(Action<float> onDownloadProgress = null, Action onDownloadComplete = null)
		{
			var remoteContent = FullContentManifest;
			var downloadedFilePath = GetDownloadFilePath(remoteContent);
			var unpackedDirectoryPath = GetUnpackFilePath(remoteContent);

			// Zero means Prepare found this version unpacked or fell back to the cached manifest,
			// so only a progress of 1 is reported.
			if (TotalDownloadSizeBytes <= 0.0f)
			{ // Skip download
				onDownloadProgress?.Invoke(1.0f);
			}
			else
			{
				await DownloadAndUnpack(
					downloadedFilePath, unpackedDirectoryPath, remoteContent,
					onDownloadProgress, onDownloadComplete
				);
			}

			// There should be at least one directory here.
			foreach (var programmeContentPath in Directory.GetDirectories(unpackedDirectoryPath))
			{
				// Each top-level folder inside the version folder becomes a content library keyed
				// by its folder name.
				var directoryName = Path.GetFileName(programmeContentPath);
				persistentContentService.SetContentLibraryPath(directoryName, programmeContentPath);
			}
		}

		public IPromise ExecuteAsPromise(Action<float> onProgress = null)
		{
			// The promise is returned at once; ExecuteAsyncWithPromise runs unawaited and resolves
			// or rejects it when Execute ends.
			var promise = new Promise();

			ExecuteAsyncWithPromise(onProgress, promise);

			return promise;
		}

		protected async UniTask<string> DownloadAndUnpack(string downloadedFilePath,  string unpackedDirectoryPath,
		                                                  RemoteContentManifest remoteContent,
		                                                  Action<float>    onDownloadProgress, Action onDownloadComplete)
		{
			await DownloadContent(remoteContent, downloadedFilePath, progress =>
			{
				onDownloadProgress?.Invoke(progress);
			});

			onDownloadComplete?.Invoke();

			// The parent is the folder for this content name that holds one subfolder per version,
			// e.g. <cache>/<programme>/full-content; deleting it removes older versions, while the
			// zip in download-temp is outside it and survives.
			var oldUnpackedRootDir = Directory.GetParent(unpackedDirectoryPath);
			if (oldUnpackedRootDir.Exists)
			{ //only keep latest downloaded version
				oldUnpackedRootDir.Delete(true);
			}

			// The zip is removed only after a successful unpack; if unpacking throws, the zip
			// stays in download-temp.
			await UnpackContent(downloadedFilePath, unpackedDirectoryPath);
			File.Delete(downloadedFilePath);
			return unpackedDirectoryPath;
		}

		protected async UniTask DownloadContent(RemoteContentManifest remoteContent, string destinationFilePath, Action<float> onProgress)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
			var requestUri = new Uri(UrlUtils.UrlCombine(hostUrl, remoteContent.Address));
			var fileStream = new FileStream(destinationFilePath, FileMode.Create);
			var isFinished = false;
			// Completion is signalled through this flag, which the WaitUntil below polls after
			// Send returns.
			var request = new HTTPRequest(requestUri, HTTPMethods.Get, (a, __) => { isFinished = true; } );

			request.OnDownloadProgress = (request, downloaded, length) =>
			{
				// Progress is the fraction of bytes received so far, e.g. 512 of 2048 bytes
				// reports 0.25.
				onProgress((float)downloaded / length);
			};

			request.OnStreamingData = (request, response, dataFragment, dataFragmentLength) =>
			{
				// Fragments are written only for successful responses, so an error body never ends
				// up in the archive file.
				if (response.IsSuccess)
				{
					fileStream.Write(dataFragment, 0, dataFragmentLength);
				}

				return true;
			};

			Debug.Log($"[{GetType().Name}] Downloading '{remoteContent.Name}' from '{requestUri}' ...");

			try
			{
				await request.Send();
				await UniTask.WaitUntil(() => isFinished);
			}
			catch (Exception e)
			{
				throw;
			}
			finally
			{
				fileStream.Close();
				fileStream.Dispose();
				
				// A partial or failed download is deleted so no truncated archive is left at the
				// destination path; the state check comes first so Response is not read when the
				// request did not finish.
				if (request.State != HTTPRequestStates.Finished || !request.Response.IsSuccess)
				{
					File.Delete(destinationFilePath);
				}
			}

			if (request.State != HTTPRequestStates.Finished || !request.Response.IsSuccess)
			{
				throw new RemoteContentDownloadException(remoteContent, request);
			}

			Debug.Log($"[{GetType().Name}] Downloaded '{remoteContent.Name}'!");
		}

		protected async UniTask UnpackContent(string sourceArchive, string destinationFolder)
		{
			Debug.Log($"[{GetType().Name}] Extracting zip '{sourceArchive}' to '{destinationFolder}'");

			Directory.CreateDirectory(destinationFolder);

			try
			{
				await UniTask.RunOnThreadPool(() =>
				{
					// Extraction runs on the thread pool so the main thread stays free while the
					// archive is written out.
					new FastZip().ExtractZip(sourceArchive, destinationFolder, null);
				});
			}
			catch (Exception e)
			{
				// A half-extracted version folder is removed because IsLocallyAvailable treats the
				// folder's existence alone as a complete install.
				Directory.Delete(destinationFolder, true);
				throw;
			}

			Debug.Log($"[{GetType().Name}] Zip '{sourceArchive}' extracted!");
		}

		protected string GetDownloadFilePath(RemoteContentManifest remoteContent)
		{
			var downloadDirectory = Path.Combine(
				PersistentContentService.CachePath, ProgrammeDirectoryName,
				"download-temp"
			);

			// The download zip goes to <cache>/<programme>/download-temp/<Name>, for example
			// download-temp/full-content.zip.
			return EnsureWithinDirectory(downloadDirectory, Path.Combine(downloadDirectory, remoteContent.Name));
		}

		protected string GetUnpackFilePath(RemoteContentManifest remoteContent)
		{
			var programmeCacheDirectory = Path.Combine(PersistentContentService.CachePath, ProgrammeDirectoryName);
			var contentDirectory = EnsureWithinDirectory(
				programmeCacheDirectory,
				Path.Combine(programmeCacheDirectory, Path.GetFileNameWithoutExtension(remoteContent.Name))
			);

			// Unpacks go to <cache>/<programme>/<Name without extension>/<Version>, e.g. Name
			// "full-content.zip" with Version "3" gives <cache>/<programme>/full-content/3; each
			// step is checked to stay under its parent.
			return EnsureWithinDirectory(contentDirectory, Path.Combine(contentDirectory, remoteContent.Version));
		}

		private static string EnsureWithinDirectory(string baseDirectory, string path)
		{
			// The base gets exactly one trailing separator so a sibling such as <cache>/prog2
			// cannot pass as inside <cache>/prog. With base /c/prog, a Name of "../x.zip" resolves
			// to /c/x.zip, fails the prefix test and throws; on success the unresolved path is
			// returned.
			var fullBase = Path.GetFullPath(baseDirectory)
			                   .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(path);

			if (!fullPath.StartsWith(fullBase, StringComparison.Ordinal))
			{
				throw new InvalidDataException($"Content path '{path}' is outside of '{baseDirectory}'.");
			}

			return path;
		}

		protected bool IsLocallyAvailable(RemoteContentManifest remoteContent)
		{
			// Only the existence of the version folder is checked, not its contents.
			return Directory.Exists(GetUnpackFilePath(remoteContent));
		}

		protected async UniTaskVoid ExecuteAsyncWithPromise(Action<float> onProgress, Promise promise)
		{
			// If Execute throws, the promise is rejected with that exception.
			try
			{
				await Execute(onProgress);
			}
			catch (Exception e)
			{
				// Any exception from Execute, including download and unpack failures, rejects the
				// promise instead of escaping the unawaited method.
				promise.Reject(e);
				return;
			}

			promise.Resolve();
		}
	}

	public class RemoteContentDownloadException : Exception
	{
		/// <summary>
		/// The message gathers request state, exception and status details; Response may be null
		/// when the request did not finish, hence the null-conditional reads.
		/// </summary>
		public RemoteContentDownloadException(RemoteContentManifest remoteContent, HTTPRequest request)
			: base($"Failed to download '{remoteContent.Name}'." +
			       $"Request error state: {request.State}. Exception: '{request.Exception?.Message}'." +
			       $" Status Code: {request.Response?.StatusCode}. Response Message: {request.Response?.Message}")
		{ }

		public RemoteContentDownloadException(RemoteContentManifest remoteContent, Exception innerException)
			: base($"Failed to download '{remoteContent.Name}'. Error from exception: '{innerException.Message}'. Stack trace: {innerException.StackTrace}", innerException)
		{ }
	}

	[Serializable]
	public class RemoteContentManifest
	{
		public string Name { get; set; }
		public string Version { get; set; }
		public string Address { get; set; }
		public float SizeBytes { get; set; }
	}
}
