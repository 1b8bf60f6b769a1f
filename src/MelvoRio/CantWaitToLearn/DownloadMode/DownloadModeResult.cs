/*
 * Outcome of the download-mode prompt: a state plus an optional new mode. The one-argument
 * constructor leaves the mode null, and the controller's confirm handler fills it through the
 * two-argument constructor.
 */
namespace MelvoRio.CantWaitToLearn.DownloadMode
{
    public class DownloadModeResult
    {
        public enum ResultState
        {
            Cancelled,
            Confirmed,
        }

        public ResultState State { get; }
        public DownloadMode? NewDownloadMode { get; set; }

        public DownloadModeResult(ResultState result)
        {
            State = result;
        }

        public DownloadModeResult(ResultState result, DownloadMode newDownloadMode)
        {
            State = result;
            NewDownloadMode = newDownloadMode;
        }
    }
}
