/*
 * Configuration for the sample interaction: a question string, a fixed count of one correct
 * answer, the interaction type as the analytics id, and the question under the key Question as
 * extra analytics data.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.SampleInteraction
{
    [System.Serializable]
    public class SampleInteractionData : BaseInteractionData
    {
        public string Question;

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
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                { "Question", Question }
            };

            return dictionary;
        }
    }
}
