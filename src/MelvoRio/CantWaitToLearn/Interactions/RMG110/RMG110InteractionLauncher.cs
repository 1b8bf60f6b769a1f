/*
 * Launches the RMG110 minigame in the shared RMGBook scene. It reads RMGBookInteractionData for
 * the given id and registers RMGBookInstructionProvider as the BaseInstructionProvider. That
 * provider gets this launcher and the RMG110 introduction id through conditional bindings.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.RMGBook;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG110
{
    public class RMG110InteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType { get { return "MG110Interaction"; } }
        public override string InteractionScene { get { return "RMGBook"; } }
        public string InstructionId { get { return MinigameInstructionHelper.RMG110_Introduction; } }

        public override BaseInteractionData GetData(string interactionId)
        {
            return this.configProvider.GetInteractionConfig<RMGBookInteractionData>(interactionId);
        }

        protected override void BindInstructionProvider(DiContainer container)
        {
            // Both instance bindings are limited to RMGBookInstructionProvider, so the bare string
            // id is offered only to that provider's injections.
            container.BindInstance(this).WhenInjectedInto<RMGBookInstructionProvider>();
            container.BindInstance(this.InstructionId).WhenInjectedInto<RMGBookInstructionProvider>();
            container.Bind<BaseInstructionProvider>().To<RMGBookInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
