/*
 * Drives a sample scene for chunked programme content. Start runs cache migrations, fetches the
 * remote configuration, loads the enabled programmes into the library and switches to the first
 * one. It then logs which of grades 1 to 4 need a download and stores the current programme's
 * content status. Until that status is set, Update does nothing; afterwards, number keys toggle
 * download actions on single chunks and Enter applies them through the remote content service with
 * a progress label, then loads the current programme's content. Each change is written to the
 * on-screen labels and to the log.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Util;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.RemoteContent;

namespace MelvoRio.CantWaitToLearn.Samples.ContentChunkSample
{
    public class ContentChunkSampleController : MonoBehaviour
    {
        [Inject]
        private readonly RemoteConfigurationController remoteConfigurationController;
        [Inject]
        private readonly IRemoteContentService remoteContentService;
        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;
        [Inject]
        private readonly RemoteConfigurationProvider remoteConfigurationProvider;
        [Inject]
        private readonly ContentCacheMigrator contentCacheMigrator;
        [Inject]
        private readonly ChangeProgrammeCommand.Factory changeProgrammeCommandFactory;

        [SerializeField]
        private TextMeshProUGUI progressLabel;
        [SerializeField]
        private TextMeshProUGUI contentStatusLabel;
        [SerializeField]
        private TextMeshProUGUI toDownloadLabel;

        /// <summary>
        /// Null until Start completes; Update, ToggleChunkStatus and Confirm all act on this one
        /// status object.
        /// </summary>
        private IProgrammeRemoteContentStatus programmeContentStatus;

        /// <summary>
        /// Declared long so that byte-size divisions stay in long; results truncate, so 5,500,000
        /// bytes shows as 5MB.
        /// </summary>
        private const long BytesToMegaBytesFactor = 1024L * 1024L;

        protected async UniTaskVoid Start()
        {
            // These migrations run before the config fetch and programme setup; the chunk-manifest
            // migration waits until a current programme has been selected.
            await contentCacheMigrator.ExecuteMigrations();
            await remoteConfigurationController.FetchConfig();

            var remoteConfig = remoteConfigurationProvider?.GetRemoteConfig();

            // Only enabled programmes are mapped, and their order decides which one becomes
            // current.
            var programmes = remoteConfig.Programmes
                .Where(p => p.Enabled)
                .Select(ProgrammeMapper.ProgrammeFromConfig)
                .ToArray();

            // The library is cleared before adding, so it holds only the configured programmes.
            programmeLibrary.ClearProgrammes();
            programmeLibrary.AddProgrammes(programmes);

            // Null when no programme is enabled; that null is passed straight to the change
            // command.
            var initialProgramme = programmes.FirstOrDefault()?.Id;
            await changeProgrammeCommandFactory.Create(initialProgramme).Execute();
            
            await contentCacheMigrator.ExecuteMigrateToChunksManifests(programmeLibrary.CurrentProgramme);

            // Grade ids for the numbers 1 to 4; the query is lazy, so it is evaluated again for
            // each programme below.
            var gradeIds = new[] {1, 2, 3, 4}.Select(gradeNumber => Grade.IdFromNumber(gradeNumber));

            Debug.Log($"[{GetType().Name}] Available programme's: {string.Join(", ", programmes.Select(p => p.Id))}");

            foreach (var programme in programmeLibrary.Programmes)
            {
                // Each programme's status is refreshed before its four grades are queried.
                await remoteContentService.RefreshRemoteContentStatus(programme);

                foreach (var gradeId in gradeIds)
                {
                    var gradeNeedsDownload = remoteContentService.GradeNeedsDownload(programme, gradeId);
                    Debug.Log($"[{GetType().Name}] Does Grade {gradeId} for Programme {programme.Id} need a download: {gradeNeedsDownload}");
                }
            }

            // Setting this field enables the key handling in Update.
            programmeContentStatus = remoteContentService.GetProgrammeContentStatus(programmeLibrary.CurrentProgramme);
            LogProgrammeContentStatus(programmeContentStatus);
        }

        protected void Update()
        {
            if (programmeContentStatus == null)
            {
                return;
            }

            // toggle chunks using keys 1, 2, 3, ...
            for (var index = 0; index < programmeContentStatus.ChunkStatuses.Count; index++)
            {
                // Digit key codes are consecutive, so index 0 maps to Alpha1 and index 2 maps to
                // Alpha3.
                var key = KeyCode.Alpha1 + index;
                var keyDown = Input.GetKeyDown(key);
                if (keyDown)
                {
                    ToggleChunkStatus(index);
                }
            }

            // Forget starts the apply without awaiting it, so Update keeps running during the
            // download.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Confirm().Forget();
            }
        }

        private void ToggleChunkStatus(int index)
        {
            // Ignores indexes past the end of the chunk list.
            if (index >= programmeContentStatus.ChunkStatuses.Count)
            {
                return;
            }

            var chunkStatus = programmeContentStatus.ChunkStatuses[index];

            // A chunk whose grade is already present cannot be toggled.
            var gradeIsAvailable = !remoteContentService.GradeNeedsDownload(programmeContentStatus.Programme, chunkStatus.Chunk.GradeId);
            if (gradeIsAvailable)
            {
                Debug.Log($"[{GetType().Name}] Chunk {chunkStatus.Chunk.Id} is already available locally!");
                return;
            }

            // Any action other than None resets to None, and None becomes Download, so repeated
            // presses alternate.
            var newAction = chunkStatus.ActionToPerform != IChunkStatus.ChunkAction.None
                ? IChunkStatus.ChunkAction.None
                : IChunkStatus.ChunkAction.Download;
            programmeContentStatus.SetChunkAction(chunkStatus, newAction);

            Debug.Log($"[{GetType().Name}] Set chunk {chunkStatus.Chunk.Id} action to {newAction}. New total download size: {programmeContentStatus.GetTotalDownloadSizeBytes() / BytesToMegaBytesFactor}MB");

            LogProgrammeContentStatus(programmeContentStatus);
        }

        private async UniTaskVoid Confirm()
        {
            // Lazy query, evaluated when the log line below joins the chunk ids.
            var chunksToDownload = programmeContentStatus.ChunkStatuses
                .Where(chunkStatus => chunkStatus.ActionToPerform == IChunkStatus.ChunkAction.Download);

            Debug.Log($"[{GetType().Name}] Downloading: {string.Join(", ", chunksToDownload.Select(s => s.Chunk.Id))}" +
                      $" Total download size: {programmeContentStatus.GetTotalDownloadSizeBytes() / BytesToMegaBytesFactor}MB");

            Debug.Log($"[{GetType().Name}] Apply content status changes...");

            // The callback rewrites the label on every progress report; for example,
            // TotalProgress01 of 0.5 prints 50%.
            await remoteContentService.ApplyContentStatus(programmeContentStatus, progress =>
            {
                progressLabel.text = $"Progress: {progress.TotalProgress01 * 100f:0}%\n" +
                                     $"Step: {progress.Step}\n" +
                                     $"Download: {progress.DownloadedSizeBytes / BytesToMegaBytesFactor}/{progress.TotalDownloadSizeBytes / BytesToMegaBytesFactor}MB";
            });

            Debug.Log($"[{GetType().Name}] Done!");

            LogProgrammeContentStatus(programmeContentStatus);

            // Runs only after ApplyContentStatus has completed.
            remoteContentService.LoadProgrammeContent(programmeLibrary.CurrentProgramme);
        }

        /// <summary>
        /// The anonymous type's ToString renders as { id = ..., packageIds = ...,
        /// isLocallyAvailable = ..., action = ... }.
        /// </summary>
        private string ChunkStatusToString(IChunkStatus chunkStatus)
        {
            var chunkinfo = new
            {
                id = chunkStatus.Chunk.Id,
                packageIds = string.Join(", ", chunkStatus.Chunk.PackageIds),
                isLocallyAvailable = chunkStatus.IsLocallyAvailable,
                action = chunkStatus.ActionToPerform
            };

            return chunkinfo.ToString();
        }

        /// <summary>
        /// Serialized as indented JSON that includes each file's path, version and size in whole
        /// megabytes.
        /// </summary>
        private string PackageToString(IProgrammeRemoteContentStatus.PackageDownloadInfo downloadPackageInfo)
        {
            var formatted = new
            {
                id = downloadPackageInfo.PackageToDownload.Id,
                version = downloadPackageInfo.PackageToDownload.Version,
                url = downloadPackageInfo.PackageToDownload.Url,
                totalSizeMb = downloadPackageInfo.DownloadSizeBytes / BytesToMegaBytesFactor,
                files = downloadPackageInfo.IndividualFilesToDownload.Select(file => new
                {
                    path = file.PathInArchive,
                    version = file.Version,
                    sizeMb = file.FileSizeBytes / BytesToMegaBytesFactor
                })
            };

            return JsonConvert.SerializeObject(formatted, Formatting.Indented);
        }

        /// <summary>
        /// Rebuilds both labels from scratch: first the status text, then the packages still to
        /// download with their total size.
        /// </summary>
        private void LogProgrammeContentStatus(IProgrammeRemoteContentStatus programmeContentStatus)
        {
            var contentStatusText = "Content status for programme: " + programmeContentStatus.Programme.Id + ":"
                                    + $"\n- Has update: {programmeContentStatus.HasUpdate}"
                                    + $"\n- Has Critical update: {programmeContentStatus.HasCriticalUpdate}"
                                    + $"\n- Chunks status:" + "\n"
                                    + string.Join("\n", programmeContentStatus.ChunkStatuses.Select(status => ChunkStatusToString(status)));

            contentStatusLabel.text = contentStatusText;
            Debug.Log($"[{GetType().Name}] ${contentStatusText}");

            var toDownloadText = $"To download ({programmeContentStatus.GetTotalDownloadSizeBytes() / BytesToMegaBytesFactor}MB):\n"
                                 + string.Join("\n", programmeContentStatus.GetPackagesToDownload()
                                     .Select(p => PackageToString(p)));

            toDownloadLabel.text = toDownloadText;
            Debug.Log($"[{GetType().Name}] ${toDownloadText}");
        }
    }
}
