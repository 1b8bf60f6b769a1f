/*
 * Runs the typing minigame. Init passes TypingInteractionData to the view, then keyboard streams
 * bound in Subscribe fill the input field and send submissions to CheckAnswer. A correct answer
 * plays its audio before success is reported. The isBusyChecking flag, read by every keyboard
 * handler, freezes input from a correct submission until that audio ends. The failures counter
 * persists across wrong submissions and decides when an accepted answer is revealed.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using FuzzyString;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    public class TypingInteractionController : BaseInteractionController<TypingInteractionData>
    {
        [Inject] protected readonly TypingInteractionView interactionView;
        [Inject] protected readonly AudioEntryPlayer audioEntryPlayer;


        private bool isBusyChecking;
        /// <summary>
        /// Used only to choose which accepted answer to reveal; unlike the exact correctness check,
        /// this comparison ignores whitespace.
        /// </summary>
        private readonly FuzzyStringComparisonOptions[] _searchOptions =
        {
            FuzzyStringComparisonOptions.UseOverlapCoefficient
            ,FuzzyStringComparisonOptions.RemoveWhitespace
        };
        private int failures;

        /// <summary>
        /// Narrator instruction ids reach the provider only when it is a
        /// GenericInteractionInstructionProvider; with any other provider the cast is null and the
        /// call is skipped.
        /// </summary>
        protected override async UniTask Init()
        {
            (instructionProvider as GenericInteractionInstructionProvider)?.SetInstructionIds(data.NarratorInstructions);

            await interactionView.Init(data);

            // Wait a frame for the instruction to initialize
            await UniTask.DelayFrame(1);
            // Only the first interaction keeps the view in its instruction state; later ones are
            // marked finished at once.
            if (!launchArgs.IsFirstInteraction)
            {
                interactionView.InstructionFinished();
            }

            // Calls the base handler directly, so this path skips the override's audio check and
            // the view's InstructionFinished call.
            interactionView.TargetSoundButton.GetComponent<Button>().OnClickAsObservable().Subscribe(x =>
            {
                base.OnInstructionsFinished();
            }).AddTo(this);

            // Target and accepted answers are computed only for the log line; a Word objective
            // reads the spelling, any other type reads the sentence text.
            var target = data.ObjectiveType == TypingInteractionAnswerType.Word
                ? data.WordObjective.Spelling
                : data.SentenceObjective.Text;

            var correctAnswers = data.AnswerType == TypingInteractionAnswerType.Words
                ? data.CorrectWordAnswers.Select(ca => ca.Spelling)
                : data.CorrectSentenceAnswers.Select(ca => ca.Text);
            

            Debug.Log($"[{GetType().Name}] Target: '{target}' Correct answers: {string.Join(",",correctAnswers)}.");
        }

        /// <summary>
        /// Returns without doing anything while any scene AudioSource is playing. Otherwise the
        /// view is updated before the base handler runs.
        /// </summary>
        protected override void OnInstructionsFinished()
        {
            var audioSources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
            foreach (var audioSource in audioSources)
            {
                if (audioSource.isPlaying)
                {
                    return;
                }
            }

            interactionView.InstructionFinished();
            base.OnInstructionsFinished();
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // A typed character hides the placeholder caret; a space does not.
            interactionView.Keyboard.KeyPressedRx.Subscribe(c =>
            {
                if (isBusyChecking) return;

                interactionView.InputText.text += c.ToString();
                interactionView.fakeCaret.gameObject.SetActive(false);
            });
            interactionView.Keyboard.SpacebarPressedRx.Subscribe(c =>
            {
                if (isBusyChecking) return;

                interactionView.InputText.text += " ";
            });
            interactionView.Keyboard.BackspacePressedRx.Subscribe(c =>
            {
                if (isBusyChecking) return;

                var txt = interactionView.InputText.text;
                // Empty or whitespace-only text is left unchanged; otherwise the last character is
                // dropped, so "cat" becomes "ca".
                if (string.IsNullOrWhiteSpace(txt)) return;

                interactionView.InputText.text = txt.Remove(txt.Length - 1);
                
                // If there's no text anymore, show the caret again
                if (string.IsNullOrWhiteSpace(interactionView.InputText.text))
                    interactionView.fakeCaret.gameObject.SetActive(true);
            });
            interactionView.Keyboard.SubmitPressedRx.Subscribe(_ =>
            {
                if (isBusyChecking) return;

                CheckAnswer(interactionView.InputText.text);
            });
        }

        /// <summary>
        /// Correctness is an exact, case-sensitive current-culture match against the accepted
        /// answers of the active type. Feedback is shown before either branch runs.
        /// </summary>
        protected void CheckAnswer(string answer)
        {
            var isCorrect = false;
            if (data.AnswerType == TypingInteractionAnswerType.Words)
            {
                isCorrect = data.CorrectWordAnswers.Any(correctAnswer =>
                    correctAnswer.Spelling.Equals(answer, StringComparison.CurrentCulture));
            }
            else if (data.AnswerType == TypingInteractionAnswerType.Sentences)
            {
                isCorrect = data.CorrectSentenceAnswers.Any(ca =>
                    ca.Text.Equals(answer, StringComparison.CurrentCulture));
            }

            interactionView.ShowFeedback(isCorrect);
            
            if (isCorrect)
            {
                // Set before audio starts and cleared only in the playback callback, just before
                // success is submitted.
                isBusyChecking = true;
                if (data.AnswerType == TypingInteractionAnswerType.Words)
                {
                    // Entries are matched ignoring case, so the exact match found above is always
                    // among them; each matching entry plays, and its callback submits.
                    foreach (var entry in data.CorrectWordAnswers.Where(entry =>
                        entry.Spelling.Equals(answer, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        IPlayableEntry playableEntry = new WordEntry(entry);
                        audioEntryPlayer.PlayEntry(playableEntry, () =>
                        {
                            isBusyChecking = false;
                            SubmitAnswer(true);
                        });
                    }
                }
                else if (data.AnswerType == TypingInteractionAnswerType.Sentences)
                {
                    foreach (var entry in data.CorrectSentenceAnswers.Where(entry =>
                        entry.Text.Equals(answer, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        IPlayableEntry playableEntry = new SentenceEntry(entry);
                        audioEntryPlayer.PlayEntry(playableEntry, () =>
                        {
                            isBusyChecking = false;
                            SubmitAnswer(true);
                        });
                    }
                }
            }
            else
            {
                // The answer parameter still holds the typed text after the field is cleared, so
                // the reveal below can use it.
                SubmitAnswer(false);
                interactionView.InputText.text = "";
                
                failures++;
                // With the default limit of 5, the fifth wrong non-empty submission reveals an
                // answer, and so does each wrong non-empty one after it. Empty submissions count
                // as failures but never reveal.
                if (failures >= data.NumberOfAttemptsBeforeRevealingAnswer && !string.IsNullOrEmpty(answer))
                {
                    if (data.AnswerType == TypingInteractionAnswerType.Words)
                    {
                        var correctAnswer = new WordData();
                        // Picks the accepted answer with the lowest fuzzy score. A candidate wins
                        // only with a strictly lower score, so on a tie the earlier entry is kept.
                        var closestScore = 99.99d;
                        foreach (var correctWord in data.CorrectWordAnswers)
                        {
                            var score = GetFuzzyEqualityScore(answer, correctWord.Spelling);
                            if (score < closestScore)
                            {
                                correctAnswer = correctWord;
                                closestScore = score;
                            }
                        }
                        
                        interactionView.ShowAnswer(correctAnswer.Spelling);
                    }
                    else if (data.AnswerType == TypingInteractionAnswerType.Sentences)
                    {
                        var correctAnswer = new SentenceData();
                        var closestScore = 99.99d;
                        foreach (var correctSentence in data.CorrectSentenceAnswers)
                        {
                            var score = GetFuzzyEqualityScore(answer, correctSentence.Text);
                            if (score < closestScore)
                            {
                                correctAnswer = correctSentence;
                                closestScore = score;
                            }
                        }
                        
                        interactionView.ShowAnswer(correctAnswer.Text);
                    }
                }
            }
        }

        private double GetFuzzyEqualityScore(string answer, string text)
        {
            // An empty accepted text scores 0 without calling the metric; otherwise the accepted
            // text goes first and the typed answer second.
            if (string.IsNullOrEmpty(text))
                return 0;
            
            return ComparisonMetrics.GetFuzzyEqualityScore(text, answer, _searchOptions);
            
        }
    }
}
