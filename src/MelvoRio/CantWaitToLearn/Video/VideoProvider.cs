/*
 * Resolves a video reference to the location to play. When the download mode model says to stream,
 * it returns an HLS playlist URL on the current programme's streaming host; otherwise it returns a
 * file path under the persistent content service's videos folder.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Video
{
    public class VideoProvider
    {
        [Inject]
        protected PersistentContentService persistentContentService;
        [Inject]
        protected ProgrammeLibrary programmeLibrary;
        [Inject]
        protected RemoteContentHostConfig remoteContentHostConfig;
        [Inject]
        protected DownloadModeModel downloadModeModel;

        public string GetVideoFullPath(VideoReference reference)
        {
            if (downloadModeModel.ShouldStream())
            {
                return GetVideoStreamingUrl(reference);
            }

            return GetLocalVideoFilePath(reference);
        }

        public string GetLocalVideoFilePath(VideoReference reference)
        {
            return persistentContentService.GetFullPath("videos", reference.Filename);
        }

        public string GetVideoStreamingUrl(VideoReference reference)
        {
            Uri baseUri = new Uri(programmeLibrary.CurrentProgramme?.RemoteContentStreamingHostAddress);
            // The relative part is the unarchived directory followed by
            // videos/hls/<hash>/<hash>.m3u8, so hash "ab" gives "<dir>/videos/hls/ab/ab.m3u8".
            // Uri(base, relative) replaces the base's last path segment when it lacks a trailing
            // slash, and with no current programme the null address makes the Uri constructor
            // throw.
            Uri streamingUrl = new Uri(baseUri,
                remoteContentHostConfig.UnarchivedDirectory + "/" +
                "videos/hls/" + reference.hash + "/" + reference.hash +".m3u8");

            Debug.Log("[VideoProvider] GetVideoStreamingUrl, streamingUrl: '" + streamingUrl + "'.");
            
            return streamingUrl.ToString();
        }
    }
}
