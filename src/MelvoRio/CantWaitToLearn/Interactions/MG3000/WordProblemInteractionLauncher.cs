/*
 * Launches the MG3000 word-problem scene, loads its WordProblemInteractionData config and sets up
 * injection. It supplies the equation operator to the installer, and this launcher plus
 * WordProblemInstructionProvider as the instruction provider.
 */
using Zenject;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    public class WordProblemInteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG3000Interaction";
        public override string InteractionScene => "MG3000Series";
        /// <summary>
        /// Not set here, so it keeps the enum's default value; subclasses such as
        /// MG3020InteractionLauncher override it.
        /// </summary>
        public virtual EquationOperator EquationOperator { get; }

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<WordProblemInteractionData>(interactionId);
        }

        protected override void DoExtraBindings(DiContainer container)
        {
            base.DoExtraBindings(container);

            // Only WordProblemInteractionInstaller receives this operator binding.
            container.BindInstance<EquationOperator>(EquationOperator).WhenInjectedInto<WordProblemInteractionInstaller>();
        }
        
        protected override void BindInstructionProvider(DiContainer container)
        {
            // The provider receives this launcher so that its runtime type selects the instruction
            // sequence. The provider itself is bound as a non-lazy singleton.
            container.BindInstance<WordProblemInteractionLauncher>(this).WhenInjectedInto<WordProblemInstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<WordProblemInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
