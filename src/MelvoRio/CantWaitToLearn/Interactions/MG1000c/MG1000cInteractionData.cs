/*
 * Holds one round's settings and generated state. AnswerCount, MinValue and MaxValue come from
 * config. The controller fills in Objective and Answers, and analytics reports all of them.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000c
{
    [System.Serializable]
    public class MG1000cInteractionData : BaseInteractionData
    {
        public int AnswerCount { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public int Objective { get; set; }
        public List<int> Answers { get; set; }

        /// <summary>
        /// A round is decided by one pick, so one correct answer is counted.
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
        /// Answers is joined with commas; for example, [4, 7, 1] becomes "4,7,1". Answers is null
        /// until generation, and string.Join throws on null.
        /// </summary>
        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            var additionalAnalyticsData = new Dictionary<string, object>
            {
                { "AnswerCount", AnswerCount },
                { "MinValue", MinValue },
                { "MaxValue", MaxValue },
                { "Objective", Objective },
                { "Answers", string.Join(",", Answers) }
            };

            return additionalAnalyticsData;
        }
    }
}
