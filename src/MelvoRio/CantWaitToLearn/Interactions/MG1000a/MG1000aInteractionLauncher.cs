/*
 * Connects the counting interaction to the launcher. It names its scene and interaction type,
 * loads the round's data by id as MG1000aInteractionData, and binds its own instruction provider.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000a
{
  public class MG1000aInteractionLauncher : MinigameInteractionLauncher
  {
    public override string InteractionScene => "MG1000a";

    public override string InteractionType => "MG1000aInteraction";

    public override BaseInteractionData GetData(string interactionId)
    {
      return configProvider.GetInteractionConfig<MG1000aInteractionData>(interactionId);
    }

    protected override void BindInstructionProvider(DiContainer container)
    {
      container.Bind<BaseInstructionProvider>().To<MG1000aInstructionProvider>().AsSingle().NonLazy();
    }
  }
}
