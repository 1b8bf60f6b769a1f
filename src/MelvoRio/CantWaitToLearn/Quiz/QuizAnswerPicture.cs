/*
 * Answer tile showing a picture and a letter label. Revealing it flashes a shade overlay, then
 * shows a correct or incorrect icon and raises SuspenseAnimationCompletedRX. Deselecting shrinks
 * the icon away.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Quiz
{
    public class QuizAnswerPicture : BaseQuizAnswer
    {
        [SerializeField] private Image   picture;
        [SerializeField] private Image   shade;
        [SerializeField] private TMP_Text letterText;

        [Inject] protected ExerciseConfigProvider configProvider;

        public override void Init(QuizData data, QuizData.QuizAnswer answer, int index)
        {
            ImageLoadUtils.GetLoadImage(configProvider.GetInteractionImageFullPath(answer.Image), picture).start();
            // Indices 1 to 3 map to B to D. Index 0, and any other value, negative or above 3,
            // gives A.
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
            var loops    = 4;
            var sequence = DOTween.Sequence();
            // Four 0.15s steps set the shade's alpha to 0.8, 0, 0.8, 0, so the flash lasts 0.6s
            // and ends transparent.
            for (var i = 0; i < loops; i++)
            {
                sequence.Append(shade.DOFade(i % 2 == 0 ? 0.8f : 0f, 0.15f));
            }

            sequence.OnComplete(() =>
                                {
                                    feedbackIcon.sprite = correct ? correctIcon : incorrectIcon;

                                    feedbackIcon.enabled = true;
                                    // The icon pops from zero to full size over 0.3s. Completion
                                    // is signalled at the start of that pop, not at its end.
                                    feedbackIcon.transform.DOScale(Vector3.one, 0.3f).From(Vector3.zero).SetEase(Ease.OutBack);

                                    SuspenseAnimationCompletedRX.OnNext(true);
                                });

            sequence.Play();
        }

        protected override void PlayAnswerDeselectedAnimation()
        {
            base.PlayAnswerDeselectedAnimation();

            var sequence = DOTween.Sequence();
            sequence.Append(
                            feedbackIcon.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutBack))
                    .OnComplete(() =>
                                {
                                    // The icon is disabled only after the shrink, so it stays
                                    // visible while scaling down.
                                    feedbackIcon.enabled = false;
                                });
            sequence.Play();
        }
    }
}
