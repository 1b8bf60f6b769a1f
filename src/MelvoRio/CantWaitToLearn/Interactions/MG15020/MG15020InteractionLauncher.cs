/*
 * Entry point for this minigame: it names the interaction type and scene, loads typed data by
 * interaction id and picks the operator. The operator defaults to multiply and is virtual, so a
 * subclass can change it. It reaches the controller in two hops: it is bound here into the
 * installer, which rebinds it into the controller.
 */
using Zenject;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15020
{
    public class MG15020InteractionLauncher : MinigameInteractionLauncher
    {
        public virtual EquationOperator EquationOperator { get; } = EquationOperator.multiply;

        public override string InteractionType => "MG15020Interaction";
        public override string InteractionScene => $"MG15020";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<MG15020InteractionData>(interactionId);
        }

        protected override void DoExtraBindings(DiContainer container)
        {
            base.DoExtraBindings(container);
            container.BindInstance(EquationOperator).WhenInjectedInto<MG15020InteractionInstaller>();
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>().To<MG15020InstructionProvider>().AsSingle().NonLazy();
        }
    }
}
