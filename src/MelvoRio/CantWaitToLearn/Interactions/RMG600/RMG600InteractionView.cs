/*
 * Lays out an RMG600 round. Init shows the target letter in random case, destroys the container's
 * existing children, and composes a shuffled list of correct and distractor letters. It then
 * spawns one answer per position marker and tweens each container child to full scale in a
 * staggered sequence. SelectAnswer updates the selection state when the controller reports a
 * click.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using SRF;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG600
{
    public class RMG600InteractionView : BaseInteractionView
    {
        [Inject] private DiContainer diContainer;

        /// <summary>
        /// Each child is a position marker whose anchoredPosition places one answer, and the number
        /// of children caps how many answers appear.
        /// </summary>
        [SerializeField] private RectTransform answerPositions;
        [SerializeField] private RectTransform answersContainer;
        [SerializeField] private TextMeshProUGUI target;

        [SerializeField] private GameObject answerPrefab;

        private List<RMG600Answer> answers = new List<RMG600Answer>();

        public List<RMG600Answer> Answers => answers;

        public UniTask Init(LetterData targetLetter, List<LetterData> incorrectLetters, int correctLetterCount)
        {
            PopulateTargetLetter(targetLetter);

            var positions = answerPositions.Cast<RectTransform>().ToList();

            foreach(Transform c in answersContainer)
            {
                Destroy(c.gameObject);
            }

            // Distractors fill the positions left after the correct copies, and their count never
            // goes below zero. Example: 8 markers and a count of 3 give 3 correct letters and 5
            // distractors. With 2 markers and a count of 3 there are no distractors, and only 2 of
            // the 3 shuffled correct copies are placed.
            var composedAnswerOptions = ComposeAnswerOptions(targetLetter, incorrectLetters,
                 correctLetterCount,
                 Mathf.Max(0, positions.Count - correctLetterCount), true);

            for (var i = 0; i < Mathf.Min(composedAnswerOptions.Count, positions.Count); i++)
            {
                var newAnswer = diContainer.InstantiatePrefabForComponent<RMG600Answer>(answerPrefab, answersContainer);

                // Integer Random.Range excludes its upper bound, so sizes run from 160 to 220, and
                // width always equals height.
                var randomSizeWidth = Random.Range(160, 221);

                var letterData = composedAnswerOptions[i];
                var position = positions[i];
                // Correct options are the targetLetter object itself, and the controller has
                // already removed the target's id from the distractor pool.
                var answerIsCorrect = letterData == targetLetter;

                newAnswer.Init(letterData, position.anchoredPosition, Vector2.one * randomSizeWidth, answerIsCorrect);
                answers.Add(newAnswer);
            }

            var count = 0;

            foreach(Transform a in answersContainer)
            {
                // The first child starts after 0.5 s and each later one 0.05 s after the one
                // before, so the third starts at 0.6 s.
                var delay = 0.5f + count * 0.05f;
                a.DOScale(1f, 0.5f).SetEase(Ease.OutBack).SetDelay(delay);
                count++;
            }

            return UniTask.CompletedTask;
        }

        public void SelectAnswer(bool correct, RMG600Answer answer, Vector2 position)
        {
            foreach (var unselectedClickable in Answers.Where(a => !a.AnsweredCorrect))
            {
                unselectedClickable.Deselect();
            }

            answer.ShowAnswer(correct, position);
        }

        /// <summary>
        /// Distractors are drawn from the pool independently, so the same letter can appear more
        /// than once.
        /// </summary>
        List<LetterData> ComposeAnswerOptions(LetterData correctLetter, List<LetterData> incorrectLetterPool,
            int correctCount, int incorrectCount, bool shuffle = true)
        {
            var result = new List<LetterData>();

            for (var i = 0; i < correctCount; i++)
            {
                result.Add(correctLetter);
            }

            for (var i = 0; i < incorrectCount; i++)
            {
                result.Add(incorrectLetterPool.Random());
            }

            if (shuffle)
            {
                result.Shuffle();
            }

            return result;
        }

        void PopulateTargetLetter(LetterData targetLetter)
        {
            bool isUppercase = Random.value > 0.5f;
            target.text = isUppercase ? targetLetter.Uppercase : targetLetter.Lowercase;
        }
    }
}
