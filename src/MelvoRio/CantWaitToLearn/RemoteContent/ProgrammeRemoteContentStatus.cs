/*
 * For one programme, works out which content packages to download or delete by comparing the newly
 * fetched assets manifest with the manifest of content already on the device. UpdateStatus stores
 * both manifests, refreshes one ChunkStatus per chunk id and derives the update flags. Callers
 * then mark chunks with SetChunkAction, which rebuilds the download and remove lists read by the
 * getters and size totals. A null current manifest means nothing is installed, so every
 * availability check returns false. Package objects come from the new manifest's list, so Union
 * removes repeats of the same entry by reference.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public class ProgrammeRemoteContentStatus : IProgrammeRemoteContentStatus
    {
        public Programme.Model.Programme Programme { get; }
        public IReadOnlyList<IChunkStatus> ChunkStatuses => chunkStatuses;
        public bool HasUpdate { get; private set; }
        public bool HasCriticalUpdate { get; private set; }
        public bool IsRemoteAvailable { get; private set; }
        public bool DemoPackagesHaveUpdates { get; set; }
        public bool DemoPackagesAreLocallyAvailable { get; set; }

        /// <summary>
        /// Whether a package is on the device is decided only by whether its id appears in
        /// currentAssetsManifest, not by inspecting files.
        /// </summary>
        private RemoteAssetsManifest newAssetsManifest;
        private RemoteAssetsManifest currentAssetsManifest;

        /// <summary>
        /// Holds one status per chunk id. UpdateStatus updates entries in place, so a queued action
        /// survives a manifest refresh.
        /// </summary>
        private List<ChunkStatus> chunkStatuses = new List<ChunkStatus>();
        /// <summary>
        /// SetChunkAction replaces this list as a whole, and so does UpdateStatus when installed
        /// content exists; the getters hand out the list instance itself.
        /// </summary>
        private List<IProgrammeRemoteContentStatus.PackageDownloadInfo> packagesToDownload = new List<IProgrammeRemoteContentStatus.PackageDownloadInfo>();
        private List<IProgrammeRemoteContentStatus.PackageRemoveInfo> packagesToRemove = new List<IProgrammeRemoteContentStatus.PackageRemoveInfo>();
        
        public ProgrammeRemoteContentStatus(Programme.Model.Programme programme, RemoteAssetsManifest newAssetsManifest, RemoteAssetsManifest currentAssetsManifest, bool isRemoteAvailable, bool preferStreaming)
        {
            this.Programme = programme;
            
            // Field initializers have already run, so chunkStatuses is ready to fill.
            UpdateStatus(newAssetsManifest, currentAssetsManifest, isRemoteAvailable, preferStreaming);
        }
        
        public long GetTotalDownloadSizeBytes()
        {
            // Adds up the download size each entry reports; an empty list gives zero.
            long totalSizeBytes = packagesToDownload.Sum(packageInfo => packageInfo.DownloadSizeBytes);

            return totalSizeBytes;
        }
        
        public long GetTotalSizeBytesToBeRemoved()
        {
            long totalSizeBytes = packagesToRemove.Sum(packageInfo => packageInfo.SizeBytes);

            return totalSizeBytes;
        }

        public IReadOnlyList<IProgrammeRemoteContentStatus.PackageDownloadInfo> GetPackagesToDownload()
        {
            return packagesToDownload;
        }

        public IReadOnlyList<IProgrammeRemoteContentStatus.PackageRemoveInfo> GetPackagesToRemove()
        {
            return packagesToRemove;
        }

        public void SetChunkAction(IChunkStatus chunkStatus, IChunkStatus.ChunkAction action)
        {
            // This overload lets every package through the filter.
            SetChunkAction(chunkStatus, action, packageArchiveManifest => true);
        }
        
        public void SetChunkAction(IChunkStatus chunkStatus, IChunkStatus.ChunkAction action, System.Func<PackageArchiveManifest, bool> packageShouldBeDownloaded)
        {
            ((ChunkStatus)chunkStatus).SetAction(action);

            var chunksToDownload = chunkStatuses
                .Where(status => status.ActionToPerform == IChunkStatus.ChunkAction.Download)
                .Select(status => status.Chunk)
                .ToList();

            // Even with no chunk marked, a pending update still rebuilds the list, so changed
            // common and installed packages are offered.
            if (chunksToDownload.Count > 0 || HasUpdate)
            {
                packagesToDownload = ProcessPackagesToDownload(chunksToDownload, packageShouldBeDownloaded);
            }
            else
            {
                packagesToDownload = new List<IProgrammeRemoteContentStatus.PackageDownloadInfo>();
            }

            var chunksToRemove = chunkStatuses
                .Where(status => status.ActionToPerform == IChunkStatus.ChunkAction.Remove)
                .Select(status => status.Chunk)
                .ToList();

            // ProcessPackagesToRemove is called with its default of keeping common packages, so
            // this path never puts them on the remove list.
            if (chunksToRemove.Count > 0)
            {
                packagesToRemove = ProcessPackagesToRemove(chunksToRemove);
            }
            else
            {
                packagesToRemove = new List<IProgrammeRemoteContentStatus.PackageRemoveInfo>();
            }
        }

        public void ResetAllChunkActions()
        {
            // Each call rebuilds both lists, so afterwards they match all chunks at None: nothing
            // to remove, and downloads only when HasUpdate is set.
            foreach (var chunkStatus in chunkStatuses)
            {
                SetChunkAction(chunkStatus, IChunkStatus.ChunkAction.None);
            }
        }
        
        public void UpdateStatus(RemoteAssetsManifest newAssetsManifest, RemoteAssetsManifest currentAssetsManifest, bool isRemoteAvailable, bool preferStreaming)
        {
            IsRemoteAvailable = isRemoteAvailable;
            this.newAssetsManifest = newAssetsManifest;
            this.currentAssetsManifest = currentAssetsManifest;
            
            // Chunks are matched by Id. A known chunk gets the new chunk object and a fresh
            // availability value but keeps its queued action.
            foreach (var chunk in newAssetsManifest.Chunks)
            {
                bool isLocallyAvailable = IsChunkLocallyAvailable(chunk);
                ChunkStatus existingStatus = chunkStatuses.FirstOrDefault(status => status.Chunk.Id == chunk.Id);
                if (existingStatus == null)
                {
                    existingStatus = new ChunkStatus(chunk, isLocallyAvailable);
                    chunkStatuses.Add(existingStatus);
                }
                else
                {
                    existingStatus.Chunk = chunk;
                    existingStatus.IsLocallyAvailable = isLocallyAvailable;
                }
            }
            
            // Demo updates are found by running the download calculation with no chunks and only
            // demo ids let through; any result means a demo package would be fetched.
            var isDemoPackage = new System.Func<PackageArchiveManifest, bool>(packageArchiveManifest => {
                var newPackage = newAssetsManifest.DemoPackageIds.Contains(packageArchiveManifest.Id);
                return newPackage;
            });
            var packagesWithUpdate = ProcessPackagesToDownload(new List<ContentChunk>(), isDemoPackage);
            DemoPackagesHaveUpdates = packagesWithUpdate.Count > 0;
            // All returns true for an empty demo list.
            DemoPackagesAreLocallyAvailable = newAssetsManifest.DemoPackageIds.All(IsPackageLocallyAvailable);

            // With nothing installed there is nothing to update, and packagesToDownload is left
            // unchanged.
            if (currentAssetsManifest == null)
            {
                HasUpdate = false;
                HasCriticalUpdate = false;
                return;
            }

            // Handle case where content was (at some point) acquired, but there is now a newer version available, but can't be downloaded
            if (AreAnyPackagesLocallyAvailable(newAssetsManifest.PackageIds))
            {
                // The query is deferred, so ProcessPackagesToDownload evaluates it against the
                // actions as they stand at that moment.
                var chunksToDownload = chunkStatuses
                    .Where(status => status.ActionToPerform == IChunkStatus.ChunkAction.Download)
                    .Select(status => status.Chunk);
                // When streaming is preferred, streamable packages are filtered out, so a newer
                // version of one does not count as an update.
                packagesToDownload = ProcessPackagesToDownload(chunksToDownload, packageArchiveManifest => {
                    if (preferStreaming && packageArchiveManifest.IsStreamable) {
                        return false;
                    }
                    return true;
                });
                HasUpdate = packagesToDownload.Count > 0;

                // A critical update means a common package of the new manifest (ignoring
                // streamable ones when streaming is preferred) is missing from the device
                // entirely; a changed version alone is not critical. Example: common [a, b] with
                // only a installed gives true.
                IEnumerable<PackageArchiveManifest> packages = newAssetsManifest.CommonPackageIds.Select(packageId => newAssetsManifest.GetPackageById(packageId));
                if (preferStreaming) {
                    packages = packages.Where(package => package.IsStreamable == false);
                }
                IEnumerable<string> criticalCommonPackageIds = packages.Select(package => package.Id);
                HasCriticalUpdate = !ArePackagesLocallyAvailable(criticalCommonPackageIds);
                return;
            }

            // Reached when the current manifest holds none of the new manifest's package ids.
            HasUpdate = false;
            HasCriticalUpdate = false;
        }
        
        public List<IProgrammeRemoteContentStatus.PackageDownloadInfo> ProcessPackagesToDownload(IEnumerable<ContentChunk> chunksToDownload)
        {
            return ProcessPackagesToDownload(chunksToDownload, _ => true);
        }
        
        public List<IProgrammeRemoteContentStatus.PackageDownloadInfo> ProcessPackagesToDownload(IEnumerable<ContentChunk> chunksToDownload, System.Func<PackageArchiveManifest, bool> packageShouldBeDownloaded)
        {
            // On first install, every common package plus the packages of the chunks to download
            // are returned as whole archives, with a null file list.
            if (currentAssetsManifest == null) // first install
            {
                return newAssetsManifest.CommonPackageIds
                    .Union(chunksToDownload.SelectMany(chunk => chunk.PackageIds))
                    .Select(packageId => newAssetsManifest.GetPackageById(packageId))
                    .Where(packageShouldBeDownloaded)
                    .Select(package => new IProgrammeRemoteContentStatus.PackageDownloadInfo(package, null))
                    .ToList();
            }

            // Package ids of chunks whose packages are all present; Union later keeps each one
            // only once.
            var chunksOfWhichPackagesAreOnDevice = chunkStatuses.Where(status => status.IsLocallyAvailable)
                .SelectMany(status => status.Chunk.PackageIds);

            // Only demo packages already installed are checked for a changed version.
            var demoPackagesOfWhichPackagesAreOnDevice = newAssetsManifest.DemoPackageIds.Where(IsPackageLocallyAvailable);
            
            // Installed chunk packages, all common packages and installed demo packages, kept only
            // if their version differs from the current manifest or they are absent from it.
            var existingPackageIds = chunksOfWhichPackagesAreOnDevice
                                     .Union(newAssetsManifest.CommonPackageIds)
                                     .Union(demoPackagesOfWhichPackagesAreOnDevice)
                                     .Select(packageId => newAssetsManifest.GetPackageById(packageId))
                                     .Where(packageShouldBeDownloaded)
                                     .Where(PackageNeedsUpdate);
            var chunkDependencyPackageIds = chunksToDownload.SelectMany(chunk => chunk.PackageIds)
                                              .Select(packageId => newAssetsManifest.GetPackageById(packageId))
                                              .Where(packageShouldBeDownloaded)
                                              .Select(package => package.Id);

            // Joins missing common packages and missing dependencies of the chunks to download
            // with installed packages that have changed. Example: common [c] at version 1 on the
            // device and version 2 in the new manifest, plus chunk dependency x not on the device,
            // gives x and c.
            return newAssetsManifest.CommonPackageIds
                   .Union(chunkDependencyPackageIds)
                   .Where(dependencyId => currentAssetsManifest.ContainsPackageId(dependencyId) == false)
                   .Select(packageId => newAssetsManifest.GetPackageById(packageId))
                   .Where(packageShouldBeDownloaded)
                   .Union(existingPackageIds)
                   .Select(package => {
                       // Check for files that have changed within an existing package
                       var filesFiltered = package.Assets.Count > 0 &&
                                           IsPackageLocallyAvailable(package.Id)
                           ? FilterFilesNotLocallyAvailableOrNotUpToDate(package)
                           : null;
                       
                       return new IProgrammeRemoteContentStatus.PackageDownloadInfo(package, filesFiltered);
                   })
                   .ToList();
        }

        public List<IProgrammeRemoteContentStatus.PackageRemoveInfo> ProcessPackagesToRemove(IEnumerable<ContentChunk> chunksToRemove, bool alwaysKeepCommonPackages = true)
        {
            // If there are other chunks demanding packages, don't delete the common packages
            var packagesToRemoveChunkSpecificPackageIds = chunksToRemove.SelectMany(chunk => chunk.PackageIds);
            // Common packages are added only when the caller allows it and no locally available
            // chunk would remain. Except compares ContentChunk objects by reference, so the chunks
            // passed in must be the instances held in chunkStatuses.
            if (chunkStatuses.Where(chunkStatus => chunkStatus.IsLocallyAvailable).Select(chunkStatus => chunkStatus.Chunk).Except(chunksToRemove).Any() == false &&
                alwaysKeepCommonPackages == false)
            {
                packagesToRemoveChunkSpecificPackageIds = packagesToRemoveChunkSpecificPackageIds
                                                          .Union(newAssetsManifest.CommonPackageIds);
            }

            return packagesToRemoveChunkSpecificPackageIds
                   .Select(packageId => newAssetsManifest.GetPackageById(packageId))
                   .Select(package => new IProgrammeRemoteContentStatus.PackageRemoveInfo(package))
                   .ToList();
        }

        /// <summary>
        /// Returns false on first install. Otherwise a chunk counts as present only if every one of
        /// its packages and every common package of the current manifest is listed there. Example:
        /// a chunk with [a, b] and common [c] needs a, b and c.
        /// </summary>
        private bool IsChunkLocallyAvailable(ContentChunk chunk)
        {
            if (currentAssetsManifest == null)
            {
                return false;
            }
            
            var treeChunkAssets = chunk.PackageIds.Union(currentAssetsManifest.CommonPackageIds);
            return ArePackagesLocallyAvailable(treeChunkAssets);
        }
        
        public bool ArePackagesLocallyAvailable(IEnumerable<string> packageIds)
        {
            // All gives true for an empty sequence, while Any below gives false for one.
            return packageIds.All(packageId => IsPackageLocallyAvailable(packageId));
        }
        
        public bool AreAnyPackagesLocallyAvailable(IEnumerable<string> packageIds)
        {
            return packageIds.Any(packageId => IsPackageLocallyAvailable(packageId));
        }

        public bool IsPackageLocallyAvailable(string packageId)
        {
            return currentAssetsManifest != null && currentAssetsManifest.ContainsPackageId(packageId);
        }

        private bool PackageNeedsUpdate(PackageArchiveManifest package)
        {
            PackageArchiveManifest currentPackage = currentAssetsManifest.GetPackageById(package.Id);
            // A package absent from the current manifest is also treated as needing an update.
            bool needsUpdate = currentPackage == null || currentPackage.Version != package.Version;

            return needsUpdate;
        }

        private List<FileInPackage> FilterFilesNotLocallyAvailableOrNotUpToDate(PackageArchiveManifest package)
        {
            PackageArchiveManifest currentPackage = currentAssetsManifest?.GetPackageById(package.Id);
            // With no installed entry for the package, every file in the new package is returned.
            if (currentPackage == null) 
            {
                return package.Assets;
            }
            
            return package.Assets.Where(file => 
            {
                var currentFile = currentPackage.Assets.FirstOrDefault(f => f.PathInArchive == file.PathInArchive);
                // Files are matched by PathInArchive; a file that is new to the package or has a
                // different Version is kept.
                return currentFile == null || currentFile.Version != file.Version;
            }).ToList();
        }

        private long CalculateTotalDownloadSizeBytes(IEnumerable<PackageArchiveManifest> packages)
        {
            var fullPackageArchives = packages
                .Where(package => package.Assets.Count == 0 || IsPackageLocallyAvailable(package.Id) == false)
                .Select(package => package.ArchiveSizeBytes);

            var filesInPackages = packages
                .Where(package => package.Assets.Count > 0 && IsPackageLocallyAvailable(package.Id))
                .SelectMany(package => {
                    var files = FilterFilesNotLocallyAvailableOrNotUpToDate(package);
                    return files;
                }).Select(file => file.FileSizeBytes);

            return fullPackageArchives.Sum() + filesInPackages.Sum();
        }
    }
}
