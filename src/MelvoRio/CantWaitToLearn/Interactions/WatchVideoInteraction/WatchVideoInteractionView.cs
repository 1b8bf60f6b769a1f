/*
 * Drives a video player that starts hidden and transparent. Init loads the video. ShowAndPlayVideo
 * activates and starts playback and then fades in over half a second, while CloseAndStopVideo
 * fades out first and then stops and hides the player. Init must finish before the player is
 * shown.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Video;

namespace MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction
{
    public class WatchVideoInteractionView : MonoBehaviour
    {
        [SerializeField] protected VideoPlayerView videoPlayer;
        [SerializeField] protected CanvasGroup videoPlayerCanvasGroup;

        public VideoPlayerView VideoPlayer => videoPlayer;

        public async UniTask Init(string videoFullPath)
        {
            videoPlayer.gameObject.SetActive(false);
            videoPlayerCanvasGroup.alpha = 0;

            videoPlayer.Init();
            await videoPlayer.Load(videoFullPath);
        }

        public async Task ShowAndPlayVideo()
        {
            videoPlayer.gameObject.SetActive(true);
            await videoPlayer.Play();
            await videoPlayerCanvasGroup.DOFade(1f, .5f).SetEase(Ease.OutSine).AsyncWaitForCompletion();
        }

        public async Task CloseAndStopVideo()
        {
            await videoPlayerCanvasGroup.DOFade(0f, .5f).SetEase(Ease.OutSine).AsyncWaitForCompletion();
            videoPlayer.Stop();
            videoPlayer.gameObject.SetActive(false);
        }
    }
}
