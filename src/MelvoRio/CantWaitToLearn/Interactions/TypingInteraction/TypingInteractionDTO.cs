/*
 * Serialized form of a typing config, which refers to content by id and not by resolved content.
 * Objective and CorrectAnswers are lists whose entries carry a Type that picks which reference
 * field the launcher reads, and only the first element of each list is used.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    [Serializable]
    public class TypingInteractionDTO : BaseInteractionData
    {
        public List<InteractionObjective> Objective { get; set; }
        public List<CorrectInteractionAnswers> CorrectAnswers { get; set; }
        public List<InstructionReference> NarratorInstructions { get; set; }
    }

    [Serializable]
    public class InteractionObjective
    {
        public TypingInteractionAnswerType Type { get; set; }
        /// <summary>
        /// Read only when Type is Word; SentenceRef only when Type is Sentence.
        /// </summary>
        public WordReference WordRef { get; set; }
        public SentenceReference SentenceRef { get; set; }
    }

    [Serializable]
    public class CorrectInteractionAnswers
    {
        public TypingInteractionAnswerType Type { get; set; }
        /// <summary>
        /// Only the list that matches Type (Words or Sentences) is read.
        /// </summary>
        public List<WordReference> WordRefs { get; set; }
        public List<SentenceReference> SentenceRefs { get; set; }
    }

    [Serializable]
    public class WordReference
    {
        public string WordId { get; set; }
    }

    [Serializable]
    public class SentenceReference
    {
        public string SentenceId { get; set; }
    }
}
