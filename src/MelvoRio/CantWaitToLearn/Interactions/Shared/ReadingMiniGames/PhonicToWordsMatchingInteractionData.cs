/*
 * Holds the data for a phonic-to-words matching interaction: phonic options plus correct and
 * incorrect word options as strings. IncorrectOptionsCount is 3 unless the data sets it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames
{
    public class PhonicToWordsMatchingInteractionData : BaseInteraction.BaseInteractionData
    {
        public List<string> TargetPhonicOptions { get; set; }
        public List<string> CorrectWordOptions { get; set; }
        public List<string> IncorrectWordOptions { get; set; }
        public int IncorrectOptionsCount { get; set; } = 3;
    }
}
