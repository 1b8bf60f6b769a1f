/*
 * Describes how the grid game is started and binds its extra dependencies. Subclasses choose the
 * equation operator and interaction type, and all of them share one scene.
 */
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    public class InARowInteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType { get { return "MG22000Interaction"; } }
        public override string InteractionScene { get { return "MG22000Series"; } }

        /// <summary>
        /// Has no setter; concrete launchers override this to choose the operator used for every
        /// grid cell.
        /// </summary>
        public virtual EquationOperator EquationOperator { get; }
        
        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<InARowInteractionData>(interactionId);
        }
        
        protected override void DoExtraBindings(DiContainer container)
        {
            base.DoExtraBindings(container);
            // The operator is bound only for InARowInteractionController, where it arrives as the
            // equationOperator field.
            container.BindInstance(EquationOperator).WhenInjectedInto<InARowInteractionController>();
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            // The launcher itself is made injectable only into MG22000SeriesInstructionProvider,
            // which is then served as the single BaseInstructionProvider.
            container.BindInstance(this).WhenInjectedInto<MG22000SeriesInstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<MG22000SeriesInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
