/*
 * Base for a quiz answer tile. It tracks whether the tile is selected and whether that selection
 * was right, and leaves the reveal and deselect animations to subclasses. The subclasses here
 * raise SuspenseAnimationCompletedRX when their reveal ends.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;

namespace MelvoRio.CantWaitToLearn.Quiz
{
    public class BaseQuizAnswer : MonoBehaviour
    {
        [SerializeField] protected Image feedbackIcon;
        [SerializeField] protected Sprite incorrectIcon;
        [SerializeField] protected Sprite correctIcon;

        public Subject<bool> SuspenseAnimationCompletedRX { get; } = new Subject<bool>();
        public bool IsSelected { get; private set; }
        public Image Image { get; private set; }
        public bool AnsweredCorrect { get; private set; }

        private void Awake()
        {
            // Image is cached in Awake, so subclasses can read it in Init.
            Image = GetComponent<Image>();
        }

        public virtual void Init(QuizData data, QuizData.QuizAnswer answer, int index)
        { }

        public void ShowAnswer(bool correct)
        {
            IsSelected      = true;
            AnsweredCorrect = correct;
            PlayAnswerShownAnimation(correct);
        }

        /// <summary>
        /// Plays the correct-answer reveal without changing IsSelected or AnsweredCorrect.
        /// </summary>
        public void ShowAnswer()
        {
            PlayAnswerShownAnimation(true);
        }

        protected virtual void PlayAnswerShownAnimation(bool correct)
        { }

        public void Deselect()
        {
            IsSelected = false;
            PlayAnswerDeselectedAnimation();
        }

        protected virtual void PlayAnswerDeselectedAnimation()
        { }

        public void PlayBounceAnimation()
        {
            // DOKill(true) completes any running tween first; then the tile shrinks from scale 1.1
            // to 1 over 0.3s.
            transform.DOKill(true);
            transform.DOScale(Vector3.one, 0.3f).From(Vector3.one + Vector3.one * 0.1f).SetEase(Ease.InOutBounce);
        }
    }
}
