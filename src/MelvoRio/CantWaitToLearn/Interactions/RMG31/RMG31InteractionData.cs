/*
 * Configuration for one RMG31 round: the ids to draw the correct word from, plus optional
 * wrong-word ids. Each round counts one correct answer, reports its interaction type as its
 * analytics id and adds a new, empty dictionary of extra analytics.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG31
{
    [Serializable]
    public class RMG31InteractionData : BaseInteractionData
    {
        public List<string> CorrectWordOptions { get; set; }
        public List<string> IncorrectWordOptions { get; set; }

        public override int CountCorrectAnswers() { return 1; }
        public override string GetAnalyticsId() { return InteractionType; }

        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            var datas = new Dictionary<string, object>();

            return datas;
        }
    }
}
