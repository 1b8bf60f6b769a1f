/*
 * Launches a video interaction by loading its scene with the config read for the id, and unloads
 * that same scene. The data counts one correct answer and reports the video hash for analytics.
 */
using System;
using Cysharp.Threading.Tasks;
using ModestTree;
using RSG;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction
{
    public class WatchVideoInteractionLauncher : BaseInteractionLauncher
    {
        public const string InteractionTypeDescriptor = "WatchVideoInteraction";
        /// <summary>
        /// Shared by Launch and Unload, so the scene that is unloaded is the one that was loaded.
        /// </summary>
        public const string InteractionScene = "WatchVideoInteraction";

        public override string InteractionType => InteractionTypeDescriptor;

        public override IPromise<BaseInteractionData> Launch(string interactionId, InteractionLaunchArgs launchArgs)
        {
            var data = configProvider.GetInteractionConfig<WatchVideoInteractionData>(interactionId);
            
            return LoadInteraction(InteractionScene, data, launchArgs);
        }

        public override IPromise Unload()
        {
            return UnloadInteraction(InteractionScene);
        }
    }

    [Serializable]
    public class WatchVideoInteractionData : BaseInteractionData
    {
        public VideoReference video;
        public bool isPracticeVideo;

        public override int CountCorrectAnswers()
        {
            return 1;
        }

        public override string GetAnalyticsId()
        {
            // Null when no video is set.
            return video?.hash;
        }
    }
}
