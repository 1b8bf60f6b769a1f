/*
 * Describes the RMG440 minigame to the launcher framework through its type and scene names. It
 * loads that minigame's config as RMG440InteractionData and binds RMG440InstructionProvider. This
 * launcher instance can be injected only into that provider.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG440
{
	public class RMG440InteractionLauncher : MinigameInteractionLauncher
	{
		public override string InteractionType => "MG440Interaction";
		public override string InteractionScene => "RMG440";

		public override BaseInteractionData GetData(string interactionId)
		{
			return configProvider.GetInteractionConfig<RMG440InteractionData>(interactionId);
		}
		
		protected override void BindInstructionProvider(DiContainer container)
		{
			container.BindInstance(this).WhenInjectedInto<RMG440InstructionProvider>();			
			container.Bind<BaseInstructionProvider>().To<RMG440InstructionProvider>().AsSingle().NonLazy();
		}
	}
}
