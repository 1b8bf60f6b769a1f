/*
 * Builds a round in which the target is a letter shown as text and the answers are words shown as
 * images with audio. It loads the letter-to-words config for the interaction id, draws one target
 * letter, and passes it with the configured correct and incorrect word pools to the base overload,
 * where the letter side goes through LetterNameToMatchingAnswerConverter.
 */
using IEnumerableExtensions;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG615
{
    // MG 6.2.5
    // Instruction: Match the name of the letter to the correct letter. On narrower screens, use 2 columns.
    public class RMG615InteractionLauncher : SimpleSoundMatchInteractionLauncher<
        LetterData,     
        WordData,
        LetterNameToMatchingAnswerConverter,
        WordToMatchingAnswerConverter>
    {
        public override string InteractionType => "MG615Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG615_Introduction;

        /// <summary>
        /// Unlike the phonic launchers, the target is Text rather than Audio, which goes with
        /// LetterData and the letter-name converter.
        /// </summary>
        protected override SimpleSoundMatchContentType TargetContentType => SimpleSoundMatchContentType.Text;
        protected override SimpleSoundMatchContentType AnswersContentType => SimpleSoundMatchContentType.Image;
        protected override SimpleSoundMatchContentType AnswersAudioType => SimpleSoundMatchContentType.Audio;

        protected override SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId)
        {
            var config = configProvider.GetInteractionConfig<LetterToWordsMatchingInteractionData>(interactionId);
            var targetOption = config.TargetLetterOptions.RandomOrDefault();

            var correctOptions = config.CorrectWordOptions;
            var incorrectOptionsCount = config.IncorrectOptionsCount;
            var incorrectOptions = config.IncorrectWordOptions;

            // Only words with an Illustration pass the predicate, because each answer is displayed
            // as an image.
            return CreateSoundMatchInteractionData(config, incorrectOptionsCount, targetOption, correctOptions, incorrectOptions, (word) => word.Illustration != null);
        }
    }
}
