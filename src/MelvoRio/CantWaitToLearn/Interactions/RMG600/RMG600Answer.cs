/*
 * Represents one tappable letter in an RMG600 round. Init sets its letter, size, position and
 * font, and records whether it is a correct choice. The selection methods record and display how
 * it was answered. AnsweredCorrect, set by the two-argument ShowAnswer, is what the controller and
 * view use to decide which answers to deselect.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Fonts;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG600
{
    public class RMG600Answer : MonoBehaviour
    {
        [SerializeField] private GameObject indicatorIcon;
        [SerializeField] private GameObject checkMarkIcon;
        [SerializeField] private TextMeshProUGUI text;

        private RectTransform rectTransform;
        private ButtonPosNegFeedback posNegFeedback;
        private FontUpdater fontUpdater;
        public bool IsSelected { get; private set; }
        public bool AnsweredCorrect { get; private set; }
        public bool IsCorrect { get; private set; }

        /// <summary>
        /// Caches the components that Init and the feedback methods rely on.
        /// </summary>
        private void Awake()
        {
            fontUpdater = this.text.GetComponent<FontUpdater>();
            rectTransform = GetComponent<RectTransform>();
            posNegFeedback = GetComponent<ButtonPosNegFeedback>();
        }

        public void Init(LetterData letter, Vector2 position, Vector2 size, bool isCorrectAnswer)
        {
            // Picks upper or lower case at random, each roughly half the time.
            bool isUppercase = Random.value > 0.5f;
            text.text = isUppercase ? letter.Uppercase : letter.Lowercase;

            rectTransform.sizeDelta = size;
            transform.localPosition = position;

            IsCorrect = isCorrectAnswer;

            fontUpdater.GetRandomFont();
        }

        public void ShowAnswer(bool correct, Vector2 position)
        {
            IsSelected = true;
            posNegFeedback.ShowFeedback(correct);
            AnsweredCorrect = correct;
        }

        /// <summary>
        /// Replays the positive visual without changing any state.
        /// </summary>
        public void ShowAnswer()
        {
            posNegFeedback.VisualisePositiveFeedback();
        }

        public void Deselect()
        {
            IsSelected = false;
        }

        public void SetCheckmark()
        {
            checkMarkIcon.transform.localScale = Vector3.zero;
            checkMarkIcon.SetActive(true);
            // Pops the checkmark in from zero to full size over half a second, overshooting before
            // it settles.
            checkMarkIcon.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = 2.5f;
        }
    }
}
