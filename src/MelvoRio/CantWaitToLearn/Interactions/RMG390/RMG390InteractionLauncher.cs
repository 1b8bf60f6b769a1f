/*
 * Sets up the RMG390 letter sound match, where the target is presented as audio and the answers as
 * text with no answer audio. Each launch builds the round data from the letter matching config by
 * drawing one target letter at random.
 */
using System.Collections.Generic;
using IEnumerableExtensions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG390
{
    public class RMG390InteractionLauncher : SimpleSoundMatchInteractionLauncher<LetterData, LetterData, LetterSoundToMatchingAnswerConverter, LetterSoundToMatchingAnswerConverter>
    {
        public override string InteractionType => "MG390Interaction";

        public override string InstructionId => MinigameInstructionHelper.RMG390_Introduction;

        protected override SimpleSoundMatchContentType TargetContentType => SimpleSoundMatchContentType.Audio;
        protected override SimpleSoundMatchContentType AnswersContentType => SimpleSoundMatchContentType.Text;
        protected override SimpleSoundMatchContentType AnswersAudioType => SimpleSoundMatchContentType.None;


        protected override SimpleSoundMatchInteractionData CreateSoundMatchInteractionData(string interactionId)
        {
            LetterMatchingInteractionData data = configProvider.GetInteractionConfig<LetterMatchingInteractionData>(interactionId);
            // The drawn letter is both the target and the only correct id. The configured
            // incorrect count and candidate list are passed to the base overload, whose result is
            // returned.
            string targetLetter = data.TargetLetterOptions.RandomOrDefault();
            string[] availableCorrectIds = new[] { targetLetter };
            int incorrectCount = data.IncorrectOptionsCount;
            List<string> incorrectIds = data.IncorrectLetterOptions;

            return CreateSoundMatchInteractionData(data, incorrectCount, targetLetter, availableCorrectIds, incorrectIds);
        }
    }
}
