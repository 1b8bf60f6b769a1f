/*
 * Declares a launcher for one interaction type. It starts an interaction by id, resolving an RSG
 * promise with its data, and unloads it through a second promise.
 */
using Cysharp.Threading.Tasks;
using RSG;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch;

namespace MelvoRio.CantWaitToLearn.Interactions.BaseInteraction
{
    public interface IInteractionLauncher
    {
        string InteractionType { get; }
        IPromise<BaseInteractionData> Launch(string interactionId, InteractionLaunchArgs launchArgs);
        IPromise Unload();
    }
}
