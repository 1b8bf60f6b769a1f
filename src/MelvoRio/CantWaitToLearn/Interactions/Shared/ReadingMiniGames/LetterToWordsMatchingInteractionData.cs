/*
 * Holds the data for a letter-to-words matching interaction as strings: letter options plus
 * correct and incorrect word options. IncorrectOptionsCount is 3 unless the data sets it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames
{
    public class LetterToWordsMatchingInteractionData : BaseInteraction.BaseInteractionData
    {
        public List<string> TargetLetterOptions { get; set; }
        public List<string> CorrectWordOptions { get; set; }
        public List<string> IncorrectWordOptions { get; set; }
        public int IncorrectOptionsCount { get; set; } = 3;
    }
}
