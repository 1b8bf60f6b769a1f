/*
 * Holds the RMG35 config, which is a list of candidate word ids. It reports a fixed single correct
 * answer, the interaction type as its analytics id, and no extra analytics fields.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG35
{
    public class RMG35InteractionData : BaseInteractionData
    {
        public List<string> CorrectWordOptions { get; set; }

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
