namespace MelvoRio.CantWaitToLearn.DownloadMode
{
    // If update here, update also onboarding DownloadModePage.
    public enum DownloadMode
    {
        /// <summary>
        /// Starts at 1, so 0 is never a valid stored mode.
        /// </summary>
        Offline = 1,
        StreamingWifiOnly = 2,
        StreamingWifiAndCellular = 3,
    }
}
