/*
 * Base for launchers that run an interaction in its own scene. Launch records the id, asks the
 * subclass for that interaction's data, and passes the scene, data, launch arguments and bindings
 * hook to LoadInteraction; Unload unloads the same scene.
 */
using RSG;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions
{
    public abstract class MinigameInteractionLauncher : BaseInteractionLauncher
    {
        public abstract string InteractionScene { get; }
        public string InteractionId { get; private set; }

        public abstract BaseInteractionData GetData(string interactionId);

        public override IPromise<BaseInteractionData> Launch(string interactionId, InteractionLaunchArgs launchArgs)
        {
            InteractionId = interactionId;

            return LoadInteraction(InteractionScene, GetData(interactionId), launchArgs, DoExtraBindings);
        }
        
        /// <summary>
        /// Empty by default; subclasses override it to add bindings to the container they are
        /// given.
        /// </summary>
        protected virtual void DoExtraBindings(DiContainer container)
        {

        }

        public override IPromise Unload()
        {
            return UnloadInteraction(InteractionScene);
        }
    }
}
