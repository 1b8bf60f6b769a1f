/*
 * Wraps an optional instruction entry id; InstructionEntryId gives null when Reference is unset.
 */
using Sirenix.OdinInspector;

namespace MelvoRio.CantWaitToLearn.Interactions.BaseInteraction
{
    public class InstructionReference
    {
        public InstructionIdWrapper Reference { get; set; }
        public string InstructionEntryId => Reference?.EntryId;

        public class InstructionIdWrapper
        {
            public string EntryId { get; set; }
        }
    }
}
