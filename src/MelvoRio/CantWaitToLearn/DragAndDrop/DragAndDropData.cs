/*
 * Serialized content of one drag-and-drop exercise: background, answer size, narrator
 * instructions, slots and answers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    [System.Serializable]
    public class DragAndDropData : BaseInteractionData
    {
        public ImageReference Background;
        public Vector2 AnswerSize;
        public List<InstructionReference> NarratorInstructions;
        public List<DragAndDropSlotData> Slots;
        public List<DragAndDropAnswerData> Answers;
        /// <summary>
        /// Counts answers with at least one allowed slot. For example, three answers where one has
        /// an empty list give 2.
        /// </summary>
        public override int CountCorrectAnswers()
        {
            return Answers.Count(answer =>
            {
                return answer.AllowedSlots.Count > 0;
            });
        }

        /// <summary>
        /// Analytics use the interaction id unchanged.
        /// </summary>
        public override string GetAnalyticsId()
        {
            return InteractionId;
        }
    }
}
