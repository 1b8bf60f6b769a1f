/*
 * Launches and unloads the sample interaction under the type name SampleInteraction.
 */
using RSG;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;

namespace MelvoRio.CantWaitToLearn.Interactions.SampleInteraction
{
    public class SampleInteractionLauncher : BaseInteractionLauncher
    {
        public override string InteractionType => "SampleInteraction";

        /// <summary>
        /// Reads the config for interactionId as SampleInteractionData and hands it, with the
        /// launch args, to the shared loader, returning its promise.
        /// </summary>
        public override IPromise<BaseInteractionData> Launch(string interactionId, InteractionLaunchArgs launchArgs)
        {
            SampleInteractionData sampleInteractionData = configProvider.GetInteractionConfig<SampleInteractionData>(interactionId);
            return LoadInteraction(InteractionType, sampleInteractionData, launchArgs);
        }

        /// <summary>
        /// Unloads by the same type name that Launch uses.
        /// </summary>
        public override IPromise Unload()
        {
            return UnloadInteraction(InteractionType);
        }
    }
}
