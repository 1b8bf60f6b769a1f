/*
 * Serializable data shared by every interaction: identifying strings, a life count, competencies,
 * and reactive state and instruction-completion values that other code can observe. Reset returns
 * the state to None and clears mistakes. The virtual scoring and analytics hooks give neutral
 * defaults for subclasses to override.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.BaseInteraction
{
    /// <summary>
    /// Base class for Interaction data packages.
    /// Every interaction should extend this class.
    /// </summary>
    [Serializable]
    public class BaseInteractionData
    {
        public string InteractionType;
        public string InteractionId;
        public string InteractionCode;
        public int TotalLives;
        
        public string Id => InteractionId;
        public ReactiveProperty<InteractionState> StateRX { get; } = new ReactiveProperty<InteractionState>();
        public ReactiveProperty<bool> InstructionsCompleted { get; } = new ReactiveProperty<bool>();

        public List<string> Competencies = new List<string>();
        public int MistakesMade { get; set; }
        public bool IsSuccess { get; set; }
        
        public void Reset()
        {
            // Only the state and the mistake count are cleared here; IsSuccess and
            // InstructionsCompleted keep their values.
            StateRX.Value = InteractionState.None;
            MistakesMade = 0;
        }

        public virtual int CountCorrectAnswers()
        {
            return 0;
        }

        /// <summary>
        /// By default this returns the interaction type, so every instance of one type shares the
        /// analytics id unless a subclass overrides it.
        /// </summary>
        public virtual string GetAnalyticsId()
        {
            return InteractionType;
        }

        public virtual Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            return new Dictionary<string, object>();
        }
    }
}
