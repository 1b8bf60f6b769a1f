/*
 * Registers this minigame with the launcher framework. It sets the interaction type and scene
 * name, loads the typed config, and binds the instruction provider used in the scene.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;

namespace MelvoRio.CantWaitToLearn.Interactions.MG1000c
{
    public class MG1000cInteractionLauncher : MinigameInteractionLauncher
    {
        public override string InteractionType => "MG1000cInteraction";
        public override string InteractionScene => "MG1000c";

        /// <summary>
        /// Reads the config entry for interactionId as MG1000cInteractionData.
        /// </summary>
        public override BaseInteractionData GetData(string interactionId)
        {
            return configProvider.GetInteractionConfig<MG1000cInteractionData>(interactionId);
        }

        /// <summary>
        /// Requests for BaseInstructionProvider receive the MG1000c provider, which voices the
        /// target number.
        /// </summary>
        protected override void BindInstructionProvider(DiContainer container)
        {
            container.Bind<BaseInstructionProvider>().To<MG1000cInstructionProvider>().AsSingle().NonLazy();
        }
    }
}
