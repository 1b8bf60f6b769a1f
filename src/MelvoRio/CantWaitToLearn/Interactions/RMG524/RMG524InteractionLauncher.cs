/*
 * Reuses the generic non-target word typing launcher with TypeNonTargetWordInteractionData config,
 * adding only the type key "MG524Interaction" and its introduction instruction id.
 */
using MelvoRio.CantWaitToLearn.Interactions.TypingInteraction;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG524
{
    public class RMG524InteractionLauncher : NonTargetWordTypingInteractionLauncher<TypeNonTargetWordInteractionData>
    {
        public override string InteractionType => "MG524Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG524_Introduction;
    }
}
