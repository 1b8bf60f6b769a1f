/*
 * Declares the handling of downloadable programme content. It checks whether grades or common
 * packages need downloading, builds a content status for each programme, refreshes statuses,
 * applies a status while reporting progress, and loads content and asset manifests. The nested
 * IContentProgress reports progress values, byte counts and the current step.
 */
using System.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Programme.Model;

using System.Collections.Generic;
using System;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{

    public interface IRemoteContentService
    {
        public interface IContentProgress
        {
            float TotalProgress01 { get; }
            float DownloadProgress01 { get; }
            float ExtractionProgress01 { get; }
            float RemovalProgress01 { get; }
            long RemovedSizeBytes { get; }
            long DownloadedSizeBytes { get; }
            long TotalDownloadSizeBytes { get; }
            long TotalRemovalSizeBytes { get; }
            ProgressStep Step { get; }

            /// <summary>
            /// The steps have implicit values 0 to 4 in the order listed, so comparing them by
            /// value follows the order Initial, Download, Extraction, Removal, Finish.
            /// </summary>
            public enum ProgressStep
            {
                Initial,
                Download,
                Extraction,
                Removal,
                Finish,
            }
        }

        bool HasProgrammeCriticalUpdate(Programme.Model.Programme programme);
        bool IsGradeLocallyAvailable(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme, string gradeId);
        bool GradeNeedsDownload(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme, string gradeId);
        bool CommonPackagesNeedDownload(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme);

        IProgrammeRemoteContentStatus GetProgrammeContentStatus(Programme.Model.Programme programme);

        Task RefreshRemoteContentStatus(IEnumerable<Programme.Model.Programme> programmes);
        Task RefreshRemoteContentStatus(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme);
        /// <summary>
        /// Takes the same IProgrammeRemoteContentStatus type that GetProgrammeContentStatus returns
        /// and reports through onProgress; the returned Task is awaited to know when applying is
        /// done.
        /// </summary>
        Task ApplyContentStatus(IProgrammeRemoteContentStatus status, Action<IContentProgress> onProgress);

        void LoadProgrammeContent(Programme.Model.Programme programme);
        Task DownloadDemoPackagesForProgramme(Programme.Model.Programme programme);

        /// <summary>
        /// CurrentProgramme has a setter, so it is state shared by every caller of this service.
        /// </summary>
        MelvoRio.CantWaitToLearn.Programme.Model.Programme CurrentProgramme { get; set; }

        /// <summary>
        /// forceLoadFromPersistency defaults to false, so callers that omit it get the default
        /// path.
        /// </summary>
        RemoteAssetsManifest GetAssetsManifestForProgramme(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme, bool isLocal, bool forceLoadFromPersistency = false);
    }
}
