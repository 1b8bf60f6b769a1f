/*
 * Sets up a sound-match round where the target is played as audio and the answers are words shown
 * as images, each with its own audio. It reads the phonic-to-words config for an interaction id,
 * draws one target phonic and passes it, along with the configured correct and incorrect word
 * pools, to the shared base overload.
 */
using IEnumerableExtensions;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG610
{
    // MG 6.3.5
    // Instructions: Press the letter sound button and then choose the correct match for the letter sound 
    public class RMG610InteractionLauncher : SimpleSoundMatchInteractionLauncher<
        PhonicData,
        WordData,
        PhonicToMatchingAnswerConverter,
        WordToMatchingAnswerConverter>
    {
        public override string InteractionType => "MG610Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG610_Introduction;

        protected override SimpleSoundMatchContentType TargetContentType => SimpleSoundMatchContentType.Audio;
        protected override SimpleSoundMatchContentType AnswersContentType => SimpleSoundMatchContentType.Image;
        protected override SimpleSoundMatchContentType AnswersAudioType => SimpleSoundMatchContentType.Audio;

        protected override SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId)
        {
            var config = configProvider.GetInteractionConfig<PhonicToWordsMatchingInteractionData>(interactionId);
            // One target is drawn per call with RandomOrDefault from the configured phonic
            // options; the correct word pool below is taken as configured, not derived from this
            // target.
            var targetOption = config.TargetPhonicOptions.RandomOrDefault();
            
            var correctOptions = config.CorrectWordOptions;
            var incorrectOptionsCount = config.IncorrectOptionsCount;
            var incorrectOptions = config.IncorrectWordOptions;

            // The predicate accepts only words that have an Illustration, in line with the Image
            // answer content type declared above.
            return CreateSoundMatchInteractionData(config, incorrectOptionsCount, targetOption, correctOptions, incorrectOptions, (word) => word.Illustration != null);
        }
    }
}
