using DG.Tweening;
using TMPro;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.QuestionPanel
{
    /// <summary>
    /// The panel that shows an interaction's question text.
    /// </summary>
    public class QuestionPanelView : MonoBehaviour
    {
        [SerializeField] private TMP_Text questionText;

        public void SetQuestion(string question)
        {
            questionText.text = question;
        }

        /// <summary>
        /// The panel grows in from nothing on the first interaction of a launch; later ones show
        /// it at full size at once.
        /// </summary>
        public void PlayShowAnimation(bool isFirstInteraction)
        {
            transform.DOKill();

            if (!isFirstInteraction)
            {
                transform.localScale = Vector3.one;
                return;
            }

            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, .3f).SetEase(Ease.OutBack);
        }
    }
}
