using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15010
{
    [Serializable]
    public class MG15010InteractionData : VerticalEquationInteractionData
    {
        public List<VerticalMiniEquationData> MiniEquations { get; set; }

        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            string miniEquations = "";

            // Each column is written as "[top,bottom]", joined with no separator, e.g.
            // "[2,7][5,1]".
            for (int i = 0; i < MiniEquations.Count; i++)
            {
                miniEquations += "[" + String.Join(",", MiniEquations[i].Numbers) + "]";
            }
            var additionalData = new Dictionary<string, object>
            {
                { "MinValue", MinValue},
                { "MaxValue", MaxValue},
                { "Objective", Objective},
                { "AllowCarryOverOrBorrowing", AllowCarryOverOrBorrowing},
                { "MiniEquations", String.Join(",", new [] {  miniEquations }) },
                { "Equations", String.Join(",", Equations) },
            };
            return additionalData;
        }
    }

    public class VerticalMiniEquationData
    {
        public List<int> Numbers { get; set; }
        public int NumberOfAnswerDigitsPerColumn { get; set; }

        /// <summary>
        /// The minus controller does not set CarryOver; it stays 0.
        /// </summary>
        public int CarryOver { get; set; }

        /// <summary>
        /// number borrowed to this column and proceeding ones, until there's a receiver column
        /// </summary>
        public int BorrowedAmountAsGiver { get; set; }

        /// <summary>
        /// number borrowed from any previous columns up until this can consume it
        /// </summary>
        public int BorrowedAmountAsReceiver { get; set; }

        /// <summary>
        /// when a column borrows from this one, this column becomes consumed and can't be changed
        /// </summary>
        public bool ConsumedAsGiver { get; set; }
        /// <summary>
        /// when this column takes a borrowed value, this becomes True, and can't consume another borrowed value
        /// </summary>
        public bool ConsumedAsReceiver { get; set; }
    }
}
