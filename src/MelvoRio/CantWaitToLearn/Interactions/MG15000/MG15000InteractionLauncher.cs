/*
 * Launches the MG15000 minigame: it names the interaction type and scene, loads the typed config
 * for an interaction id, and registers the operator and instruction provider with Zenject.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;
using MelvoRio.CantWaitToLearn.Helper;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    public class MG15000InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG15000Interaction";
        public override string InteractionScene => "MG15000";
        public virtual EquationOperator EquationOperator { get; } = EquationOperator.plus;

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<MG15000InteractionData>(interactionId);
        }

        protected override void DoExtraBindings(DiContainer container)
        {
            base.DoExtraBindings(container);
            // The operator is plus unless a subclass overrides it, and this binding supplies it
            // only to MG15000InteractionInstaller.
            container.BindInstance(EquationOperator).WhenInjectedInto<MG15000InteractionInstaller>();
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            // A single instance is created at binding time, not on first request.
            container.Bind<BaseInstructionProvider>().To<MG15000InstructionProvider>().AsSingle().NonLazy();
        }
    }
}
