/*
 * Registers the number-input minigame: its type and scene name, how its data is looked up by
 * interaction id, and which instruction provider it binds.
 */
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    public class NumberInputLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType  => "NumberInput";
        public override string InteractionScene => "NumberInput";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<NumberInputData>(interactionId);
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            // The controller's Init sets instruction ids only when the bound provider is this
            // generic type.
            container.Bind<BaseInstructionProvider>().To<GenericInteractionInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
