/*
 * Maps the JSON description of all remote content: common package ids, chunks with their package
 * ids, demo package ids and the package archive entries. It adds lookups by package id and derived
 * views of the demo packages and all referenced ids.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public class RemoteAssetsManifest
    {
        public List<string> CommonPackageIds { get; set; } = new List<string>();
        public List<ContentChunk> Chunks { get; set; } = new List<ContentChunk>();

        public List<string> DemoPackageIds { get; set; } = new List<string>();

        /// <summary>
        /// Computed from Packages and DemoPackageIds, and left out of serialization.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<PackageArchiveManifest> DemoPackages => Packages.Where(package => DemoPackageIds.Contains(package.Id));

        public List<PackageArchiveManifest> Packages { get; set; } = new List<PackageArchiveManifest>();

        /// <summary>
        /// Union drops duplicates, so an id shared by the common list and several chunks appears
        /// once.
        /// </summary>
        public IEnumerable<string> PackageIds => CommonPackageIds.Union(Chunks.SelectMany(chunk => chunk.PackageIds));

        public RemoteAssetsManifest Clone()
        {
            // MemberwiseClone is shallow: the clone shares the same lists and package objects with
            // the original.
            return (RemoteAssetsManifest) MemberwiseClone();
        }

        public PackageArchiveManifest GetPackageById(string packageId)
        {
            // Returns the first matching entry, or null when no package has the id.
            return Packages.Find(p => p.Id == packageId);
        }

        public bool ContainsPackageId(string packageId)
        {
            return Packages.Exists(p => p.Id == packageId);
        }
    }
}
