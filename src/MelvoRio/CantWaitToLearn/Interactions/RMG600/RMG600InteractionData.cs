/*
 * Configures an RMG600 round with target letter ids to pick from and optional distractor ids,
 * where null or empty means all letters. It also sets how many copies of the target appear, which
 * is reported as the correct answer count.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG600
{
    [Serializable]
    public class RMG600InteractionData : BaseInteractionData
    {
        public List<string> TargetLetterOptions { get; set; }
        public List<string> IncorrectLetterOptions { get; set; }
        public int CorrectLetterCount { get; set; } = 3;

        public override int CountCorrectAnswers()
        {
            return CorrectLetterCount;
        }

        public override string GetAnalyticsId()
        {
            return InteractionType;
        }
    }
}
