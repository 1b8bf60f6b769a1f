/*
 * Holds the data for matching a phonemic word breakdown to a word: target and incorrect word
 * options as strings. IncorrectOptionsCount is 3 unless the data sets it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames
{
    public class PhonemicWordBreakdownToWordMatchingInteractionData : BaseInteraction.BaseInteractionData
    {
        public List<string> TargetWordOptions { get; set; }
        public List<string> IncorrectWordOptions { get; set; }
        public int IncorrectOptionsCount { get; set; } = 3;
    }
}
