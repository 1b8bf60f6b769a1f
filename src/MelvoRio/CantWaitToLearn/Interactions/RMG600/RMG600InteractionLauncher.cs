/*
 * Identifies the RMG600 minigame by its interaction type and scene name, loads its typed config by
 * interaction id, and registers its instruction provider.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG600
{
    public class RMG600InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG600Interaction";

        public override string InteractionScene => "RMG600";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<RMG600InteractionData>(interactionId);
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            // This launcher can be injected only into RMG600InstructionProvider, which is then
            // bound as the single BaseInstructionProvider.
            container.BindInstance(this).WhenInjectedInto<RMG600InstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<RMG600InstructionProvider>().AsSingle().NonLazy();
        }
    }
}
