/*
 * Reuses the generic non-target word typing launcher with TypeNonTargetWordInteractionData config,
 * adding only the type key "MG518Interaction" and its introduction instruction id.
 */
using MelvoRio.CantWaitToLearn.Interactions.TypingInteraction;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG518
{
    public class RMG518InteractionLauncher : NonTargetWordTypingInteractionLauncher<TypeNonTargetWordInteractionData>
    {
        public override string InteractionType => "MG518Interaction";
        public override string InstructionId => MinigameInstructionHelper.RMG518_Introduction;
    }
}
