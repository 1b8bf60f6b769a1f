/*
 * Launches the RMG460 interaction. It names its interaction type and scene, loads
 * RMG460InteractionData from configProvider by id, and registers extra bindings in the
 * interaction's container.
 */
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class RMG460InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG460Interaction";
        public override string InteractionScene => "RMG460";
        /// <summary>
        /// This get-only property has no initializer, so it yields the enum's default unless a
        /// subclass overrides it.
        /// </summary>
        public virtual EquationOperator EquationOperator { get; }

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<RMG460InteractionData>(interactionId);
        }

        protected override void DoExtraBindings(DiContainer container)
        {
            base.DoExtraBindings(container);

            // The operator is bound only for injection into RMG460InteractionInstaller.
            container.BindInstance(EquationOperator).WhenInjectedInto<RMG460InteractionInstaller>();
        }
        
        protected override void BindInstructionProvider(DiContainer container)
        {
            // The launcher itself is injectable only into RMG460InstructionProvider, and that
            // provider is bound as the single BaseInstructionProvider, created at install.
            container.BindInstance(this).WhenInjectedInto<RMG460InstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<RMG460InstructionProvider>().AsSingle().NonLazy();
        }
        
    }
}
