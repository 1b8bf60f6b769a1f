using System;
using System.Collections.Generic;
using System.Linq;

using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public interface IProgrammeRemoteContentStatus
    {
        Programme.Model.Programme Programme { get; }
        IReadOnlyList<IChunkStatus> ChunkStatuses { get; }

        bool HasUpdate { get; }
        bool HasCriticalUpdate { get; }

        bool IsRemoteAvailable { get; }

        bool DemoPackagesHaveUpdates { get; }

        bool DemoPackagesAreLocallyAvailable { get; }

        void SetChunkAction(IChunkStatus chunkStatus, IChunkStatus.ChunkAction action);

        void SetChunkAction(IChunkStatus chunkStatus, IChunkStatus.ChunkAction action, Func<PackageArchiveManifest, bool> packageShouldBeDownloaded);

        void ResetAllChunkActions();

        long GetTotalDownloadSizeBytes();

        long GetTotalSizeBytesToBeRemoved();

        IReadOnlyList<PackageDownloadInfo> GetPackagesToDownload();

        IReadOnlyList<PackageRemoveInfo> GetPackagesToRemove();

        bool ArePackagesLocallyAvailable(IEnumerable<string> packageIds);

        bool IsPackageLocallyAvailable(string packageId);

        /// <summary>
        /// Example: individual files of 100 and 250 bytes give DownloadSizeBytes 350; with no files
        /// the whole ArchiveSizeBytes counts.
        /// </summary>
        public class PackageDownloadInfo
        {
            /// <summary>
            /// The package to download
            /// </summary>
            public PackageArchiveManifest PackageToDownload { get; }
            /// <summary>
            /// If only a part of this package needs to be downloaded this list will be populated.
            /// If you notice that this list is empty download the whole package.
            /// </summary>
            public IReadOnlyList<FileInPackage> IndividualFilesToDownload { get; }
            /// <summary>
            /// Whether only individual files of this package
            /// </summary>
            public bool IsIndividualDownload => IndividualFilesToDownload.Count > 0;
            /// <summary>
            /// Total amount of bytes to be downloaded (either the whole package or just the <see cref="IndividualFilesToDownload"/>)
            /// </summary>
            public long DownloadSizeBytes => IsIndividualDownload ? IndividualFilesToDownload.Sum(file => file.FileSizeBytes) : PackageToDownload.ArchiveSizeBytes;

            /// <summary>
            /// A null or empty file list means the whole archive. The sequence is copied with
            /// ToList, so later changes to it are not seen.
            /// </summary>
            public PackageDownloadInfo(PackageArchiveManifest package, IEnumerable<FileInPackage> individualFilesToDownload = null)
            {
                PackageToDownload = package;
                IndividualFilesToDownload = individualFilesToDownload?.ToList() ?? new List<FileInPackage>();
            }
        }

        public class PackageRemoveInfo
        {
            public PackageArchiveManifest PackageArchiveManifest { get; }
            public IReadOnlyList<FileInPackage> IndividualFiles { get; }
            public bool IsIndividualDownload => IndividualFiles.Count > 0;
            /// <summary>
            /// LINQ Sum over long throws on overflow rather than wrapping.
            /// </summary>
            public long SizeBytes => IsIndividualDownload ? IndividualFiles.Sum(file => file.FileSizeBytes) : PackageArchiveManifest.ArchiveSizeBytes;

            public PackageRemoveInfo(PackageArchiveManifest package)
            {
                PackageArchiveManifest = package;
                // Every listed asset is taken, so any package with assets reports
                // IsIndividualDownload and is sized by its files, not its archive; null or empty
                // Assets fall back to ArchiveSizeBytes.
                IndividualFiles = package.Assets?.ToList() ?? new List<FileInPackage>();
            }
        }
    }
}
