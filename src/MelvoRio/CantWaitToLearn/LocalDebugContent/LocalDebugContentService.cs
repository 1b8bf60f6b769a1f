/*
 * Stands in for the remote content service when content comes from the local debug folder: nothing
 * is downloaded, every grade counts as present, and progress reports finish at once.
 * GetProgrammeContentStatus builds one fixed status per programme and caches it, and
 * HasProgrammeCriticalUpdate reads that status back. LoadProgrammeContent is the step that points
 * the PersistentContentService at files on disk, registering one content library per grade folder.
 */
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Programme.Model;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Content;
using System.IO;
using Zenject;
using System.Threading.Tasks;
using System;
using MelvoRio.CantWaitToLearn.Grades;
using System.Linq;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.LocalDebugContent
{

    public class LocalDebugContentService : IRemoteContentService
    {

        [Inject] private readonly PersistentContentService persistentContentService;

        private const string LocalAssetsManifestFileName = "local-assets.manifest";

        public Programme.Model.Programme CurrentProgramme { get; set; }

        /// <summary>
        /// Statuses are cached by programme, so repeated lookups return the same instance and any
        /// chunk actions set on it persist.
        /// </summary>
        private Dictionary<Programme.Model.Programme, LocalDebugProgrammeContentStatus> contentStatusPerProgramme;

        public LocalDebugContentService()
        {
            contentStatusPerProgramme = new Dictionary<Programme.Model.Programme, LocalDebugProgrammeContentStatus>();
        }

        public Task ApplyContentStatus(IProgrammeRemoteContentStatus status, Action<IRemoteContentService.IContentProgress> onProgress)
        {
            // Sends a single progress event that is already at the Finish step with zero bytes, so
            // callers waiting for completion go on at once. The status argument is ignored.
            var contentProgress = new RemoteContentService.ContentProgress()
            {
                TotalDownloadSizeBytes = 0,
                DownloadedSizeBytes = 0,
                DownloadProgress01 = 1,
                ExtractionProgress01 = 1,
                Step = IRemoteContentService.IContentProgress.ProgressStep.Finish,
            };
            onProgress?.Invoke(contentProgress);
            return Task.CompletedTask;
        }

        public IProgrammeRemoteContentStatus GetProgrammeContentStatus(Programme.Model.Programme programme)
        {
            if (!contentStatusPerProgramme.TryGetValue(programme, out var status))
            {
                // Grades 1 to 4 are fixed here. Each chunk uses the grade id as its own id and has
                // no packages. The lazy Select is turned into a list by the status constructor.
                var chunks = new int[] { 1, 2, 3, 4 }.Select((int gradeNumber) => new ContentChunk()
                {
                    Id = Grade.IdFromNumber(gradeNumber),
                    GradeId = Grade.IdFromNumber(gradeNumber),
                    PackageIds = new List<string>(),
                });
                status = new LocalDebugProgrammeContentStatus(programme, chunks);
                contentStatusPerProgramme[programme] = status;
            }
            return status;
        }

        public bool HasProgrammeCriticalUpdate(Programme.Model.Programme programme)
        {
            // This is false for every programme, because each cached status is built with
            // HasCriticalUpdate set to false.
            return GetProgrammeContentStatus(programme)?.HasCriticalUpdate == true;
        }

        public bool IsGradeLocallyAvailable(Programme.Model.Programme programme, string gradeId)
        {
            return true;
        }

        public bool GradeNeedsDownload(Programme.Model.Programme programme, string gradeId)
        {
            return false;
        }

        public bool CommonPackagesNeedDownload(Programme.Model.Programme programme)
        {
            return false;
        }

        public void LoadProgrammeContent(Programme.Model.Programme programme)
        {
            CurrentProgramme = programme;
            // Each direct subfolder of <LocalDebugContentPath>/<programme.Id> is taken as a grade
            // named after the folder. For example, a folder named G1 registers grade "G1" with
            // that folder as its library path. If the programme folder is missing, GetDirectories
            // throws.
            foreach (var directory in Directory.GetDirectories(Path.Combine(LocalDebugContentConfig.LocalDebugContentPath, programme.Id)))
            {
                var grade = Path.GetFileName(directory);
                persistentContentService.SetContentLibraryPath(grade, directory);
            }
        }

        public async Task RefreshRemoteContentStatus(IEnumerable<Programme.Model.Programme> programmes)
        {
            foreach (var programme in programmes)
            {
                await RefreshRemoteContentStatus(programme);
            }
        }

        public Task RefreshRemoteContentStatus(Programme.Model.Programme programme)
        {
            return Task.CompletedTask;
        }

        public RemoteAssetsManifest GetAssetsManifestForProgramme(Programme.Model.Programme programme, bool isLocal, bool forceLoadFromPersistency = false)
        {
            return null;
        }

        public Task DownloadDemoPackagesForProgramme(Programme.Model.Programme programme)
        {
            Debug.LogWarning($"[{GetType().Name}] DownloadDemoPackagesForProgramme \"{programme.Label}\" does not save the will to download package in the local content status (it refers to the persistent content).");
            return Task.CompletedTask;
        }

    }

}
