/*
 * Registers this minigame with the launcher framework. It sets the interaction type and scene
 * name, loads the typed config, and chooses the instruction provider bound into the scene.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000b
{
    public class MG1000bInteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG1000bInteraction";
        public override string InteractionScene => "MG1000b";

        /// <summary>
        /// Reads the config entry for interactionId as MG1000bInteractionData.
        /// </summary>
        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<MG1000bInteractionData>(interactionId);
        }

        /// <summary>
        /// Any request for a BaseInstructionProvider gets MG1000bInstructionProvider. That makes
        /// the controller's MathInstructionProvider check succeed.
        /// </summary>
        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>().To<MG1000bInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
