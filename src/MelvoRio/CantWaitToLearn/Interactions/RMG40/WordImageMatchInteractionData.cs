/*
 * Config for the word-image match round: the pool of candidate words and how many of them appear
 * on the board.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG40
{
    [Serializable]
    public class WordImageMatchInteractionData : BaseInteractionData
    {
        public List<string> CorrectWordOptions { get; set; }
        /// <summary>
        /// Three words are used when the config gives no value; the board needs at least this many
        /// slots and answers.
        /// </summary>
        public int MatchingCount { get; set; } = 3;
        /// <summary>
        /// The whole round counts as a single answer.
        /// </summary>
        public override int CountCorrectAnswers()
        {
            return 1;
        }
        public override string GetAnalyticsId()
        {
            return InteractionType;
        }
    }
}
