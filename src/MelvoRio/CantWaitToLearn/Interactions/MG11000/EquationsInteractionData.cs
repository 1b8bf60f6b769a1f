/*
 * Holds one equation round's settings and generated state. MinValue, MaxValue,
 * AllowCarryOverOrBorrowing and Equations come from config and drive the controller's
 * EquationSettings. Objective and EquationNumbers are written by the controller, and the view
 * reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG11000
{
    [Serializable]
    public class EquationsInteractionData : BaseInteractionData
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Objective { get; set; }
        public bool AllowCarryOverOrBorrowing { get; set; }
        /// <summary>
        /// Defaults to an empty list, so the controller's Count check and the analytics join work
        /// when config omits equations.
        /// </summary>
        public List<EquationData> Equations { get; set; } = new List<EquationData>();
        public List<int> EquationNumbers { get; set; }

        public override int CountCorrectAnswers()
        {
            return 1;
        }

        public override string GetAnalyticsId()
        {
            return InteractionType;
        }

        /// <summary>
        /// EquationNumbers is null until generation, and string.Join throws on null. Each
        /// EquationData is written using its ToString.
        /// </summary>
        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            var additionalAnalyticsData = new Dictionary<string, object>
            {
                { "MinValue", MinValue },
                { "MaxValue", MaxValue },
                { "Objective", Objective },
                { "AllowCarryOverOrBorrowing", AllowCarryOverOrBorrowing },
                { "EquationNumbers", string.Join(",", EquationNumbers) },
                { "Equations", string.Join(",", Equations) }
            };

            return additionalAnalyticsData;
        }
    }
}
