/*
 * Entry point for this minigame: it names the interaction type and scene, loads typed data by
 * interaction id and picks the operator. The operator defaults to multiply and is virtual, so a
 * subclass can change it; it is bound here only for injection into the installer. The instruction
 * provider is bound as a single instance of the base provider type.
 */
using Zenject;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15030
{
    public class MG15030InteractionLauncher : MinigameInteractionLauncher
    {
        public virtual EquationOperator EquationOperator { get; } = EquationOperator.multiply;

        public override string InteractionType => "MG15030Interaction";
        public override string InteractionScene => $"MG15030";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<MG15030InteractionData>(interactionId);
        }

        protected override void DoExtraBindings(DiContainer container)
        {
            base.DoExtraBindings(container);
            container.BindInstance(EquationOperator).WhenInjectedInto<MG15030InteractionInstaller>();
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>().To<MG15030InstructionProvider>().AsSingle().NonLazy();
        }
    }
}
