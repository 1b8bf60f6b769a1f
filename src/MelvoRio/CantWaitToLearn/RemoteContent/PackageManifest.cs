/*
 * Describes a downloadable package archive: its URL, version, size, whether it can be streamed,
 * and a list of its files. A second record pairs a package id with file names. The content-status
 * code compares the Version values to decide whether a package or file must be fetched again.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    
    public class PackageArchiveManifest
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public bool IsStreamable { get; set; }
        public string Version { get; set; }
        public long ArchiveSizeBytes { get; set; }

        public List<FileInPackage> Assets { get; set; } = new List<FileInPackage>();
    }
    
    public class PackageArchiveMeta
    {
        public string PackageId { get; set; }
        public List<string> Files { get; set; } = new List<string>();
    }
}
