/*
 * Registers the exercise type under the name DragAndDrop, which is also the name of the scene it
 * loads, and reads its data by interaction id.
 */
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public class DragAndDropLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "DragAndDrop";
        public override string InteractionScene => "DragAndDrop";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<DragAndDropData>(interactionId);
        }

        /// <summary>
        /// The controller's Init sets narrator instructions only on this generic provider type, so
        /// binding a different provider would skip that step.
        /// </summary>
        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>().To<GenericInteractionInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
