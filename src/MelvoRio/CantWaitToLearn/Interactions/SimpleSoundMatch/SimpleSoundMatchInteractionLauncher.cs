/*
 * Builds the data for one sound-match round from reading content. A subclass chooses the target
 * and answer content types and their converters, sets the three content-type properties, and
 * implements CreateSoundMatchInteractionData(string), usually through the protected helpers. The
 * helper loads the target, resolves the correct candidates, picks distractors, chooses one correct
 * answer at random, converts everything to AnswerData, and puts the correct answer after the
 * distractors. GetData wraps that builder and logs the chosen ids in demo mode.
 * BindInstructionProvider registers the instruction and media providers. The converters below map
 * word, letter and phonic content to AnswerData.
 */
using System.Collections.Generic;
using System.Linq;
using IEnumerableExtensions;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch
{
    public abstract class SimpleSoundMatchInteractionLauncher<TTargetContent, TAnswerContent, TTargetConverter, TAnswerConverter> : MinigameInteractionLauncher
        where TTargetContent : IReadingContentData
        where TAnswerContent : IReadingContentData
        where TTargetConverter : IConverter<TTargetContent, SimpleSoundMatchPracticeData.AnswerData>
        where TAnswerConverter : IConverter<TAnswerContent, SimpleSoundMatchPracticeData.AnswerData>
    {
        /// <summary>
        /// Used here only to decide whether GetData writes the debug log.
        /// </summary>
        [Inject] protected readonly Syvovo.Demo.DemoMode demoMode;
        
        [Inject] protected readonly IReadingContentProvider<TTargetContent> targetContentProvider;
        [Inject] protected readonly IReadingContentProvider<TAnswerContent> answerContentProvider;
        
        /// <summary>
        /// Creates the converters so that they can receive injections themselves.
        /// </summary>
        [Inject] private readonly DiContainer diContainer;

        public abstract string InstructionId { get; }

        public override string InteractionScene => "RMGSimpleSoundMatch";

        protected abstract SimpleSoundMatchContentType TargetContentType { get; }
        protected abstract SimpleSoundMatchContentType AnswersContentType { get; }
        protected abstract SimpleSoundMatchContentType AnswersAudioType { get; }

        public override BaseInteractionData GetData(string interactionId)
        {
            var data = CreateSoundMatchInteractionData(interactionId);
            var practiceData = data.InteractionMatchPractice;
            
            if (demoMode.IsDemo)
            {
                // The answer ids appear in list order: distractors first, then the correct answer.
                Debug.Log($"[{GetType().Name}] Launching minigame {InteractionId} with Target: {practiceData.Target.AnswerId}; with Answers: [{string.Join(", ", practiceData.Answers.Select(a=>a.AnswerId))}]");
            }

            return data;
        }

        protected abstract SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId);

        /// <summary>
        /// Same as the full overload, with a predicate that accepts every content as a distractor.
        /// </summary>
        protected SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(BaseInteractionData interactionData,
            int incorrectOptionsCount,
            string targetId,
            IEnumerable<string> availableCorrectIds,
            IEnumerable<string> availableIncorrectIds)
        {
            return CreateSoundMatchInteractionData(
                interactionData,
                incorrectOptionsCount,
                targetId,
                availableCorrectIds,
                availableIncorrectIds,
                _ => true);
        }

        protected SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(BaseInteractionData interactionData,
            int incorrectOptionsCount,
            string targetId,
            IEnumerable<string> availableCorrectIds,
            IEnumerable<string> availableIncorrectIds,
            System.Predicate<TAnswerContent> isSuitableAsIncorrectAnswer)
        {
            // New converter instances are created on every call.
            var targetConverter = diContainer.Instantiate<TTargetConverter>();
            var answerContentToAnswerConverter = diContainer.Instantiate<TAnswerConverter>();

            var targetContent = targetContentProvider.GetContent(targetId);

            var correctAnswerContents = GetCorrectContents(availableCorrectIds);
            var incorrectAnswerContents = GetIncorrectContents(
                availableIncorrectIds,
                correctAnswerContents,
                incorrectOptionsCount,
                isSuitableAsIncorrectAnswer);
            
            // Only one correct candidate is used. The others are neither shown nor used as
            // distractors, because GetIncorrectContents excluded them all. For example, correct
            // ids [a, b], incorrect ids [c, d, e, f] and a count of 3 give three of c–f followed
            // by a or b.
            var correctAnswerContent = correctAnswerContents.RandomOrDefault();

            var practiceTargetData = targetConverter.Convert(targetContent);
            var practiceCorrectAnswerData = answerContentToAnswerConverter.Convert(correctAnswerContent);
            // The resulting list holds the converted distractors first and the correct answer
            // last.
            var practiceAnswerData = incorrectAnswerContents
                .Select(content => answerContentToAnswerConverter.Convert(content))
                .Concat(practiceCorrectAnswerData)
                .ToList();

            var interaction = new SimpleSoundMatchInteractionData
            {
                InteractionId = interactionData.InteractionId,
                InteractionType = interactionData.InteractionType,
                TargetContentType = TargetContentType,
                AnswersContentType = AnswersContentType,
                AnswersAudioType = AnswersAudioType,
                Competencies = interactionData.Competencies,
                InteractionMatchPractice = new SimpleSoundMatchPracticeData
                {
                    Target = practiceTargetData,
                    Answers = practiceAnswerData,
                    CorrectAnswerId = practiceCorrectAnswerData.AnswerId
                }
            };

            return interaction;
        }

        /// <summary>
        /// Resolves one content per id, keeping the order and any duplicates.
        /// </summary>
        protected virtual List<TAnswerContent> GetCorrectContents(IEnumerable<string> availableCorrectContentIds)
        {
            return availableCorrectContentIds
                .Select(id => answerContentProvider.GetContent(id))
                .ToList();
        }

        protected virtual List<TAnswerContent> GetIncorrectContents(IEnumerable<string> availableIncorrectContentIds,
            IEnumerable<TAnswerContent> availableCorrectContents,
            int incorrectOptionsCount,
            System.Predicate<TAnswerContent> isSuitableAsIncorrectAnswer)
        {
            // When explicit distractor ids are given, they are resolved, any whose id matches a
            // correct candidate is dropped, and then incorrectOptionsCount of them are taken at
            // random.
            if (availableIncorrectContentIds != null && availableIncorrectContentIds.Any())
            {
                return availableIncorrectContentIds
                    .Select(id => answerContentProvider.GetContent(id))
                    .Except(availableCorrectContents, new IReadingContentData.IdEqualityComparer<TAnswerContent>())
                    .RandomTake(incorrectOptionsCount)
                    .ToList();
            }

            // Get random contents
            return answerContentProvider
                .RandomTake(incorrectOptionsCount, availableCorrectContents, isSuitableAsIncorrectAnswer)
                .ToList();
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>()
                .To<SimpleSoundMatchInstructionProvider>()
                .AsSingle()
                .NonLazy();
            
            // WhenInjectedInto limits this string binding to the instruction provider's
            // instructionEntryId field.
            container.BindInstance(InstructionId)
                .WhenInjectedInto<SimpleSoundMatchInstructionProvider>();

            // The answer tiles load their image sprites through this media provider.
            container.BindInterfacesAndSelfTo<WordsPhonicsLettersMediaProvider>()
                .AsSingle();
        }

    }

    /// <summary>
    /// Maps a word to its id, spelling and illustration, with WordEntry as its audio.
    /// </summary>
    public class WordToMatchingAnswerConverter : IConverter<WordData, SimpleSoundMatchPracticeData.AnswerData>
    {
        public SimpleSoundMatchPracticeData.AnswerData Convert(WordData word)
        {
            return new SimpleSoundMatchPracticeData.AnswerData
            {
                AnswerId = word.WordId,
                AnswerText = word.Spelling,
                AnswerPlayableEntry = new WordEntry(word),
                AnswerImage = word.Illustration
            };
        }
    }
    
    /// <summary>
    /// Same as WordToMatchingAnswerConverter except that the audio is a PhonemicAudioWordPresenter.
    /// </summary>
    public class PhonemicAudioWordToMatchingAnswerConverter : IConverter<WordData, SimpleSoundMatchPracticeData.AnswerData>
    {
        public SimpleSoundMatchPracticeData.AnswerData Convert(WordData word)
        {
            return new SimpleSoundMatchPracticeData.AnswerData
            {
                AnswerId = word.WordId,
                AnswerText = word.Spelling,
                AnswerPlayableEntry = new PhonemicAudioWordPresenter(word),
                AnswerImage = word.Illustration
            };
        }
    }

    /// <summary>
    /// Letters show their lowercase form with no image and use the letter's sound as audio.
    /// </summary>
    public class LetterSoundToMatchingAnswerConverter : IConverter<LetterData, SimpleSoundMatchPracticeData.AnswerData>
    {
        public SimpleSoundMatchPracticeData.AnswerData Convert(LetterData letter)
        {
            return new SimpleSoundMatchPracticeData.AnswerData
            {
                AnswerId = letter.LetterId,
                AnswerText = letter.Lowercase,
                AnswerPlayableEntry = new LetterSoundEntry(letter),
                AnswerImage = null
            };
        }
    }
    
    /// <summary>
    /// Same as LetterSoundToMatchingAnswerConverter except that the audio is a LetterNameEntry.
    /// </summary>
    public class LetterNameToMatchingAnswerConverter : IConverter<LetterData, SimpleSoundMatchPracticeData.AnswerData>
    {
        public SimpleSoundMatchPracticeData.AnswerData Convert(LetterData letter)
        {
            return new SimpleSoundMatchPracticeData.AnswerData
            {
                AnswerId = letter.LetterId,
                AnswerText = letter.Lowercase,
                AnswerPlayableEntry = new LetterNameEntry(letter),
                AnswerImage = null
            };
        }
    }
    
    
    /// <summary>
    /// Phonics show their phonetic notation with no image.
    /// </summary>
    public class PhonicToMatchingAnswerConverter : IConverter<PhonicData, SimpleSoundMatchPracticeData.AnswerData>
    {
        public SimpleSoundMatchPracticeData.AnswerData Convert(PhonicData phonic)
        {
            return new SimpleSoundMatchPracticeData.AnswerData
            {
                AnswerId = phonic.PhonicId,
                AnswerText = phonic.PhoneticNotation,
                AnswerPlayableEntry = new PhonicEntry(phonic),
                AnswerImage = null
            };
        }
    }

    /// <summary>
    /// Letter options for a round; IncorrectOptionsCount is 3 unless set.
    /// </summary>
    public class LetterMatchingInteractionData : BaseInteractionData
    {
        public List<string> TargetLetterOptions { get; set; }
        public List<string> IncorrectLetterOptions { get; set; }
        
        public int IncorrectOptionsCount { get; set; } = 3;
    }
    
    /// <summary>
    /// Phonic options for a round; IncorrectOptionsCount is 3 unless set.
    /// </summary>
    public class PhonicMatchingInteractionData : BaseInteractionData
    {
        public List<string> TargetPhonicOptions { get; set; }
        public List<string> IncorrectPhonicOptions { get; set; }
        
        public int IncorrectOptionsCount { get; set; } = 3;
    }
}
