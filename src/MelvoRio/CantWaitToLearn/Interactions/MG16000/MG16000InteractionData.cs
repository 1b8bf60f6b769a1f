/*
 * Holds the configuration and generated state of the picture-counting exercise. The range, answer
 * count, carry-over flag and asset choices come from config. Objective, EquationNumbers, Answers
 * and ItemAssetName are filled in by the controller. Each round reports one correct answer, and
 * all these values are exposed to analytics.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG16000
{
    [System.Serializable]
    public class MG16000InteractionData : BaseInteractionData
    {
        public int AnswerCount { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool AllowCarryOverOrBorrowing { get; set; }
        public int Objective { get; set; }
        public List<int> EquationNumbers { get; set; }
        public List<int> Answers { get; set; }
        public List<string> AvailableItemAssets { get; set; }
        public string ItemAssetName { get; set; }

        public override int CountCorrectAnswers()
        {
            return 1;
        }

        public override string GetAnalyticsId()
        {
            return InteractionType;
        }
        
        /// <summary>
        /// Lists are flattened to comma-separated text, so Answers [4, 7, 9] becomes "4,7,9".
        /// string.Join throws on a null list, so the generated lists must be set before this is
        /// called.
        /// </summary>
        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            return new Dictionary<string, object>()
            {
                { "AnswerCount", AnswerCount },
                { "MinValue", MinValue },
                { "MaxValue", MaxValue },
                { "Objective", Objective },
                { "AllowCarryOverOrBorrowing", AllowCarryOverOrBorrowing },
                { "EquationNumbers", string.Join(",", EquationNumbers) },
                { "Answers", string.Join(",", Answers) },
                { "AvailableItemAssets", string.Join(",", AvailableItemAssets) },
                { "ItemAssetName", ItemAssetName }
            };
        }
    }
}
