/*
 * Launches the RMG380 minigame in the shared RMGBook scene. It reuses the book interaction data
 * and instruction provider but feeds that provider the RMG380 introduction id.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.RMGBook;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG380
{
    public class RMG380InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG380Interaction";
        public override string InteractionScene => "RMGBook";
        public string InstructionId => MinigameInstructionHelper.RMG380_Introduction;

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<RMGBookInteractionData>(interactionId);
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
             container.BindInstance(this)
                   .WhenInjectedInto<RMGBookInstructionProvider>();
            // Both the launcher and the id string are bound only for RMGBookInstructionProvider,
            // so this string binding doesn't reach other classes that inject a string.
            container.BindInstance(InstructionId)
                   .WhenInjectedInto<RMGBookInstructionProvider>();
            container.Bind<BaseInstructionProvider>()
                   .To<RMGBookInstructionProvider>()
                   .AsSingle()
                   .NonLazy();
        }
    }
}
