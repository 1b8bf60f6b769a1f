namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public class FileInPackage
    {
        /// <summary>
        /// Relative path of file within package archive (zip)
        /// </summary>
        public string PathInArchive { get; set; }

        /// <summary>
        /// The url from which it can be downloaded
        /// </summary>
        public string Url { get; set; }
        
        /// Used to determine whether the asset needs to be (re-)downloaded or not.
        public string Version { get; set; }
        
        /// <summary>
        /// Summed for a package that is already on the device, instead of the whole archive size.
        /// </summary>
        public long FileSizeBytes { get; set; }
    }
}
