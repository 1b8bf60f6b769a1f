/*
 * Registers the content-removal panels, controller and command factory with the Zenject container,
 * and defines the command that clears local programme content. RemoveUnusedContent refreshes the
 * remote status and then, on a thread-pool thread, walks each programme's cache folder. For each
 * folder it builds the list of files still referenced by manifests, package meta files or asset
 * lists, rewrites the local manifest, and deletes every other file.
 * PromptRemoveAllStreamableChunks instead collects, per programme, the grades whose locally
 * available chunks hold only streamable packages, hands them to the controller and waits for its
 * result. Both flows show the global loader before they touch content.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Zenject;
using Syvovo.Events;
using Syvovo.ScreenTransition;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.FileSystem.Util;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Providers;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;

namespace MelvoRio.CantWaitToLearn.RemoveContent
{
    public class RemoveContentInstaller : MonoInstaller
    {
        [SerializeField] private ContentRemovalConfirmationPanelView contentRemovalConfirmationPanelView;
        [SerializeField] private ContentRemovalProgressPanelView contentRemovalProgressPanelView;

        public override void InstallBindings()
        {
            // NonLazy makes each panel prefab instantiate when the container is built rather than
            // on first injection.
            Container
              .Bind<ContentRemovalConfirmationPanelView>()
              .FromComponentInNewPrefab(contentRemovalConfirmationPanelView).AsSingle().NonLazy();

            Container
              .Bind<ContentRemovalProgressPanelView>()
              .FromComponentInNewPrefab(contentRemovalProgressPanelView).AsSingle().NonLazy();

            // The controller is a component added to a fresh GameObject, and one instance is
            // shared by every command that injects it.
            Container
              .Bind<RemoveContentController>()
              .FromNewComponentOnNewGameObject()
              .AsSingle().NonLazy();

            // Transient binding: every Factory.Create call yields a new command with its fields
            // injected.
            Container.BindFactory<LaunchRemoveContentFlowCommand, LaunchRemoveContentFlowCommand.Factory>()
                .AsTransient();
        }
    }

    /// <summary>
    /// Short-lived command that drives both removal flows; its collaborators arrive only by field
    /// injection, so an instance made with new would have them all null.
    /// </summary>
    public class LaunchRemoveContentFlowCommand
    {
        [Inject] protected RemoveContentController removeContentController;
        [Inject] protected IEventDispatcher eventDispatcher;
        [Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
        [Inject] protected ProgrammeLibrary programmeLibrary;
        [Inject] protected ResetCurrentProgrammeContentCommand.Factory resetCurrentProgrammeContentFactory;
        [Inject] protected ProgressProvider progressProvider;
        [Inject] protected RemoteContentService remoteContentService;
        [Inject] protected DownloadModeModel downloadModeModel; 

        public async UniTask RemoveUnusedContent()
        {
            // The loader is shown before the remote refresh so that the wait is covered; it is
            // hidden only in the finally block, after control returns to the main thread.
            await globalLoaderView.ShowAsync(false);
            string localCachePath = PersistentContentService.CachePath;
            Debug.Log("RemoveUnusedContent: Removing unused content...");
            // The stopwatch starts only after the refresh below, so the logged time covers the
            // file scan and the deletion alone.
            var timer = new Stopwatch();
            await UpdateRemoteContentStatus();
            // Statuses are captured on the main thread before the thread switch; ToList forces the
            // query to run now instead of inside the background loop.
            List<IProgrammeRemoteContentStatus> programmeStatuses =
                programmeLibrary.Programmes.Select(p => remoteContentService.GetProgrammeContentStatus(p))
                    .ToList();
            // Read once before leaving the main thread and reused for every programme.
            var preferStreaming = downloadModeModel.PreferStreaming;
            timer.Start();
            // Everything up to finally runs on a thread-pool thread, which keeps file enumeration
            // and deletion off the main thread.
            await UniTask.SwitchToThreadPool();
            try
            {
            foreach (var programmeContentStatus in programmeStatuses)
            {
                Debug.Log("RemoveUnusedContent: Cleaning up unused content for the '" +
                          programmeContentStatus.Programme.Id + "' programme.");
                var programmeContentPath =
                    FileSystemUtils.GetFullPathFromCombinedPaths(localCachePath, programmeContentStatus.Programme.Id,
                        "content");
                // The manifest requested with true decides which packages are kept; the one
                // requested with false is consulted only for its streamable flags.
                var assetAssetsManifest =
                    remoteContentService.GetAssetsManifestForProgramme(programmeContentStatus.Programme, true);
                var streamableAssetsManifest =
                    remoteContentService.GetAssetsManifestForProgramme(programmeContentStatus.Programme, false);
                // Without a manifest nothing can be shown to be in use, so every file under the
                // content folder except *.manifest files is deleted and the programme is skipped.
                if (assetAssetsManifest == null)
                {
                    if (Directory.Exists(programmeContentPath))
                    {
                        var manifestsFiles = Directory.EnumerateFiles(programmeContentPath, "*.manifest",
                            SearchOption.AllDirectories);
                        // Except compares path strings exactly, so manifests are excluded because
                        // both enumerations return paths in the same form.
                        var nonManifestFiles = Directory
                            .EnumerateFiles(programmeContentPath, "*.*", SearchOption.AllDirectories)
                            .Except(manifestsFiles);
                        foreach (var file in nonManifestFiles)
                        {
                            File.Delete(file);
                        }
                    }

                    continue;
                }

                var currentPackages = assetAssetsManifest.Packages;

                // When streaming is preferred, packages that the false-flag manifest marks as
                // streamable are dropped from the kept list, so their files fall out of filesInUse
                // and are deleted below. Example: packages A, B and C, with B streamable, leave A
                // and C.
                if (preferStreaming)
                {
                    var streamablePackages = streamableAssetsManifest.Packages
                        .Where(package => package.IsStreamable);
                    currentPackages = currentPackages.Except(streamablePackages).ToList();
                }

                // Holds the full paths that must survive; any file on disk that is not in this
                // list is deleted.
                var filesInUse = new List<string>();

                // Manifest files are kept whatever packages remain.
                var manifestFiles = Directory.EnumerateFiles(programmeContentPath, "*.manifest", SearchOption.AllDirectories);
                foreach (var manifestFile in manifestFiles)
                {
                    filesInUse.Add(FileSystemUtils.GetFullPathFromCombinedPaths(programmeContentPath,
                        manifestFile));
                }

                foreach (var package in currentPackages)
                {
                    // Each package's .meta file is kept; when it exists it lists the package's
                    // files relative to the content folder.
                    var mainMetaFilePath = FileSystemUtils.GetFullPathFromCombinedPaths(programmeContentPath,
                        package.Id + ".meta");
                    filesInUse.Add(mainMetaFilePath);

                    if (File.Exists(mainMetaFilePath))
                    {
                        var metaJson = File.ReadAllText(mainMetaFilePath);
                        var meta = JsonConvert.DeserializeObject<PackageArchiveMeta>(metaJson);

                        var filesFromMeta = meta.Files.Select(relativeFilePath =>
                            FileSystemUtils.GetFullPathFromCombinedPaths(programmeContentPath,
                                relativeFilePath));
                        filesInUse.AddRange(filesFromMeta);
                    }
                    else
                    {
                        // fallback

                        if (package.Assets.Any())
                        {
                            // Without a meta file, the package's asset list supplies paths inside
                            // the archive; if that list is empty, the files found under the
                            // package id's folder are kept instead.
                            var filesFromAssetList = package.Assets.Select(asset =>
                                FileSystemUtils.GetFullPathFromCombinedPaths(programmeContentPath,
                                    asset.PathInArchive));
                            filesInUse.AddRange(filesFromAssetList);
                        }
                        else
                        {
                            var allFilesFromFolder = Directory.EnumerateFiles(programmeContentPath,
                            package.Id + "/*.*", SearchOption.AllDirectories);
                            filesInUse.AddRange(allFilesFromFolder);
                        }
                    }
                }

                // Collapses the duplicates that arise when several packages reference the same
                // file.
                filesInUse = filesInUse.Distinct().ToList();

                Debug.Log("RemoveUnusedContent: Updating local manifest file of programme '" +
                          programmeContentStatus.Programme.Id + "'.");

                // The manifest is rewritten with the reduced package list before any file is
                // deleted, so the persisted state already leaves out the dropped streamable
                // packages.
                assetAssetsManifest.Packages = currentPackages;

                remoteContentService.PersistAssetsManifest(programmeContentStatus.Programme,
                    assetAssetsManifest, true);
                
                // Enumerated lazily by the loop below, with filesInUse matched by exact string
                // equality.
                var unusedFilesInFileSystem = Directory
                    .EnumerateFiles(programmeContentPath, "*.*", SearchOption.AllDirectories).Except(filesInUse);

                var deletedFiles = 0;
                long deletedBytes = 0;

                foreach (var unusedFile in unusedFilesInFileSystem)
                {
                    Debug.Log("RemoveUnusedContent: Removing file at path: '" + unusedFile +
                              "'.");
                    // The length is read before deletion, because the file no longer exists
                    // afterwards.
                    var fileInfo = new FileInfo(unusedFile);
                    var bytesToDelete = fileInfo.Length;
                    File.Delete(unusedFile);
                    deletedFiles++;
                    deletedBytes += bytesToDelete;
                }

                // Integer division truncates: 3,500,000 bytes divided by 1024 twice logs 3mb.
                var deletedMegaBytes = deletedBytes / 1024 / 1024;

                Debug.Log("RemoveUnusedContent: Deleted " + deletedFiles + " files (" +
                          deletedMegaBytes +
                          "mb) in the content of programme '" + programmeContentStatus.Programme.Id + "'.");
            }

            timer.Stop();
            Debug.Log("RemoveUnusedContent: Finished removing unused content! Took " + timer.ElapsedMilliseconds +
                      "ms.");
            }
            finally
            {
            // Runs even if the loop throws, so the loader does not stay up after a failure; the
            // loader is touched only after the switch back to the main thread.
            await UniTask.SwitchToMainThread();
            await globalLoaderView.HideAsync(false);
            }
        }

        /// <summary>
        /// Returns the controller's result once the prompt flow completes.
        /// </summary>
        public async UniTask<RemoveContentResult> PromptRemoveAllStreamableChunks()
        {
            await globalLoaderView.ShowAsync(false);
            await UpdateRemoteContentStatus();
            List<IProgrammeRemoteContentStatus> programmeStatuses =
                programmeLibrary.Programmes.Select(p => remoteContentService.GetProgrammeContentStatus(p))
                    .ToList();
            var programmeToGradeIds = new Dictionary<Programme.Model.Programme, List<string>>();
            foreach (var programmeContentStatus in programmeStatuses)
            {
                // Programmes with no manifest for the true flag are skipped and get no entry in
                // the map.
                if (remoteContentService.GetAssetsManifestForProgramme(programmeContentStatus.Programme, true) !=
                    null)
                {
                    var remoteAssetManifest =
                        remoteContentService.GetAssetsManifestForProgramme(programmeContentStatus.Programme, false);
                    // A chunk qualifies when every package it references is streamable in the
                    // false-flag manifest and the chunk is available locally. All returns true for
                    // a chunk with no package ids. Example: a chunk with P1 streamable and P2 not
                    // streamable is excluded.
                    var removableGradeIds = programmeContentStatus.ChunkStatuses
                        .Where(chunkStatus => chunkStatus.Chunk.PackageIds.Select(packageId =>
                            remoteAssetManifest.GetPackageById(packageId)).All(package => package.IsStreamable))
                        .Where(chunkStatus => chunkStatus.IsLocallyAvailable)
                        .Select(chunk => chunk.Chunk.GradeId)
                        .ToList();
                    var programme = programmeContentStatus.Programme;
                    Debug.Log($"[{GetType().Name}] Grades to be prompted for removal of the " +
                              $"'{programme}' programme: {string.Join(", ", removableGradeIds)}");
                    // Dictionary.Add throws if the same programme appears twice in the library.
                    programmeToGradeIds.Add(programme, removableGradeIds);
                }
            }

            // The loader stays up until the grade map has been handed to the controller.
            await removeContentController.RemoveGradesPerProgramme(programmeToGradeIds, true);
            await globalLoaderView.HideAsync(false);
            return await WaitAndClose();
        }

        private async UniTask UpdateRemoteContentStatus()
        {
            await remoteContentService.RefreshRemoteContentStatus(programmeLibrary.Programmes);
        }

        /// <summary>
        /// Waits for the controller to complete, then shows the loader again while the controller
        /// closes; this method never hides the loader.
        /// </summary>
        private async UniTask<RemoveContentResult> WaitAndClose()
        {
            var result = await removeContentController.WaitForCompletion();
            await globalLoaderView.ShowAsync(false);
            await removeContentController.Close();
            return result;
        }

        /// <summary>
        /// Zenject placeholder factory; Create adds nothing to the base, which builds and injects a
        /// new command.
        /// </summary>
        public class Factory : PlaceholderFactory<LaunchRemoveContentFlowCommand>
        {
            public override LaunchRemoveContentFlowCommand Create()
            {
                return base.Create();
            }
        }
    }
}
