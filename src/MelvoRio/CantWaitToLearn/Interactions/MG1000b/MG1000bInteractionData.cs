/*
 * Holds one round's settings and generated state. AnswerCount, MinValue, MaxValue and
 * AvailableItemAssets come from config. Objective, Answers and ItemAssetNames are written by the
 * controller before the view reads them. The analytics methods report both kinds.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000b
{
    [System.Serializable]
    public class MG1000bInteractionData : BaseInteractionData
    {
        public int AnswerCount { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public int Objective { get; set; }
        public List<int> Answers { get; set; }

        public List<string> AvailableItemAssets { get; set; }
        public List<string> ItemAssetNames { get; set; }

        /// <summary>
        /// A round ends on a single pick, so one correct answer is reported.
        /// </summary>
        public override int CountCorrectAnswers()
        {
            return 1;
        }

        public override string GetAnalyticsId()
        {
            return InteractionType;
        }

        /// <summary>
        /// Lists are flattened with commas; for example, Answers [3, 5, 2] becomes "3,5,2".
        /// string.Join throws on a null list, so a call before generation fails.
        /// </summary>
        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            var additionalAnalyticsData = new Dictionary<string, object>
            {
                { "AnswerCount", AnswerCount },
                { "MinValue", MinValue },
                { "MaxValue", MaxValue },
                { "Objective", Objective },
                { "Answers", string.Join(",", Answers) },
                { "AvailableItemAssets", string.Join(",", AvailableItemAssets) },
                { "ItemAssetNames", string.Join(",", ItemAssetNames) }
            };

            return additionalAnalyticsData;
        }
    }
}
