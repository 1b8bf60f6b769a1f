/*
 * Tracks, per programme, a remote asset manifest fetched over HTTP and a local manifest of what is
 * installed on disk, and turns them into a status object that answers whether grades or common
 * packages still need downloading. RefreshRemoteContentStatus must run for a programme before the
 * status queries or ApplyContentStatus can work, since they read the status and manifest
 * dictionaries it fills. ApplyContentStatus downloads archives or single files into a temporary
 * folder, extracts or moves them into the programme's content folder, deletes removed packages,
 * then rewrites the local manifest. LoadProgrammeContent afterwards registers each extracted
 * library folder with PersistentContentService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BestHTTP;
using Cysharp.Threading.Tasks;
using IEnumerableExtensions;
using Newtonsoft.Json;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.FileSystem.Util;
using MelvoRio.CantWaitToLearn.Network;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
	public class RemoteContentService : IRemoteContentService
	{
		public Programme.Model.Programme CurrentProgramme { get; set; }
		
		[Inject] private readonly RemoteContentHostConfig remoteContentHostConfig;
		[Inject] private readonly PersistentContentService persistentContentService;
		[Inject] private readonly DownloadModeModel downloadModeModel;
		
		/// <summary>
		/// Manifest caches filled by GetAssetsManifestForProgramme and RefreshRemoteContentStatus,
		/// keyed by programme instance using Programme's own equality.
		/// </summary>
		private Dictionary<Programme.Model.Programme, RemoteAssetsManifest> remoteManifestsPerProgramme;
		private Dictionary<Programme.Model.Programme, RemoteAssetsManifest> localManifestsPerProgramme;
		/// <summary>
		/// Filled only by RefreshRemoteContentStatus; until then every status query for that
		/// programme sees null.
		/// </summary>
		private Dictionary<Programme.Model.Programme, ProgrammeRemoteContentStatus> contentStatusPerProgramme;

		private const string LocalAssetsManifestFileName = "local-assets.manifest";
		private const string RemoteAssetsManifestFileName = "remote-assets.manifest";

		public RemoteContentService()
		{
			remoteManifestsPerProgramme = new Dictionary<Programme.Model.Programme, RemoteAssetsManifest>();
			localManifestsPerProgramme = new Dictionary<Programme.Model.Programme, RemoteAssetsManifest>();
			contentStatusPerProgramme = new Dictionary<Programme.Model.Programme, ProgrammeRemoteContentStatus>();
		}

		#region IRemoteContentService implementation
		
		public bool HasProgrammeCriticalUpdate(Programme.Model.Programme programme)
		{
			// Returns false rather than throwing when the programme has never been refreshed.
			IProgrammeRemoteContentStatus status = GetProgrammeContentStatus(programme);
			return status != null && status.HasCriticalUpdate;
		}

		public IProgrammeRemoteContentStatus GetProgrammeContentStatus(Programme.Model.Programme programme)
		{
			contentStatusPerProgramme.TryGetValue(programme, out var status);
			return status;
		}

		public bool IsGradeLocallyAvailable(Programme.Model.Programme programme, string gradeId)
		{
			IProgrammeRemoteContentStatus status = GetProgrammeContentStatus(programme);
			if (status == null)
			{
				return false;
			}

			// Looks up the chunk whose GradeId matches; a grade with no chunk counts as not
			// available.
			IChunkStatus chunkStatus = status.ChunkStatuses.FirstOrDefault(status => status.Chunk.GradeId == gradeId);
			return chunkStatus != null && chunkStatus.IsLocallyAvailable;
		}

		/// <summary>
		/// This checks if all the packages required for a particular grade have been downloaded (if not preferring streaming).
		/// Otherwise it checks if all packages but that are streamable have been downloaded
		/// </summary>
		/// <returns>True if this grade is missing packages</returns>
		public bool GradeNeedsDownload(Programme.Model.Programme programme, string gradeId)
		{
			IProgrammeRemoteContentStatus status = GetProgrammeContentStatus(programme);
			if (status == null)
			{
				// An unrefreshed programme is logged and reported as needing nothing, so callers
				// will not start a download for it.
				Debug.LogError($"[{GetType().Name}] GradeNeedsDownload called for unknown programme with id: {programme?.Id}");
				return false;
			}

			RemoteAssetsManifest assetManifest = GetAssetsManifestForProgramme(programme, false);
			// Common packages are needed by every grade, so they are always part of the set
			// checked.
			IEnumerable<string> packageIdsToDownload = assetManifest.CommonPackageIds.AsEnumerable();
			IChunkStatus chunkStatus = status.ChunkStatuses.FirstOrDefault(status => status.Chunk.GradeId == gradeId);
			if (chunkStatus != null)
			{
				// Union drops duplicate ids, so a package listed both as common and in the chunk
				// is checked once. A grade with no chunk checks only the common packages.
				packageIdsToDownload = packageIdsToDownload.Union(chunkStatus.Chunk.PackageIds);
			}

			// Check if we are missing any packages that cannot be streamed
			IEnumerable<PackageArchiveManifest> notStreamablePackages = packageIdsToDownload
				.Select(packageId => assetManifest.GetPackageById(packageId))
				.Where(package => !package.IsStreamable);
			// Non-streamable packages must be on disk whatever the download mode, so a missing one
			// means a download regardless of PreferStreaming.
			if (!status.ArePackagesLocallyAvailable(notStreamablePackages.Select(package => package.Id)))
			{
				return true;
			}

			// If streaming is preferred, we only care about the packages that cannot be streamed
			if (downloadModeModel.PreferStreaming)
			{
				return false;
			}

			// Otherwise we also care about streamable packages
			return !status.ArePackagesLocallyAvailable(packageIdsToDownload);
		}

		/// <summary>
		/// First checks if all non-streamable packages have been downloaded. 
		/// Then if we prefer streaming we are fine.
		/// Otherwise, also checks if streamable packages have been downloaded
		/// </summary>
		public bool CommonPackagesNeedDownload(Programme.Model.Programme programme)
		{
			IProgrammeRemoteContentStatus status = GetProgrammeContentStatus(programme);
			if (status == null)
			{
				Debug.LogError($"[{GetType().Name}] CommonPackagesNeedDownload called for unknown programme with id: {programme?.Id}");
				return false;
			}
			
			RemoteAssetsManifest assetManifest = GetAssetsManifestForProgramme(programme, false);
			// Same rules as GradeNeedsDownload, restricted to the common packages.
			IEnumerable<string> packageIds = assetManifest.CommonPackageIds.AsEnumerable();

			// Check if we are missing any packages that can not be streamed
			IEnumerable<PackageArchiveManifest> notStreamablePackages = packageIds
				.Select(packageId => assetManifest.GetPackageById(packageId))
				.Where(package => !package.IsStreamable);
			if (!status.ArePackagesLocallyAvailable(notStreamablePackages.Select(package => package.Id)))
			{
				return true;
			}

			if (downloadModeModel.PreferStreaming)
			{
				return false;
			}

			return !status.ArePackagesLocallyAvailable(packageIds);
		}

		public async Task RefreshRemoteContentStatus(IEnumerable<Programme.Model.Programme> programmes)
		{
			// Programmes are refreshed one after another; an exception from one stops the loop,
			// leaving later programmes unrefreshed.
			foreach (Programme.Model.Programme programme in programmes)
			{
				await RefreshRemoteContentStatus(programme);
			}
		}

		public async Task RefreshRemoteContentStatus(Programme.Model.Programme programme)
		{
			// The local manifest is read first (memory, then disk) and may be null on a fresh
			// install.
			RemoteAssetsManifest localAssetsManifest = GetAssetsManifestForProgramme(programme, true);

			RemoteAssetsManifest remoteAssetsManifest;
			bool isRemoteAvailable;
			try
			{
				remoteAssetsManifest = await FetchRemoteAssetsManifestForProgramme(programme);

				// On success the fetched manifest replaces the cached one and is saved to disk, so
				// it can serve as the fallback when offline later.
				remoteManifestsPerProgramme[programme] = remoteAssetsManifest;
				PersistAssetsManifest(programme, remoteAssetsManifest, false);

				isRemoteAvailable = true;
				Debug.Log($"[{GetType().Name}] Refreshed remote content status for Programme {programme.Id}!");
			}
			catch (RequiredConnectionNotAvailableException)
			{
				// Offline fallback order: cached remote manifest (memory or disk), then the local
				// manifest. The status is then built with isRemoteAvailable false.
				remoteAssetsManifest = GetAssetsManifestForProgramme(programme, isLocal: false) ?? localAssetsManifest;
				isRemoteAvailable = false;
				
				if (remoteAssetsManifest == null)
				{
					Debug.LogWarning($"[{GetType().Name}] Could not refresh remote content status for Programme {programme.Id} - also no cached available! A network connection is required.");
					// Rethrows only when there is nothing at all to build a status from. Other
					// exception types are not caught here and propagate to the caller.
					throw;
				}

				Debug.Log($"[{GetType().Name}] Could not refresh remote content status for Programme {programme.Id} - using cached instead!");
			}

			// The status object is created once per programme and reused, so references held by
			// callers stay valid across refreshes; UpdateStatus runs in both cases.
			if (!contentStatusPerProgramme.TryGetValue(programme, out ProgrammeRemoteContentStatus programmeContentStatus))
			{
				programmeContentStatus = new ProgrammeRemoteContentStatus(programme, remoteAssetsManifest, localAssetsManifest, isRemoteAvailable, downloadModeModel.PreferStreaming);
				contentStatusPerProgramme[programme] = programmeContentStatus;
			}
			
			programmeContentStatus.UpdateStatus(remoteAssetsManifest, localAssetsManifest, isRemoteAvailable, downloadModeModel.PreferStreaming);
		}

		private async Task<RemoteAssetsManifest> FetchRemoteAssetsManifestForProgramme(Programme.Model.Programme programme)
		{
			string url = UrlUtils.UrlCombine(programme.RemoteContentHostAddress, remoteContentHostConfig.AssetsManifest);

			Uri uri = new Uri(url);
			var webRequest = new WebRequest(uri, HTTPMethods.Get);
			// Builds the manifest URL from the programme's host address and the configured
			// manifest path, then sends a GET.
			await webRequest.Send();

			if (webRequest.IsSuccess)
			{
				return JsonConvert.DeserializeObject<RemoteAssetsManifest>(webRequest.Response.DataAsText);
			}

			// Network issues become RequiredConnectionNotAvailableException, which
			// RefreshRemoteContentStatus treats as offline and answers with a cached manifest. Any
			// other failure throws a different exception that the refresh does not catch.
			if (webRequest.ResultState == WebRequest.ResultStateType.NetworkIssue)
			{
				Debug.LogWarning($"[{GetType().Name}] Fail to request {webRequest.Request.Current}; Request State: {webRequest.Request.State}; Result?: {webRequest.Response?.StatusCode} {webRequest.Response?.Message}; Exception: {webRequest.RequestException?.GetType().Name} - {webRequest.RequestException?.Message}");
				throw new RequiredConnectionNotAvailableException();
			}
			
			throw webRequest.RequestException ?? new AssetsManifestRequestException(url, webRequest);
		}

		public async Task ApplyContentStatus(IProgrammeRemoteContentStatus status, Action<IRemoteContentService.IContentProgress> onProgress)
		{
			Programme.Model.Programme programme = status.Programme;

			// Download and removal lists come from the status, so the chunk actions set on it
			// before this call decide what happens.
			IReadOnlyList<IProgrammeRemoteContentStatus.PackageDownloadInfo> packageDownloadInfos = status.GetPackagesToDownload();
			IReadOnlyList<IProgrammeRemoteContentStatus.PackageRemoveInfo> packageRemoveInfos = status.GetPackagesToRemove();

			long totalSizeToDownload = status.GetTotalDownloadSizeBytes();
			long totalSizeToRemove = status.GetTotalSizeBytesToBeRemoved();

			// The cached remote manifest supplies the chunk and common-package lists written into
			// the local manifest at the end.
			RemoteAssetsManifest remoteAssetsManifest = GetAssetsManifestForProgramme(programme, false);
			string programmeDownloadPath = GetDownloadDirectoryPath(programme);
			
			var progress = new ContentProgress();

			try
			{
				progress.TotalDownloadSizeBytes = totalSizeToDownload;
				progress.Step = IRemoteContentService.IContentProgress.ProgressStep.Download;
				onProgress?.Invoke(progress);
				
				// Deferred query; it is enumerated again in the extraction phase below, so
				// packageDownloadInfos must not change in between.
				IEnumerable<IProgrammeRemoteContentStatus.PackageDownloadInfo> packagesWithIndividualFilesToDownload = packageDownloadInfos.Where(info => info.IsIndividualDownload);
				foreach (IProgrammeRemoteContentStatus.PackageDownloadInfo info in packagesWithIndividualFilesToDownload)
				{
					// Single files go under download-temp/<packageId>/<path in archive>, the same
					// layout MoveIndividualFiles reads from.
					string destinationPath = Path.Combine(programmeDownloadPath, info.PackageToDownload.Id);
					await DownloadIndividualFiles(info.IndividualFilesToDownload, programme.RemoteContentHostAddress, destinationPath, (long deltaBytes) =>
					{
						// Each callback adds that chunk's share of the total. Example: 250 bytes
						// of a 1000-byte total adds 0.25.
						progress.DownloadProgress01 += (float)deltaBytes / totalSizeToDownload;
						progress.DownloadedSizeBytes += deltaBytes;
						onProgress?.Invoke(progress);
					});
				}
				
				var fullPackagesToDownload = packageDownloadInfos
					.Where(info => !info.IsIndividualDownload)
					.Select(info => info.PackageToDownload).ToList();
				
				await DownloadPackages(fullPackagesToDownload, programme.RemoteContentHostAddress, programmeDownloadPath, (long deltaBytes) =>
				{
					progress.DownloadProgress01 += (float)deltaBytes / totalSizeToDownload;
					progress.DownloadedSizeBytes += deltaBytes;
					onProgress?.Invoke(progress);
				});
				// Pinned to 1 once every download has finished.
				progress.DownloadProgress01 = 1f;
				
				progress.Step = IRemoteContentService.IContentProgress.ProgressStep.Extraction;
				onProgress?.Invoke(progress);

				// Denominator for the per-file move progress below: one unit per single file plus
				// one per package.
				int totalToExtract = packageDownloadInfos.SelectMany(info => info.IndividualFilesToDownload).Count() + packageDownloadInfos.Count();

				foreach (IProgrammeRemoteContentStatus.PackageDownloadInfo info in packagesWithIndividualFilesToDownload)
				{
					string sourcePath = Path.Combine(programmeDownloadPath, info.PackageToDownload.Id);
					// Each moved file adds 1/totalToExtract to extraction progress.
					await MoveIndividualFiles(info.IndividualFilesToDownload, programme, sourcePath, delta =>
					{
						progress.ExtractionProgress01 += (float)delta / totalToExtract;
						
						Debug.Log($"Moving progress: {progress.ExtractionProgress01}");
						onProgress?.Invoke(progress);
					});
				}

				await ExtractPackages(fullPackagesToDownload, programme, programmeDownloadPath, progressValue =>
				{
					// Archive extraction reports an overall fraction, so it replaces the
					// extraction value instead of adding to it.
					progress.ExtractionProgress01 = progressValue.fraction;
					onProgress?.Invoke(progress);
				});
				progress.ExtractionProgress01 = 1f;
				
				var packagesToRemove = packageRemoveInfos.Select(info => info.PackageArchiveManifest).ToList();
				int totalToRemove = packageRemoveInfos.SelectMany(info => info.IndividualFiles).Count() + packageRemoveInfos.Count();
				progress.TotalRemovalSizeBytes = totalSizeToRemove;
				
				// Each callback carries the byte size of one deleted item, which is summed into
				// RemovedSizeBytes and the removal fraction.
				await RemovePackages(packagesToRemove, programme, (long deltaBytes) =>
				{
					progress.RemovalProgress01 += (float)deltaBytes / totalSizeToRemove;
					progress.RemovedSizeBytes += deltaBytes;
					onProgress?.Invoke(progress);
				});
				progress.RemovalProgress01 = 1f;
			}
			finally
			{
				// The temporary folder is deleted on success or failure. After a failure the
				// exception propagates from here, so the local manifest below is not rewritten.
				if (Directory.Exists(programmeDownloadPath))
				{
					Directory.Delete(programmeDownloadPath, true);
				}
			}
			
			// Write the updated local manifest
			var packageIdsThatHaveBeenRemoved = packageRemoveInfos.Select(package => package.PackageArchiveManifest.Id);
			
			RemoteAssetsManifest localAssetsManifest = GetAssetsManifestForProgramme(programme, true) ?? new RemoteAssetsManifest();
			// Local packages that were just downloaded again are dropped here so that the fresh
			// entry from packageDownloadInfos replaces them and no id appears twice.
			IEnumerable<PackageArchiveManifest> otherPreviouslyDownloadedPackages = localAssetsManifest.Packages?.Where(localPackage => !packageDownloadInfos.Any(p => p.PackageToDownload.Id == localPackage.Id)) ?? new List<PackageArchiveManifest>();
			
			localAssetsManifest.CommonPackageIds = remoteAssetsManifest.CommonPackageIds.ToList();
			localAssetsManifest.Chunks = remoteAssetsManifest.Chunks.ToList();
			// New local package list = downloaded packages + other earlier packages − removed
			// ones. Example: local {A,B}, download {B,C}, remove {A} gives {B,C}.
			localAssetsManifest.Packages = packageDownloadInfos
					.Select(info => info.PackageToDownload)
					.Concat(otherPreviouslyDownloadedPackages)
					.Where(package => !packageIdsThatHaveBeenRemoved.Contains(package.Id))
					.ToList();
			PersistAssetsManifest(programme, localAssetsManifest, true);

			// update the content status obj with the real local availability (package info should be updated already)
			((ProgrammeRemoteContentStatus)status).UpdateStatus(remoteAssetsManifest, localAssetsManifest, status.IsRemoteAvailable, downloadModeModel.PreferStreaming);
			
			// reset the chunk actions
			foreach (IChunkStatus chunkStatus in status.ChunkStatuses)
			{
				// Clears pending actions so the next GetPackagesToDownload/GetPackagesToRemove
				// starts from nothing.
				status.SetChunkAction(chunkStatus, IChunkStatus.ChunkAction.None);
			}
			
			progress.Step = IRemoteContentService.IContentProgress.ProgressStep.Finish;
			onProgress?.Invoke(progress);
		}

		public void LoadProgrammeContent(Programme.Model.Programme programme)
		{
			// Set before the folder scan, so it changes even if the content folder is missing and
			// GetDirectories throws DirectoryNotFoundException.
			CurrentProgramme = programme;
			string assetLibsRootDirectoryPath = GetContentExtractedPath(programme);
			string[] assetLibRootPathsInDirectory = Directory.GetDirectories(assetLibsRootDirectoryPath);
			foreach (string assetLibraryRootPath in assetLibRootPathsInDirectory)
			{
				string assetLibraryName = Path.GetFileName(assetLibraryRootPath);
				// Each top-level folder in the content path is registered as a library named after
				// the folder.
				persistentContentService.SetContentLibraryPath(assetLibraryName, assetLibraryRootPath);
			}
		}

		#endregion

		#region Download
		
		public async Task DownloadDemoPackagesForProgramme(Programme.Model.Programme programme)
		{
			string downloadPath = GetDownloadDirectoryPath(programme);
			try
			{
				Debug.Log($"[{GetType().Name}] Downloading demo packages for programme id '{programme.Id}'.");
				// The dictionary indexer throws if the programme was never refreshed; like every
				// error in this method it is logged below and not rethrown.
				RemoteAssetsManifest remoteManifest = remoteManifestsPerProgramme[programme];

				await DownloadPackages(remoteManifest.DemoPackages, programme.RemoteContentHostAddress, downloadPath,
					deltaBytes =>
					{
					});

				await ExtractPackages(remoteManifest.DemoPackages, programme, downloadPath,
					progress =>
					{
					});

				RemoteAssetsManifest localAssetsManifest =
					GetAssetsManifestForProgramme(programme, true) ?? new RemoteAssetsManifest();
				localAssetsManifest.DemoPackageIds = remoteManifest.DemoPackageIds;
				// Replaces demo entries: any local package whose id is a demo id is dropped, then
				// the remote demo package entries are appended.
				localAssetsManifest.Packages = localAssetsManifest.Packages
					.Where(package => !remoteManifest.DemoPackageIds.Contains(package.Id)).ToList();
				localAssetsManifest.Packages.AddRange(remoteManifest.DemoPackages);
				PersistAssetsManifest(programme, localAssetsManifest, true);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			finally
			{
				if (Directory.Exists(downloadPath))
				{
					Directory.Delete(downloadPath, true);
				}
			}
		}

		/// <summary>
		/// Each archive is saved as download-temp/&lt;packageId&gt;, the path ExtractPackages later
		/// reads and deletes.
		/// </summary>
		private async Task DownloadPackages(IEnumerable<PackageArchiveManifest> packagesToDownload, string hostAddress, string destinationPath, Action<long> onProgress)
		{
			foreach (PackageArchiveManifest package in packagesToDownload)
			{
				string packageUrl = UrlUtils.UrlCombine(hostAddress, package.Url);
				string destinationFilePath = Path.Combine(destinationPath, package.Id);
				await DownloadFile(packageUrl, destinationFilePath, (downloaded, fileSize, delta) =>
				{
					// Only the byte delta is passed on; cumulative and total sizes are ignored.
					onProgress(delta);
				});
			}
		}
		
		private async Task DownloadIndividualFiles(IEnumerable<FileInPackage> individualFiles, string hostAddress, string destinationPath, Action<long> onProgress)
		{
			foreach (var file in individualFiles)
			{
				var packageUrl = UrlUtils.UrlCombine(hostAddress, file.Url);
				// Rejects paths in the file list that would land outside the temporary package
				// folder.
				var destinationFilePath = CombineWithinDirectory(destinationPath, file.PathInArchive);
				await DownloadFile(packageUrl, destinationFilePath, (downloaded, fileSize, delta) =>
				{
					onProgress(delta);
				});
			}
		}
		
		private async Task MoveIndividualFiles(IEnumerable<FileInPackage> individualFiles, Programme.Model.Programme programme, string downloadPath, Action<int> onProgress)
		{
			// Files are moved to the same relative path under the content folder, not under a
			// package subfolder.
			string contentPath = GetContentExtractedPath(programme);

			foreach (var file in individualFiles)
			{
				var source = CombineWithinDirectory(downloadPath, file.PathInArchive);
				var destination = CombineWithinDirectory(contentPath, file.PathInArchive);
				
				FileSystemUtils.EnsureDirectoryToFilePathExists(destination);

				await UniTask.RunOnThreadPool(() =>
				{
					// Copy-with-overwrite then delete acts as a move that also replaces an
					// existing file; it runs on the thread pool to keep file I/O off the calling
					// thread.
					File.Copy(source, destination, true);
					File.Delete(source);
				});
				
				Debug.Log($"[{GetType().Name}] Moved '{destination}'!");
				onProgress(1);
			}
		}
		
		private async Task ExtractPackages(IEnumerable<PackageArchiveManifest> packagesToExtract, Programme.Model.Programme programme, string packagesPath, Action<Progress> onProgress)
		{
			// Progress is weighted by archive size, not package count.
			long totalArchiveSizeBytes = packagesToExtract.Sum(package => package.ArchiveSizeBytes);
			string extractDestinationPath = GetContentExtractedPath(programme);
			float totalPackageSizeExtracted = 0;
			
			foreach ((PackageArchiveManifest package, _) in packagesToExtract.WithIndex())
			{
				long packageSizeBytes = package.ArchiveSizeBytes;
				string packagePath = Path.Combine(packagesPath, package.Id);
				var packageArchiveMeta = await ExtractPackageArchive(package, packagePath, extractDestinationPath, progess =>
				{
					float progress = packageSizeBytes * progess.fraction;
					// Example: packages of 100 and 300 bytes, halfway through the second: (100 +
					// 300 × 0.5) / 400 = 0.625.
					float fraction = (totalPackageSizeExtracted + progress) / totalArchiveSizeBytes;
					onProgress?.Invoke(new Progress{percentage = fraction*100, fraction = fraction});
				});
				
				// The meta file lists the extracted files of the package, kept beside the content.
				PersistArchiveMeta(programme, packageArchiveMeta);

				// The archive is deleted right after extraction, so a failure partway leaves
				// earlier packages extracted and their archives gone.
				File.Delete(packagePath);

				totalPackageSizeExtracted += packageSizeBytes;
			}
			// A final 100% is always sent, also when the package list is empty.
			onProgress(new Progress{percentage = 100, fraction = 1});
		}
		
		private async Task RemovePackages(IEnumerable<PackageArchiveManifest> packagesToRemove, Programme.Model.Programme programme, Action<long> onProgress)
		{
			foreach (PackageArchiveManifest package in packagesToRemove)
			{
				// Packages are removed in order; each callback carries the size of one deleted
				// item, not a running total.
				await RemovePackage(programme, package, totalRemovedSizeBytes =>
				{
					onProgress(totalRemovedSizeBytes);
				});
			}
		}

		private string GetProgrammeLocalDirectoryPath(Programme.Model.Programme programme)
		{
			return Path.Combine(PersistentContentService.CachePath, programme.Id);
		}

		private string GetDownloadDirectoryPath(Programme.Model.Programme programme)
		{
			// Temporary folder sits beside the content folder, so deleting it recursively never
			// touches extracted content.
			return Path.Combine(GetProgrammeLocalDirectoryPath(programme), "download-temp");
		}

		private static string CombineWithinDirectory(string basePath, string relativePath)
		{
			// If relativePath is rooted, Path.Combine returns it unchanged, and the check below
			// then rejects it unless it lies under basePath.
			string combined = Path.Combine(basePath, relativePath);
			// The appended separator makes a sibling such as "contentX" fail the prefix test
			// against "content/".
			string fullBase = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(combined);
			// Example: base "/cache/p1/content" and relative "../x" resolve to "/cache/p1/x",
			// which lacks the prefix "/cache/p1/content/", so InvalidDataException is thrown.
			if (!fullPath.StartsWith(fullBase, StringComparison.Ordinal))
			{
				throw new InvalidDataException($"Path '{relativePath}' is outside of '{basePath}'.");
			}
			return combined;
		}

		#endregion

		#region Persistency
		
		/// <summary>
		/// Returns the cached manifest unless forceLoadFromPersistency is set, otherwise reads the
		/// JSON file and caches it.
		/// </summary>
		public RemoteAssetsManifest GetAssetsManifestForProgramme(Programme.Model.Programme programme, bool isLocal, bool forceLoadFromPersistency = false)
		{
			Dictionary<Programme.Model.Programme, RemoteAssetsManifest> manifestsPerProgramme = isLocal ? localManifestsPerProgramme : remoteManifestsPerProgramme;
			if (!forceLoadFromPersistency && manifestsPerProgramme.TryGetValue(programme, out RemoteAssetsManifest manifest))
			{
				return manifest;
			}
			
			string filePath = isLocal ? GetLocalAssetsManifestFilePath(programme) : GetRemoteAssetsManifestFilePath(programme);
			manifest = persistentContentService.LoadJson<RemoteAssetsManifest>(filePath);
			if (manifest == null)
			{
				// A missing manifest is not cached, so a later call reads the file again.
				return null;
			}

			manifestsPerProgramme[programme] = manifest;
			return manifest;
		}

		public void PersistAssetsManifest(Programme.Model.Programme programme, RemoteAssetsManifest assetsManifest, bool isLocal)
		{
			string filePath = isLocal ? GetLocalAssetsManifestFilePath(programme) : GetRemoteAssetsManifestFilePath(programme);
			FileSystemUtils.EnsureDirectoryToFilePathExists(filePath);
			// Writes indented JSON and overwrites any earlier file; the memory cache is not
			// changed here.
			File.WriteAllText(filePath, JsonConvert.SerializeObject(assetsManifest, Formatting.Indented));
		}
		
		public void PersistArchiveMeta(Programme.Model.Programme programme, PackageArchiveMeta meta)
		{
			// Written as <packageId>.meta in the content folder, the same path RemovePackage
			// deletes.
			string metaFilePath = Path.Combine(GetContentExtractedPath(programme), $"{meta.PackageId}.meta");
			FileSystemUtils.EnsureDirectoryToFilePathExists(metaFilePath);
			File.WriteAllText(metaFilePath, JsonConvert.SerializeObject(meta, Formatting.Indented));
		}
		
		public static string GetContentExtractedPath(Programme.Model.Programme programme)
		{
			// Layout: <CachePath>/<programme id>/content, which also holds both manifest files.
			return Path.Combine(PersistentContentService.CachePath, programme.Id, "content");
		}

		public static string GetLocalAssetsManifestFilePath(Programme.Model.Programme programme)
		{
			return Path.Combine(GetContentExtractedPath(programme), LocalAssetsManifestFileName);
		}

		public static string GetRemoteAssetsManifestFilePath(Programme.Model.Programme programme)
		{
			return Path.Combine(GetContentExtractedPath(programme), RemoteAssetsManifestFileName);
		}
		
		#endregion
		
		private async UniTask DownloadFile(string url, string destinationFilePath, Action<long, long, long> onProgress)
		{
			string fileName = Path.GetFileName(destinationFilePath);
			
			// Creates the parent folder first; FileMode.Create truncates any file left over from
			// an earlier try.
			Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
			Uri uri = new Uri(url);
			var fileStream = new FileStream(destinationFilePath, FileMode.Create);

			bool isFinished = false;
			long previousDownloaded = 0;
			// Watchdog timestamp; every progress event pushes it forward, so the timeout measures
			// silence, not total download time.
			float lastIsAliveTime = Time.time;
			float isAliveTimeout = 60;
			var httpRequest = new HTTPRequest(uri, (request, response) => { isFinished = true; });
			httpRequest.OnDownloadProgress += (request, downloaded, length) =>
			{
				// The library reports cumulative bytes; subtracting the last value turns them into
				// deltas. Example: events at 1000 then 2500 give deltas 1000 and 1500.
				long delta = downloaded - previousDownloaded;
				previousDownloaded = downloaded;
				lastIsAliveTime = Time.time;
				onProgress?.Invoke(downloaded, length, delta);
			};
			httpRequest.OnStreamingData += (request, response, dataFragment, dataFragmentLength) =>
			{
				// Only fragments from a successful response are written, so an error body never
				// ends up in the file.
				if (response != null && response.IsSuccess)
				{
					fileStream.Write(dataFragment, 0, dataFragmentLength);
				}

				return true;
			};
			httpRequest.DisableCache = true;
			// The library's own streaming timeout is turned off, which leaves the 60-second
			// progress watchdog below in control.
			httpRequest.EnableTimoutForStreaming = false;

			Debug.Log($"[{GetType().Name}] Downloading '{fileName}' from '{url}' ...");
			httpRequest.Send().ToUniTask().Forget();
			// Time.time is Unity's scaled game time, so the timeout follows Time.timeScale.
			await UniTask.WaitUntil(() => isFinished || Time.time - lastIsAliveTime >= isAliveTimeout);

			if (!isFinished)
			{
				Debug.LogWarning($"[{GetType().Name}] Download timeout! Did not receive any progress for {isAliveTimeout:0} seconds. Aborting request...");
				httpRequest.Abort();
			}
			
			// The stream is closed before the result check so the file can be deleted on failure.
			fileStream.Close();
			fileStream.Dispose();

			if (httpRequest.State == HTTPRequestStates.Finished && httpRequest.Response != null && httpRequest.Response.IsSuccess)
			{
				Debug.Log($"[{GetType().Name}] Downloaded '{fileName}' into '{destinationFilePath}'!");
				return;
			}
			
			if (File.Exists(destinationFilePath))
			{
				// A failed or aborted download leaves no partial file behind.
				File.Delete(destinationFilePath);
			}
				
			Debug.LogWarning($"[{GetType().Name}] Failed to download {httpRequest.CurrentUri}; Request State: {httpRequest.State}; Result?: {httpRequest.Response?.StatusCode} {httpRequest.Response?.Message}; Exception: {httpRequest.Exception?.GetType().Name} - {httpRequest.Exception?.Message}");
			// Every failure, HTTP error or timeout, surfaces as this exception.
			throw new RequiredConnectionNotAvailableException();
		}

		private async Task<PackageArchiveMeta> ExtractPackageArchive(PackageArchiveManifest package, string sourceArchive, string destinationFolder, Action<Progress> onProgress)
		{
			Debug.Log($"[{GetType().Name}] Extracting zip '{sourceArchive}' to '{destinationFolder}'");
			Directory.CreateDirectory(destinationFolder);

			// Windows file systems ignore case; the overwrite callback below relies on this flag.
			bool fileSystemIsCaseInsensitive = Application.platform == RuntimePlatform.WindowsPlayer ||
			                                   Application.platform == RuntimePlatform.WindowsEditor;

			// Extraction and the later entry scan run on a worker thread, so onProgress is also
			// called from that thread.
			var packageArchiveMeta = await UniTask.RunOnThreadPool(() =>
			{
				// Count the number of files and directories, to update the progress handler
				ZipFile tempZipFile = new ZipFile(sourceArchive);
				// Entry count, directories included, is the progress denominator; ProcessFile
				// below counts files only.
				long numberOfFilesInZip = tempZipFile.Count;
				float numberOfFilesExtracted = 0;
				tempZipFile.Close();
				
				// Extract everything
				FastZipEvents fastZipEvents = new FastZipEvents();
				fastZipEvents.ProcessFile = (sender, args) =>
				{
					++numberOfFilesExtracted;
					float progress = numberOfFilesExtracted / (float)numberOfFilesInZip;
					onProgress?.Invoke(new Progress{percentage = progress*100, fraction = progress});
				};

				FastZip fastZip = new FastZip(fastZipEvents);
				// With Overwrite.Prompt the callback decides each existing file; it always returns
				// true, so files are overwritten, and on Windows the old file is deleted first so
				// a name differing only in case is replaced.
				fastZip.ExtractZip(sourceArchive, destinationFolder, FastZip.Overwrite.Prompt, file =>
				{
					// FileStream does not overwrite the file if only casing differs on Windows OS
					if (fileSystemIsCaseInsensitive)
					{
						File.Delete(file);
					}

					return true;
				}, null, null, false, false);
				
				ZipFile zipFile = new ZipFile(sourceArchive);
				PackageArchiveMeta meta = new PackageArchiveMeta{PackageId = package.Id}; 
				// A second pass records only file entries, with their names as stored in the
				// archive, in the meta.
				foreach (ZipEntry zipEntry in zipFile)
				{
					if (zipEntry.IsFile)
					{
						meta.Files.Add(zipEntry.Name);
					}
				}
				zipFile.Close();

				return meta;
			});
			
			Debug.Log($"[{GetType().Name}] Zip '{sourceArchive}' extracted!");
			return packageArchiveMeta;
		}

		private UniTask RemovePackage(Programme.Model.Programme programme, PackageArchiveManifest package, Action<long> onProgress)
		{
			Debug.Log($"[{GetType().Name}] Removing content from package id '{package.Id}'");

			// Packages with listed assets are removed file by file; others as a folder, or a file,
			// named after the package id.
			if (package.Assets.Any())
			{
				foreach (FileInPackage individualAsset in package.Assets)
				{
					string path = CombineWithinDirectory(GetContentExtractedPath(programme), individualAsset.PathInArchive);
					Debug.Log($"[{GetType().Name}] Removing individual content asset at path '{path}'");
					try
					{
						File.Delete(path);
					}
					catch (Exception e)
					{
						// Failures are logged and removal continues; progress is still reported
						// for the item.
						Debug.LogError($"[{GetType().Name}] Exception whilst removing individual asset at {path}. Exception: {e}");
					}
                
					onProgress(individualAsset.FileSizeBytes);
				}
			}
			else
			{
				string path = CombineWithinDirectory(GetContentExtractedPath(programme), package.Id);
				Debug.Log($"[{GetType().Name}] Removing content directory at path '{path}'");
				try
				{
					if (Directory.Exists(path))
					{
						Directory.Delete(path, true);
					}
					else
					{
						File.Delete(path);
					}
				}
				catch (Exception e)
				{
					Debug.LogError($"[{GetType().Name}] Exception whilst removing package at {path}. Exception: {e}");
				}
                
				onProgress(package.ArchiveSizeBytes);
			}
			
			// Remove meta file too
			string metaPath = CombineWithinDirectory(GetContentExtractedPath(programme), $"{package.Id}.meta");
			try
			{
				File.Delete(metaPath);
			}
			catch (Exception e)
			{
				Debug.LogError($"[{GetType().Name}] Exception whilst removing package meta file at {metaPath}. Exception: {e}");
			}

			// All work is synchronous; the returned task is already complete.
			return UniTask.CompletedTask;
		}

		/// <summary>
		/// Progress value in two forms: fraction in 0..1 and percentage = fraction × 100.
		/// </summary>
		public struct Progress
		{
			public float percentage;
			public float fraction;
		}
		
		public class ContentProgress : IRemoteContentService.IContentProgress
		{
			/// <summary>
			/// Weights 0.8/0.15/0.05 add up to 1. Example: download 1, extraction 0.5, removal 0
			/// gives 0.8 + 0.075 = 0.875.
			/// </summary>
			public float TotalProgress01 { get => DownloadProgress01 * 0.8f + ExtractionProgress01 * 0.15f + RemovalProgress01 * 0.05f; }
			public float DownloadProgress01 { get; internal set; }
			public float ExtractionProgress01 { get; internal set; }
			public float RemovalProgress01 { get; internal set; }

			public long RemovedSizeBytes { get; internal set; }
			public long DownloadedSizeBytes { get; internal set; }
			public long TotalDownloadSizeBytes { get; internal set; }
			public long TotalRemovalSizeBytes { get; internal set; }
			public IRemoteContentService.IContentProgress.ProgressStep Step { get; internal set; }
		}
	}
}
