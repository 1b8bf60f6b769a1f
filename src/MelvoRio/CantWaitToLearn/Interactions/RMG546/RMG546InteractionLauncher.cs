/*
 * Sets up a sound-match interaction in which the target is played as audio and the answers are
 * shown as images that also carry audio. It reads the interaction config and picks one target word
 * at random as the sole correct answer. It then passes the configured incorrect options and their
 * count to the shared builder in the base launcher.
 */
using IEnumerableExtensions;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG546
{
    public class RMG546InteractionLauncher : SimpleSoundMatchInteractionLauncher<WordData, WordData, PhonemicAudioWordToMatchingAnswerConverter, WordToMatchingAnswerConverter>
    {
        public override string InteractionType => "MG546Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG546_Introduction;
        protected override SimpleSoundMatchContentType TargetContentType => SimpleSoundMatchContentType.Audio;
        protected override SimpleSoundMatchContentType AnswersContentType => SimpleSoundMatchContentType.Image;
        protected override SimpleSoundMatchContentType AnswersAudioType => SimpleSoundMatchContentType.Audio;
        protected override SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId)
        {
            PhonemicWordBreakdownToWordMatchingInteractionData config = configProvider
                .GetInteractionConfig<PhonemicWordBreakdownToWordMatchingInteractionData>(interactionId);

            string targetWordId = config.TargetWordOptions.RandomOrDefault();
            // There is exactly one correct id, so only the randomly picked target counts as a
            // right answer.
            var correctWordIds = new[] {targetWordId};
            int incorrectAnswerCount = config.IncorrectOptionsCount;
            var incorrectWordOptions = config.IncorrectWordOptions;

            // The last argument is a predicate that accepts only words whose Illustration is set,
            // which fits the image-based answers.
            return CreateSoundMatchInteractionData(config, incorrectAnswerCount, targetWordId, correctWordIds, incorrectWordOptions, word => word.Illustration != null);
        }
    }
}
