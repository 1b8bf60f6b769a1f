/*
 * Identifies the RMG35 minigame by its interaction type and scene name, loads its config as
 * RMG35InteractionData, and sets up RMG35InstructionProvider as the instruction provider.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG35
{
    public class RMG35InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG35Interaction";
        public override string InteractionScene => "RMG35";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<RMG35InteractionData>(interactionId);
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            // The launcher instance is offered only to RMG35InstructionProvider, so other
            // injections of this type are unaffected.
            container.BindInstance(this)
                  .WhenInjectedInto<RMG35InstructionProvider>();

            container.Bind<BaseInstructionProvider>()
                   .To<RMG35InstructionProvider>()
                   .AsSingle()
                   .NonLazy();
        }
    }
}
