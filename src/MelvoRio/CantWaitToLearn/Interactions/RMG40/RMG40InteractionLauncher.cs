/*
 * Describes the RMG40 minigame to the launcher framework through its type and scene names. It
 * loads that minigame's config as WordImageMatchInteractionData and binds
 * RMG40InstructionProvider. This launcher instance can be injected only into that provider.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG40
{
	public class RMG40InteractionLauncher : MinigameInteractionLauncher
	{
		public override string InteractionType => "MG40Interaction";
		public override string InteractionScene => "RMG40";

		public override BaseInteractionData GetData(string interactionId)
		{
			return configProvider.GetInteractionConfig<WordImageMatchInteractionData>(interactionId);
		}
		
		protected override void BindInstructionProvider(DiContainer container)
		{
			container.BindInstance(this).WhenInjectedInto<RMG40InstructionProvider>();			
			container.Bind<BaseInstructionProvider>().To<RMG40InstructionProvider>().AsSingle().NonLazy();
		}
	}
}
