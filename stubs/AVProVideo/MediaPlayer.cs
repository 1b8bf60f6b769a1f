// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo): no decoding; a player that opens a path, then reports ready/started/finished as engine time passes.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType
    {
        AbsolutePathOrURL
    }

    public enum ErrorCode
    {
        None,
        LoadFailed,
        DecodeFailed
    }

    [Serializable]
    public class MediaPath
    {
        public MediaPath(string path, MediaPathType pathType)
        {
            Path = path;
            PathType = pathType;
        }

        public string Path { get; }
        public MediaPathType PathType { get; }
    }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Closing,
            Error,
            Stalled,
            Unstalled,
            Paused,
            Unpaused
        }
    }

    public interface IMediaControl
    {
        float GetPlaybackRate();
        void Play();
        void Pause();
        void Stop();
        void Rewind();
        void Seek(double time);
        double GetCurrentTime();
        bool IsPlaying();
        bool IsPaused();
        bool IsFinished();
    }

    public interface IMediaInfo
    {
        double GetDuration();
        float GetVideoFrameRate();
    }

    public interface ITextureProducer
    {
        int GetTextureFrameCount();
    }

    /// <summary>
    /// OpenMedia checks the path (a missing local file gives Error/LoadFailed on the next frame),
    /// then raises MetaDataReady, ReadyToPlay (MediaOpened) and, when playing, Started and
    /// FirstFrameReady. Playback time follows Time.deltaTime * PlaybackRate up to the clip length
    /// (<see cref="DefaultDuration"/>), then FinishedPlaying (or wraps when Loop is set).
    /// </summary>
    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo, ITextureProducer
    {
        /// <summary>Stand-in only: the length given to every opened clip, in seconds (nothing is decoded).</summary>
        public static double DefaultDuration { get; set; } = 1.0;

        /// <summary>Stand-in only: frame rate reported for opened clips.</summary>
        public static float DefaultFrameRate { get; set; } = 30f;

        private readonly MediaPlayerEvent events = new MediaPlayerEvent();
        private bool opening;
        private bool playRequested;
        private bool playing;
        private bool paused;
        private bool finished;
        private bool startedRaised;
        private double currentTime;

        public bool AutoStart { get; set; } = true;
        public bool Loop { get; set; }
        public float PlaybackRate { get; set; } = 1f;
        public MediaPath MediaPath { get; private set; }
        public bool MediaOpened { get; private set; }
        public MediaPlayerEvent Events => events;
        public IMediaControl Control => this;
        public IMediaInfo Info => this;
        public ITextureProducer TextureProducer => this;

        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            CloseMedia();
            MediaPath = path;
            opening = true;
            playRequested = autoPlay;
            return true;
        }

        public void CloseMedia()
        {
            if (MediaOpened)
            {
                events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            }
            MediaOpened = false;
            opening = false;
            playing = false;
            paused = false;
            finished = false;
            startedRaised = false;
            currentTime = 0;
        }

        public void Play()
        {
            if (!MediaOpened)
            {
                playRequested = true;
                return;
            }
            if (finished)
            {
                currentTime = 0;
                finished = false;
            }
            bool wasPaused = paused;
            playing = true;
            paused = false;
            if (!startedRaised)
            {
                startedRaised = true;
                events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
                events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
            }
            else if (wasPaused)
            {
                events.Invoke(this, MediaPlayerEvent.EventType.Unpaused, ErrorCode.None);
            }
        }

        public void Pause()
        {
            playRequested = false;
            if (playing)
            {
                playing = false;
                paused = true;
                events.Invoke(this, MediaPlayerEvent.EventType.Paused, ErrorCode.None);
            }
        }

        public void Stop()
        {
            playRequested = false;
            playing = false;
            paused = false;
        }

        public void Rewind()
        {
            currentTime = 0;
            finished = false;
        }

        public void Seek(double time)
        {
            currentTime = Math.Max(0, Math.Min(time, GetDuration()));
            finished = false;
        }

        public double GetCurrentTime() => currentTime;
        public bool IsPlaying() => playing;
        public bool IsPaused() => paused;
        public bool IsFinished() => finished;
        public float GetPlaybackRate() => PlaybackRate;
        /// <summary>
        /// Every opened clip reports DefaultDuration, whatever the file or URL, whereas AVPro
        /// reports the length read from the media itself.
        /// </summary>
        public double GetDuration() => MediaOpened ? DefaultDuration : 0;
        public float GetVideoFrameRate() => MediaOpened ? DefaultFrameRate : 0f;
        /// <summary>
        /// The count is worked out from playback time rather than counting delivered frames as
        /// AVPro's texture producer does: 0.5 s at 30 fps gives 15, and it keeps rising with time
        /// although no texture is ever produced.
        /// </summary>
        public int GetTextureFrameCount() => (int)Math.Floor(currentTime * DefaultFrameRate);

        private void Update()
        {
            if (opening)
            {
                opening = false;
                if (!CanOpen(MediaPath))
                {
                    events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                MediaOpened = true;
                events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (playRequested)
                {
                    Play();
                }
                return;
            }

            if (!playing)
            {
                return;
            }
            currentTime += Time.deltaTime * PlaybackRate;
            if (currentTime < DefaultDuration)
            {
                return;
            }
            if (Loop)
            {
                currentTime %= DefaultDuration;
                return;
            }
            currentTime = DefaultDuration;
            playing = false;
            finished = true;
            events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }

        private void OnDestroy()
        {
            CloseMedia();
        }

        private static bool CanOpen(MediaPath path)
        {
            if (path == null || string.IsNullOrEmpty(path.Path))
            {
                return false;
            }
            // Any absolute non-file URI, such as an http address, counts as openable without being
            // fetched, so an unreachable stream still reaches ReadyToPlay here, while AVPro raises
            // Error once loading fails; only local paths are checked, with File.Exists.
            if (Uri.TryCreate(path.Path, UriKind.Absolute, out Uri uri) && !uri.IsFile)
            {
                return true;
            }
            string local = uri != null && uri.IsFile ? uri.LocalPath : path.Path;
            return File.Exists(local);
        }
    }

    /// <summary>The uGUI surface a player's frames would be drawn on; it only holds the player.</summary>
    public class DisplayUGUI : MaskableGraphic
    {
        public MediaPlayer CurrentMediaPlayer { get; set; }
    }
}
