/*
 * Fixed content status for local debug content: no updates, nothing remote, nothing to download or
 * remove, and every package reported as locally available. Its only changing state is the action
 * stored on each chunk status, which SetChunkAction sets and ResetAllChunkActions clears.
 */
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using System.Collections.Generic;
using System.Linq;
using System;
using static MelvoRio.CantWaitToLearn.RemoteContent.IProgrammeRemoteContentStatus;

namespace MelvoRio.CantWaitToLearn.LocalDebugContent
{

    public class LocalDebugProgrammeContentStatus : IProgrammeRemoteContentStatus
    {
        public Programme.Model.Programme Programme { get; }

        public IReadOnlyList<IChunkStatus> ChunkStatuses { get; }

        public bool HasUpdate { get; }
        public bool HasCriticalUpdate { get; }
        public bool IsRemoteAvailable { get; }
        public bool DemoPackagesHaveUpdates { get; }
        public bool DemoPackagesAreLocallyAvailable => true;

        public LocalDebugProgrammeContentStatus(Programme.Model.Programme programme, IEnumerable<ContentChunk> chunks)
        {
            Programme = programme;
            HasUpdate = false;
            HasCriticalUpdate = false;
            IsRemoteAvailable = false;
            // ToList builds the chunk statuses once, each ChunkStatus created with the flag true.
            // DemoPackagesHaveUpdates is never assigned, so it stays false.
            ChunkStatuses = chunks.Select(chunk => new ChunkStatus(chunk, true)).ToList();
        }

        public IReadOnlyList<PackageDownloadInfo> GetPackagesToDownload()
        {
            // A new empty list is returned on each call, so callers can change the result without
            // affecting the status.
            return new List<PackageDownloadInfo>();
        }

        public IReadOnlyList<PackageRemoveInfo> GetPackagesToRemove()
        {
            return new List<PackageRemoveInfo>();
        }

        public long GetTotalDownloadSizeBytes()
        {
            return 0;
        }

        public long GetTotalSizeBytesToBeRemoved()
        {
            return 0;
        }

        public void SetChunkAction(IChunkStatus chunkStatus, IChunkStatus.ChunkAction action)
        {
            SetChunkAction(chunkStatus, action, (_) => true);
        }

        /// <summary>
        /// The package predicate is ignored and only the action is stored. chunkStatus has to be a
        /// ChunkStatus, such as one taken from ChunkStatuses.
        /// </summary>
        public void SetChunkAction(IChunkStatus chunkStatus, IChunkStatus.ChunkAction action, Func<PackageArchiveManifest, bool> packageShouldBeDownloaded)
        {
            (chunkStatus as ChunkStatus).SetAction(action);
        }

        public void ResetAllChunkActions()
        {
            foreach (var chunkStatus in ChunkStatuses)
            {
                SetChunkAction(chunkStatus, IChunkStatus.ChunkAction.None);
            }
        }

        public bool ArePackagesLocallyAvailable(IEnumerable<string> packageIds)
        {
            return true;
        }

        public bool IsPackageLocallyAvailable(string packageId)
        {
            return true;
        }
    }

}
