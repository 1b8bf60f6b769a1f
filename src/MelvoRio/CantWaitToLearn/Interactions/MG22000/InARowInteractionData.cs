/*
 * Holds the grid game's configuration and generated state. ColumnCount, the value range and the
 * carry-over flag come from config, and the controller fills GridCells and Objective. Each round
 * counts one correct answer. Analytics receives the range, objective and flag but not the grid.
 */
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    [System.Serializable]
    public class InARowInteractionData : BaseInteractionData
    {
        /// <summary>
        /// A jagged [row][column] array of ColumnCount by ColumnCount cells, built by the
        /// controller and read by the view.
        /// </summary>
        public EquationsGridCellData[][] GridCells;

        public int ColumnCount { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Objective { get; set; }
        public bool AllowCarryOverOrBorrowing { get; set; }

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
            return new Dictionary<string, object>()
            {
                { "MinValue", MinValue },
                { "MaxValue", MaxValue },
                { "Objective", Objective },
                { "AllowCarryOverOrBorrowing", AllowCarryOverOrBorrowing }
            };
        }
    }
}
