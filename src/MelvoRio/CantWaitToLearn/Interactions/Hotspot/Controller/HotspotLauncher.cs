/*
 * Launcher for the Hotspot interaction that names its type and scene, fetches HotspotData from the
 * config provider, and binds the generic instruction provider into the loaded scene.
 */
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Model;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Hotspot.Controller
{
    /// <summary>
    /// Launcher class to launch the Hotspot Interaction
    /// </summary>
    public class HotspotLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "Hotspot";
        public override string InteractionScene => "Hotspot";

        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<HotspotData>(interactionId);
        }

        /// <summary>
        /// This override lets the controller's cast to GenericInteractionInstructionProvider in
        /// Init succeed, so that provider receives the narrator instruction ids.
        /// </summary>
        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>()
                .To<GenericInteractionInstructionProvider>()
                .AsSingle()
                .NonLazy();
        }
    }
}
