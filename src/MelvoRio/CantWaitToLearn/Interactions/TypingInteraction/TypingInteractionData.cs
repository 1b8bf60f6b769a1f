/*
 * Defines config shapes for the non-target-word and spoken-word typing variants, plus the resolved
 * TypingInteractionData the controller consumes. Each type reports exactly one correct answer.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    [Serializable]
    public class TypeNonTargetWordInteractionData : BaseInteractionData
    {
        public string TargetWord { get; set; }
        public List<string> CorrectWords { get; set; }

        public override int CountCorrectAnswers()
        {
            return 1;
        }
    }
    
    [Serializable]
    public class TypeSpokenWordInteractionData : BaseInteractionData
    {
        public List<string> CorrectWordOptions { get; set; }
        
        public override int CountCorrectAnswers()
        {
            return 1;
        }
    }
    
    [Serializable]
    public class TypingInteractionData : BaseInteractionData
    {
        /// <summary>
        /// The controller reveals an accepted answer once wrong submissions reach this count; the
        /// launchers here never set it, so 5 applies.
        /// </summary>
        public int NumberOfAttemptsBeforeRevealingAnswer { get; set; } = 5;
        /// <summary>
        /// Word selects WordObjective and any other value SentenceObjective; AnswerType picks
        /// between the two answer lists.
        /// </summary>
        public TypingInteractionAnswerType ObjectiveType { get; set; }
        public WordData WordObjective { get; set; }
        public SentenceData SentenceObjective { get; set; }
        public TypingInteractionAnswerType AnswerType { get; set; }
        public List<WordData> CorrectWordAnswers { get; set; }
        public List<SentenceData> CorrectSentenceAnswers { get; set; }
        public List<InstructionReference> NarratorInstructions { get; set; }


        public override int CountCorrectAnswers()
        {
            return 1;
        }

        public override string GetAnalyticsId()
        {
            // Analytics uses the interaction id itself.
            return InteractionId;
        }
    }
}
