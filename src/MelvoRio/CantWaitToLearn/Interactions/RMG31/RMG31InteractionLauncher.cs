/*
 * Names the RMG31 interaction type and scene, loads its typed configuration by interaction id, and
 * binds RMG31InstructionProvider as the single BaseInstructionProvider.
 */
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Localization;


namespace MelvoRio.CantWaitToLearn.Interactions.RMG31
{
    public class RMG31InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType { get => "MG31Interaction"; }
        public override string InteractionScene { get => "RMG31"; }

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<RMG31InteractionData>(interactionId);
        }
        
        protected override void BindInstructionProvider(DiContainer container)
        {
            // The launcher itself can be injected only into RMG31InstructionProvider and nowhere
            // else in the container.
            container.BindInstance(this).WhenInjectedInto<RMG31InstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<RMG31InstructionProvider>()
                .AsSingle().NonLazy();
        }
    }

}
