/*
 * Abstract ScriptableObject asset that exposes an id and the interaction data it holds.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.BaseInteraction
{
    public abstract class BaseInteractionContentConfig : ScriptableObject
    {
        public abstract string Id { get; }
        public abstract BaseInteractionData InteractionData { get; }
    }
}
