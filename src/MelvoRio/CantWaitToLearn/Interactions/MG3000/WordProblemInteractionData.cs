/*
 * Serializable configuration and run state for the word-problem minigames. The range, optional
 * fixed equation numbers, item assets and instruction ids come from config. The controllers fill
 * in ItemAssetName, NumberOfDraggables, Objective and, when it is unset, EquationNumbers.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    [Serializable]
    public class WordProblemInteractionData : BaseInteractionData
    {
        /// <summary>
        /// The default range is 1 to 15. A negative MinValue switches on the equation flags that
        /// the controllers derive from MinValue &lt; 0.
        /// </summary>
        public int MinValue { get; set; } = 1;
        public int MaxValue { get; set; } = 15;
        public List<int> EquationNumbers { get; set; }
        public List<string> AvailableItemAssets { get; set; }
        public string FirstInstructionId { get; set; }
        public string SecondInstructionId { get; set; }

        public bool AllowCarryOverOrBorrowing { get; set; }

        public string ItemAssetName { get; set; }
        public int NumberOfDraggables { get; set; }
        public int Objective { get; set; }

        /// <summary>
        /// Two correct answers, one per phase.
        /// </summary>
        public override int CountCorrectAnswers()
        {
            return 2;
        }

        public override string GetAnalyticsId()
        {
            return InteractionType;
        }

        /// <summary>
        /// Reports the generated problem as well as the config, so it reflects the run only after
        /// the controller has generated the equation. Both lists are joined into comma-separated
        /// strings.
        /// </summary>
        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>() 
            {
                { "MinValue", MinValue },
                { "MaxValue", MaxValue },
                { "NumberOfDraggables", NumberOfDraggables },
                { "Objective", Objective },
                { "AllowCarryOverOrBorrowing", AllowCarryOverOrBorrowing },
                { "EquationNumbers", string.Join(",", EquationNumbers) },
                { "AvailableItemAssets", string.Join(",", AvailableItemAssets) },
                { "ItemAssetName", ItemAssetName }
            };
            return dict;
        }
    }
}
