using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Video
{
    /// <summary>
    /// Treats playback as stalled when the decoded texture frame count stops changing for longer
    /// than a threshold, and raises Stalled or Unstalled through the player's own event list.
    /// </summary>
    public class AndroidVideoStallChecker
    {
        private int textureFrameCount = 0;
        private float stallDetectionTimer = 0.0f;
        private const float STALL_DETECTION_DURATION = .5f;
        /// <summary>
        /// Holds the last Unity frame counted, so calls repeated within one frame add deltaTime
        /// only once.
        /// </summary>
        private int stallDetectionGuard;

        private MediaPlayer mediaPlayer;

        private State state = State.Unstalled;

        public AndroidVideoStallChecker(MediaPlayer mediaPlayer)
        {
            this.mediaPlayer = mediaPlayer;
        }

        public void CheckStreamingStall()
        {
            int curTextureFrame = mediaPlayer.TextureProducer.GetTextureFrameCount();

            // Any new video frame resets the timer, so the time grows only while the picture is
            // frozen.
            if (textureFrameCount != curTextureFrame)
            {
                stallDetectionTimer = 0f;
                textureFrameCount = curTextureFrame;
            }
            else if (stallDetectionGuard != Time.frameCount)
            {
                //this is only evaluated once a frame
                stallDetectionTimer += Time.deltaTime;
            }

            stallDetectionGuard = Time.frameCount;

            // Calculate the amount of time to determine stalled status based on the playback rate and whether the video frame rate is known
            float effectiveStallDetectionDuration = STALL_DETECTION_DURATION;
            // Scale with playback rate when rate is slower than realtime
            effectiveStallDetectionDuration = Mathf.Max(effectiveStallDetectionDuration / Mathf.Abs(mediaPlayer.Control.GetPlaybackRate()), STALL_DETECTION_DURATION);

            // Let at least 2 frames of video render before detecting stall
            float videoFrameRate = mediaPlayer.Info.GetVideoFrameRate();
            // NaN or zero frame rates are skipped. At 2 fps the minimum becomes 2 / 2 = 1 s,
            // longer than the 0.5 s base.
            if(videoFrameRate > 0 && !float.IsNaN(videoFrameRate))
            {
                effectiveStallDetectionDuration = Mathf.Max(effectiveStallDetectionDuration, 2f / videoFrameRate);   
            }

            // At rate 0.5 the threshold is 0.5 / 0.5 = 1 s; faster rates never drop it below 0.5
            // s.
            if (this.state == State.Unstalled && stallDetectionTimer > effectiveStallDetectionDuration)
            {

                state = State.Stalled;

                mediaPlayer.Events.Invoke(mediaPlayer, MediaPlayerEvent.EventType.Stalled, ErrorCode.None);
            }
            else if (state == State.Stalled && stallDetectionTimer < effectiveStallDetectionDuration)
            {
                state = State.Unstalled;

                mediaPlayer.Events.Invoke(mediaPlayer, MediaPlayerEvent.EventType.Unstalled, ErrorCode.None);
            }

        }

        private enum State
        {
            Stalled,
            Unstalled,
        }
    }
}
