/*
 * Builds the data for a sound-match round that plays a phonic as audio and offers word answers as
 * images with audio. Its config handling matches RMG610InteractionLauncher: load the
 * phonic-to-words config for the id, draw a single target phonic, and forward the configured word
 * pools, the incorrect-option count and an illustration check to the base overload.
 */
using IEnumerableExtensions;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG611
{
    // MG 6.3.8
    // Instruction: Press the Letter Sound button, then choose the correct match with animation on answer
    public class RMG611InteractionLauncher : SimpleSoundMatchInteractionLauncher<
        PhonicData,
        WordData,
        PhonicToMatchingAnswerConverter,
        WordToMatchingAnswerConverter>
    {
        public override string InteractionType => "MG611Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG611_Introduction;

        protected override SimpleSoundMatchContentType TargetContentType => SimpleSoundMatchContentType.Audio;
        protected override SimpleSoundMatchContentType AnswersContentType => SimpleSoundMatchContentType.Image;
        protected override SimpleSoundMatchContentType AnswersAudioType => SimpleSoundMatchContentType.Audio;

        protected override SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId)
        {
            var config = configProvider.GetInteractionConfig<PhonicToWordsMatchingInteractionData>(interactionId);
            // RandomOrDefault picks the single target; every other value below is read from the
            // config unchanged.
            var targetOption = config.TargetPhonicOptions.RandomOrDefault();

            var correctOptions = config.CorrectWordOptions;
            var incorrectOptionsCount = config.IncorrectOptionsCount;
            var incorrectOptions = config.IncorrectWordOptions;

            // Words lacking an Illustration fail this predicate, since answers here are shown as
            // images.
            return CreateSoundMatchInteractionData(config, incorrectOptionsCount, targetOption, correctOptions, incorrectOptions, (word) => word.Illustration != null);
        }
    }
}
