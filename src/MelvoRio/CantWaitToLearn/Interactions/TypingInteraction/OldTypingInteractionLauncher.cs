/*
 * Base for typing launchers: they open the typing scene and leave data creation to subclasses. The
 * launcher and InstructionId are bound only for injection into
 * TypingInteractionInstructionProvider, which is then bound as the single instruction provider.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.TypingInteraction
{
    public abstract class OldTypingInteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionScene => "RMGTypingInteraction";
        /// <summary>
        /// Injected as instructionEntryId into the instruction provider.
        /// </summary>
        public abstract string InstructionId { get; }
        
        
        public override BaseInteractionData GetData(string interactionId)
        {
            return CreateTypingInteractionData(interactionId);
        }

        protected abstract TypingInteractionData CreateTypingInteractionData(string interactionId);

        protected override void BindInstructionProvider(DiContainer container)
        {
            container.BindInstance(this).WhenInjectedInto<TypingInteractionInstructionProvider>();
            container.BindInstance(InstructionId).WhenInjectedInto<TypingInteractionInstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<TypingInteractionInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
