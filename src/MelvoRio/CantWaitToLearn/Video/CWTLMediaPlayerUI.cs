using DG.Tweening;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Video
{
    /// <summary>
    /// The player controls shown over a video; they fade up while ManualFadeUpControls is set and
    /// fade out when it is cleared.
    /// </summary>
    public class CWTLMediaPlayerUI : MonoBehaviour
    {
        [SerializeField]
        protected CanvasGroup controlsCanvasGroup;
        [SerializeField]
        protected float fadeDuration = 0.25f;

        private bool manualFadeUpControls;

        public MediaPlayer CurrentMediaPlayer { get; set; }

        public bool ManualFadeUpControls
        {
            get => manualFadeUpControls;
            set
            {
                manualFadeUpControls = value;
                if (controlsCanvasGroup != null)
                {
                    controlsCanvasGroup.DOKill();
                    controlsCanvasGroup.DOFade(value ? 1f : 0f, fadeDuration);
                    controlsCanvasGroup.blocksRaycasts = value;
                }
            }
        }
    }
}
