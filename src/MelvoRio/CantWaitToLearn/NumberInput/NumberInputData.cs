/*
 * Serializable content for one number-input exercise: an optional background image, the ordered
 * list of slots to answer, and the narrator instructions.
 */
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    [System.Serializable]
    public class NumberInputData : BaseInteractionData
    {
        public ImageReference Background;
        public List<NumberInputSlotData> InputSlots;

        public List<InstructionReference> NarratorInstructions;
        
        /// <summary>
        /// The controller only advances a slot on a correct entry, so the expected number of
        /// correct answers equals the slot count.
        /// </summary>
        public override int CountCorrectAnswers()
        {
            return InputSlots.Count;
        }

        public override string GetAnalyticsId()
        {
            return InteractionId;
        }
    }
}
