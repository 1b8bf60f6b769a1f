/*
 * Sets up a letter sound-match round that uses LetterNameToMatchingAnswerConverter. This is the
 * reverse of the text-to-audio layout: the target is played as audio and the answers are shown as
 * text, with no answer audio. CreateSoundMatchInteractionData loads LetterMatchingInteractionData
 * for the id and picks one target letter from its options. It then passes that letter on as the
 * only correct answer, together with the configured incorrect-option count and pool, to the base
 * overload.
 */
using IEnumerableExtensions;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG280
{
    public class RMG280InteractionLauncher : SimpleSoundMatchInteractionLauncher<LetterData, LetterData, LetterNameToMatchingAnswerConverter, LetterNameToMatchingAnswerConverter>
    {
        public override string InteractionType { get { return "MG280Interaction"; } }
        public override string InstructionId { get { return MinigameInstructionHelper.RMG280_Introduction; } }
        protected override SimpleSoundMatchContentType TargetContentType { get { return SimpleSoundMatchContentType.Audio; } }
        protected override SimpleSoundMatchContentType AnswersContentType { get { return SimpleSoundMatchContentType.Text; } }
        /// <summary>
        /// AnswersAudioType is None here because the answers are shown as text and are not played.
        /// </summary>
        protected override SimpleSoundMatchContentType AnswersAudioType { get { return SimpleSoundMatchContentType.None; } }

        protected override SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId)
        {
            LetterMatchingInteractionData gameData = this.configProvider.GetInteractionConfig<LetterMatchingInteractionData>(interactionId);

            string targetLetterID = gameData.TargetLetterOptions.RandomOrDefault();
            // The round has exactly one correct answer, the target letter itself, wrapped in the
            // array that the base overload takes.
            string[] correctLetterIds = new string[] { targetLetterID };
            int totalIncorrectOptions = gameData.IncorrectOptionsCount;
            var incorrectLetterIDOptions = gameData.IncorrectLetterOptions;


            return this.CreateSoundMatchInteractionData(gameData, totalIncorrectOptions, targetLetterID, correctLetterIds, incorrectLetterIDOptions);
        }
    }
}
