/*
 * Answer tile showing text and a letter label. Revealing it swaps in a bordered sprite and flashes
 * the tile and text colours against each other, then shows the feedback icon and raises
 * SuspenseAnimationCompletedRX. Deselecting restores the plain sprite, removes the icon and
 * returns both colours.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;

namespace MelvoRio.CantWaitToLearn.Quiz
{
    public class QuizAnswerText : BaseQuizAnswer
    {
        [SerializeField] private TMP_Text answerText;
        [SerializeField] private TMP_Text letterText;
        [SerializeField] private Sprite   answerTileBorder;
        [SerializeField] private Sprite   answerTile;

        private Color originalAnswerColor;

        public override void Init(QuizData data, QuizData.QuizAnswer answer, int index)
        {
            // The tile's starting colour is kept so the flash and the deselect can return to it.
            // Init must therefore run before any colour change.
            originalAnswerColor = Image.color;

            answerText.text = answer.Text;
            letterText.text = index switch
                              {
                                      1 => "B",
                                      2 => "C",
                                      3 => "D",
                                      _ => "A",
                              };
        }

        protected override void PlayAnswerShownAnimation(bool correct)
        {
            var loops = 3;

            Image.sprite = answerTileBorder;

            var sequence = DOTween.Sequence();
            // Append starts each step after the previous one, and Join runs the text change
            // alongside it. Steps 0, 1 and 2 give tile white with text original, then tile
            // original with text white, then tile white with text original: 0.45s in all.
            for (var i = 0; i < loops; i++)
            {
                sequence.Append(Image.DOColor(i % 2 == 0 ? Color.white : originalAnswerColor, 0.15f));
                sequence.Join(answerText.DOColor(i % 2 == 0 ? originalAnswerColor : Color.white, 0.15f));
            }

            sequence.OnComplete(() =>
                                {
                                    feedbackIcon.sprite = correct ? correctIcon : incorrectIcon;

                                    feedbackIcon.enabled = true;
                                    feedbackIcon.transform.DOScale(Vector3.one, 0.3f).From(Vector3.zero).SetEase(Ease.OutBack);

                                    SuspenseAnimationCompletedRX.OnNext(true);
                                });
            sequence.Play();
        }

        protected override void PlayAnswerDeselectedAnimation()
        {
            base.PlayAnswerDeselectedAnimation();

            // The plain sprite is restored at once, before the sequence starts.
            Image.sprite = answerTile;

            var sequence = DOTween.Sequence();
            // The icon shrinks over 0.3s first; then the tile and text colours return together
            // over another 0.3s.
            sequence.Append(
                            feedbackIcon.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
                                                                                                               {
                                                                                                                   feedbackIcon.enabled = false;
                                                                                                               }))
                    .Append(Image.DOColor(originalAnswerColor, 0.3f))
                    .Join(answerText.DOColor(Color.white, 0.3f));
            sequence.Play();
        }
    }
}
