/*
 * Outcome of a content download: one of four states plus the programmes that were downloaded. With
 * the one-argument constructor, DownloadedProgrammes keeps its initial empty list, so callers can
 * enumerate it without a null check.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.DownloadableContent
{
    public class DownloadContentResult
    {
        public enum ResultState
        {
            CancelledByUser,
            Aborted,
            Failed,
            /// <summary>
            /// The only state LaunchDownloadModeCommand treats as success when applying a mode
            /// after a download.
            /// </summary>
            DownloadFinished,
        }

        public ResultState State { get; }
        public IEnumerable<Programme.Model.Programme> DownloadedProgrammes { get; } = new List<Programme.Model.Programme>();

        public DownloadContentResult(ResultState result)
        {
            State = result;
        }
        
        public DownloadContentResult(ResultState result, IEnumerable<Programme.Model.Programme> downloadedProgrammes)
        {
            State = result;
            DownloadedProgrammes = downloadedProgrammes;
        }
    }
}
