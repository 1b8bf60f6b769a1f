/*
 * Defines the launchers for the equation minigames, which share one scene, data type, installer
 * and instruction provider. Each subclass sets only its interaction type and the EquationOperator
 * it returns. DoExtraBindings hands that operator to the installer. BindInstructionProvider hands
 * the launcher itself to the provider, which picks an introduction from it.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;

namespace MelvoRio.CantWaitToLearn.Interactions.MG11000
{
    public class EquationsInteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG11000Interaction";
        public override string InteractionScene => "MG11000Series";

        /// <summary>
        /// The base getter has no body, so it returns the enum's default value. Each subclass below
        /// overrides it with a fixed operator.
        /// </summary>
        public virtual EquationOperator EquationOperator { get; }

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<EquationsInteractionData>(interactionId);
        }

        protected override void DoExtraBindings(DiContainer container)
        {
            base.DoExtraBindings(container);
            // Restricted to EquationsInteractionInstaller; the installer forwards the value to the
            // controller.
            container.BindInstance(EquationOperator).WhenInjectedInto<EquationsInteractionInstaller>();
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            // Binds this launcher instance so the provider's type switch sees the concrete
            // subclass.
            container.BindInstance(this).WhenInjectedInto<EquationsInteractionInstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<EquationsInteractionInstructionProvider>().AsSingle().NonLazy();
        }
    }

    public class MG11000InteractionLauncher : EquationsInteractionLauncher
    {
        public override string InteractionType => "MG11000Interaction";
        /// <summary>
        /// InteractionType here repeats the base value. Only the operator makes this subclass
        /// differ.
        /// </summary>
        public override EquationOperator EquationOperator => EquationOperator.plus;
    }

    public class MG11010InteractionLauncher : EquationsInteractionLauncher
    {
        public override string InteractionType => "MG11010Interaction";
        public override EquationOperator EquationOperator => EquationOperator.minus;
    }

    public class MG11040InteractionLauncher : EquationsInteractionLauncher
    {
        public override string InteractionType => "MG11040Interaction";
        public override EquationOperator EquationOperator => EquationOperator.multiply;
    }

    public class MG11050InteractionLauncher : EquationsInteractionLauncher
    {
        public override string InteractionType => "MG11050Interaction";
        public override EquationOperator EquationOperator => EquationOperator.divide;
    }
}
