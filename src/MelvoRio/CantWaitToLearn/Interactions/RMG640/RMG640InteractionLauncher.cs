/*
 * Builds a round where both the target and the answers are phonics played as audio. It loads the
 * phonic-matching config for the interaction id, draws one target phonic, and treats that phonic
 * alone as the correct answer, with wrong answers drawn from the configured phonic pool.
 */
using IEnumerableExtensions;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;


namespace MelvoRio.CantWaitToLearn.Interactions.RMG640
{
    // MG 6.3.2
    // Instruction: "Match the correct phonic with the sound that you hear"
    public class RMG640InteractionLauncher : SimpleSoundMatchInteractionLauncher<
        PhonicData,
        PhonicData,
        PhonicToMatchingAnswerConverter,
        PhonicToMatchingAnswerConverter>
    {
        public override string InteractionType => "MG640Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG640_Introduction;

        protected override SimpleSoundMatchContentType TargetContentType => SimpleSoundMatchContentType.Audio;
        protected override SimpleSoundMatchContentType AnswersContentType => SimpleSoundMatchContentType.Audio;
        protected override SimpleSoundMatchContentType AnswersAudioType => SimpleSoundMatchContentType.Audio;

        protected override SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId)
        {
            var config = configProvider.GetInteractionConfig<PhonicMatchingInteractionData>(interactionId);
            var targetOption = config.TargetPhonicOptions.RandomOrDefault();

            // The correct pool holds exactly the drawn target, so the right answer is the same
            // phonic that was played; this config has no separate list of correct options.
            var correctOptions = new string[] { targetOption };
            var incorrectOptionsCount = config.IncorrectOptionsCount;
            var incorrectOptions = config.IncorrectPhonicOptions;

            // Both target and answers use PhonicToMatchingAnswerConverter, so the base method applies
            return CreateSoundMatchInteractionData(config, incorrectOptionsCount, targetOption, correctOptions, incorrectOptions);
        }
    }
}
