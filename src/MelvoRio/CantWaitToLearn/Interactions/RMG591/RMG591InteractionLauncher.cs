/*
 * Identifies the RMG591 minigame by its interaction type and scene name, loads its typed config by
 * interaction id, and registers its instruction provider.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG591
{
    public class RMG591InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG591Interaction";

        public override string InteractionScene => "RMG591";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<RMG591InteractionData>(interactionId);
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            // This launcher can be injected only into RMG591InstructionProvider, which is then
            // bound as the single BaseInstructionProvider.
            container.BindInstance(this).WhenInjectedInto<RMG591InstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<RMG591InstructionProvider>().AsSingle().NonLazy();
        }
    }
}
