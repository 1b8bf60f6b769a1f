/*
 * Holds the configured word ids for an RMG591 round and reports its scoring and analytics values.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG591
{
    [Serializable]
    public class RMG591InteractionData : BaseInteractionData
    {
        public List<string> CorrectWordOptions { get; set; }

        /// <summary>
        /// Returns 1, because the controller submits a correct answer only once, when every piece
        /// is placed.
        /// </summary>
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
            return new();
        }
    }
}
