/*
 * Sets up a letter sound-match round that uses LetterSoundToMatchingAnswerConverter for both the
 * target and the answers. The target is shown as text and the answers are given as audio.
 * CreateSoundMatchInteractionData loads LetterMatchingInteractionData for the id and picks one
 * target letter from its options. It then passes that letter on as the only correct answer,
 * together with the configured incorrect-option count and the incorrect-letter pool, to the base
 * overload.
 */
using IEnumerableExtensions;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG230
{
    public class RMG230InteractionLauncher : SimpleSoundMatchInteractionLauncher<LetterData, LetterData, LetterSoundToMatchingAnswerConverter, LetterSoundToMatchingAnswerConverter>
    {
        public override string InteractionType { get { return "MG230Interaction"; } }
        public override string InstructionId { get { return MinigameInstructionHelper.RMG230_Introduction; } }
        protected override SimpleSoundMatchContentType TargetContentType { get { return SimpleSoundMatchContentType.Text; } }
        protected override SimpleSoundMatchContentType AnswersContentType { get { return SimpleSoundMatchContentType.Audio; } }
        protected override SimpleSoundMatchContentType AnswersAudioType { get { return SimpleSoundMatchContentType.Audio; } }

        protected override SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId)
        {
            LetterMatchingInteractionData gameData = this.configProvider.GetInteractionConfig<LetterMatchingInteractionData>(interactionId);

            string targetLetterID = gameData.TargetLetterOptions.RandomOrDefault();
            // The round has exactly one correct answer, the target letter itself, wrapped in the
            // array that the base overload takes.
            string[] correctLetterIds = new string[] { targetLetterID };
            int totalIncorrectOptions = gameData.IncorrectOptionsCount;
            var incorrectLetterIDOptions = gameData.IncorrectLetterOptions;


            // This calls the inherited overload with the resolved values; the override above only
            // gathers them from the config.
            return this.CreateSoundMatchInteractionData(gameData, totalIncorrectOptions, targetLetterID, correctLetterIds, incorrectLetterIDOptions);
        }
    }
}
