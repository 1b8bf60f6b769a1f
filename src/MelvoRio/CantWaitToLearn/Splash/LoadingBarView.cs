/*
 * Controls a loading screen's fill bar, a localized download progress line and a processing
 * message. Awake hides both texts. Callers then show the progress text, push fill and download
 * values, and finally switch to the processing message. That switch fades the bar out and loops an
 * animated ellipsis until the view is destroyed.
 */
using DG.Tweening;
using Polyglot;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Splash
{
    public class LoadingBarView : MonoBehaviour
    {
        #region fields

        [SerializeField]
        protected CanvasGroup loadingBarCanvasGroup;
    
        [SerializeField]
        protected Image loadingFillImage;

        [SerializeField]
        protected LocalizedTextMeshProUGUI progressDescriptionLocalized;

        [SerializeField]
        protected LocalizedTextMeshProUGUI processingDescriptionLocalized;

        private Sequence processingTextTweenSequence;

        #endregion

        protected void Awake()
        {
            // Starts the progress parameters at 0 of 0 before the text is shown.
            progressDescriptionLocalized.SetParameters(0, 0);
            progressDescriptionLocalized.gameObject.SetActive(false);
            
            processingDescriptionLocalized.Text.alpha = 0;
            processingDescriptionLocalized.gameObject.SetActive(false);
        }

        protected void OnDestroy()
        {
            // The ellipsis sequence loops forever, so it is killed here.
            if (processingTextTweenSequence != null)
            {
                processingTextTweenSequence.Kill();
                processingTextTweenSequence = null;
            }
        }

        public void ShowProgressText()
        {
            progressDescriptionLocalized.gameObject.SetActive(true);
        }
        
        public void UpdateLoader(float percentage01)
        {
            loadingFillImage.fillAmount = percentage01;
        }

        public void UpdateDownloadProgressText(float downloadCurrent, float downloadTotal)
        {
            // Rounds the current amount up, so 3.2 of 10 shows as 4.
            progressDescriptionLocalized.SetParameters(System.Math.Ceiling(downloadCurrent), downloadTotal);
        }

        public void ShowProcessingDownloadedDataMessage()
        {
            processingDescriptionLocalized.gameObject.SetActive(true);

            progressDescriptionLocalized.Text.DOFade(0, 0.65f);
            loadingBarCanvasGroup.DOFade(0, 0.65f);
            // Delayed by 0.65 s, so the message appears once the bar and the progress text have
            // faded out.
            processingDescriptionLocalized.Text.DOFade(1, 0.45f).SetDelay(0.65f);

            // Kills an earlier sequence, so repeated calls do not run two loops on the same text.
            if (processingTextTweenSequence != null)
            {
                processingTextTweenSequence.Kill();
            }

            var originalText = processingDescriptionLocalized.Text.text;
            processingDescriptionLocalized.Text.text = originalText + "  ";
            // Each cycle types one, two and then three dots at 0.65 s each and holds for 0.65 s;
            // SetLoops(-1) makes it repeat without end.
            processingTextTweenSequence = DOTween.Sequence()
                .Append(processingDescriptionLocalized.Text.DOText(originalText + ".", 0.65f))
                .Append(processingDescriptionLocalized.Text.DOText(originalText + "..", 0.65f))
                .Append(processingDescriptionLocalized.Text.DOText(originalText + "...", 0.65f))
                .AppendInterval(0.65f)
                .SetLoops(-1);
        }

        public void ShowLoader(bool show)
        {
            loadingBarCanvasGroup.gameObject.SetActive(show);
        }
    }
}
