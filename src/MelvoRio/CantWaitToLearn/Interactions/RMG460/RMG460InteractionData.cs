/*
 * Holds the config of one letter-tracing round: the target letter and a case string. It counts one
 * correct answer and reports its InteractionType as the analytics id, with no extra analytics
 * data.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    [Serializable]
    public class RMG460InteractionData : BaseInteractionData
    {
        public enum LetterCaseVariant
        {
            Upper, Lower
        }
        
        public char TargetLetter { get; set; }
        /// <summary>
        /// Parsing ignores case: for example, "lower" gives Lower and so false, while a null string
        /// falls back to "Upper" and gives true. Enum.Parse throws for a name the enum lacks.
        /// </summary>
        public bool TargetLetterIsUpperCase => (LetterCaseVariant)Enum.Parse(typeof(LetterCaseVariant), TargetLetterCase ?? "Upper", true) == LetterCaseVariant.Upper;
        public string TargetLetterCase { get; set; }

        public override int CountCorrectAnswers()
        {
            return 1;
        }

        public override string GetAnalyticsId()
        {
            return InteractionType;
        }

        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            return new Dictionary<string, object>();
        }
    }
}
