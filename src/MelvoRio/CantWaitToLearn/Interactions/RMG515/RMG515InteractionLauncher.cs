/*
 * Reuses the generic non-target word typing launcher with TypeNonTargetWordInteractionData config,
 * adding only the type key "MG515Interaction" and its introduction instruction id.
 */
using MelvoRio.CantWaitToLearn.Interactions.TypingInteraction;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG515
{
    public class RMG515InteractionLauncher : NonTargetWordTypingInteractionLauncher<TypeNonTargetWordInteractionData>
    {
        public override string InteractionType => "MG515Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG515_Introduction;
    }
}
