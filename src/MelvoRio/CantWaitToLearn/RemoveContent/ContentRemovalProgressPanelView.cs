/*
 * Progress panel shown while content is removed. It starts hidden and toggles its GameObject to
 * show or hide. Each progress update fills the bar and rewrites three localized texts with the
 * removed and total sizes, the programme label and a message.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Polyglot;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.RemoteContent;

namespace MelvoRio.CantWaitToLearn.RemoveContent
{
    public class ContentRemovalProgressPanelView : MonoBehaviour
    {
        [SerializeField]
        private LocalizedTextMeshProUGUI downloadProgrammeTitleText;
        
        [SerializeField]
        private LocalizedTextMeshProUGUI downloadSizeProgressText;
        
        [SerializeField]
        private LocalizedTextMeshProUGUI downloadMessageText;
        
        [SerializeField]
        private Image progressBarFill;
        
        private void Awake()
        {
            Hide().Forget();
        }

        public async UniTask Show()
        {
            gameObject.SetActive(true);
            await UniTask.CompletedTask;
        }

        public async UniTask Hide()
        {
            gameObject.SetActive(false);
            await UniTask.CompletedTask;
        }
        
        public void UpdateDownloadProgress(IRemoteContentService.IContentProgress progress, string programmeLabel, string downloadText)
        {
            // RemovalProgress01 is used directly as the fill amount, which Unity's Image treats as
            // a 0 to 1 fraction.
            progressBarFill.fillAmount = progress.RemovalProgress01;

            // Integer division truncates to whole megabytes, so shown values round down: 3,145,727
            // bytes gives 3071, then 2.
            var downloadedSizeText = progress.RemovedSizeBytes / 1024 / 1024;
            var totalDownloadSizeText = progress.TotalRemovalSizeBytes / 1024 / 1024;
            downloadSizeProgressText.SetParameters(downloadedSizeText, totalDownloadSizeText);

            downloadProgrammeTitleText.SetParameters(programmeLabel);
            downloadProgrammeTitleText.gameObject.SetActive(true);

            downloadMessageText.SetParameters(downloadText);
        }
    }
}
