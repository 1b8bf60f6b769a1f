/*
 * Describes how the counting exercise is started: the scene to load, the interaction type, how its
 * config is read by id as MG16000InteractionData, and which instruction provider the container
 * serves as BaseInstructionProvider.
 */
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG16000
{
    public class MG16000InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionScene { get { return "MG16000"; } }
        public override string InteractionType { get { return "MG16000Interaction"; } }
        
        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<MG16000InteractionData>(interactionId);
        }
        
        protected override void BindInstructionProvider(DiContainer container)
        {
            // Bound as a single non-lazy instance, so the provider is created when bindings are
            // installed.
            container.Bind<BaseInstructionProvider>().To<MG16000InstructionProvider>().AsSingle().NonLazy();
        }
    }
}
