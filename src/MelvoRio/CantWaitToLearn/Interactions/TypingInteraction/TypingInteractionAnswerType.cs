/*
 * Names the expected length of a typed answer, from one word up to several sentences.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    public enum TypingInteractionAnswerType
    {
        Word,
        Words,
        Sentence,
        Sentences
    }
}
