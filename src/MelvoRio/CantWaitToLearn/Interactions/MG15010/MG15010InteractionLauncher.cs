/*
 * Describes how the MG15010 interaction is launched: its type and scene names, its configuration
 * loaded as MG15010InteractionData, and its instruction provider. The operator defaults to minus
 * and is bound only into the installer, which forwards it to the controller. Because the property
 * is virtual, a subclass can launch the same scene with another operator.
 */
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15010
{
    public class MG15010InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG15010Interaction";

        public override string InteractionScene => "MG15010";

        public virtual EquationOperator EquationOperator { get; } = EquationOperator.minus;

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<MG15010InteractionData>(interactionId);
        }

        protected override void DoExtraBindings(DiContainer container)
        {
            base.DoExtraBindings(container);

            container.BindInstance(EquationOperator).WhenInjectedInto<MG15010InteractionInstaller>();
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>().To<MG15010InstructionProvider>().AsSingle().NonLazy();
        }
    }
}
