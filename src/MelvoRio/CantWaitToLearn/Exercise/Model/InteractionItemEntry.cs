/*
 * Serializable entry that pairs an interaction item id with an image reference.
 */
using System;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    [Serializable]
    public class InteractionItemEntry
    {
        public string InteractionItemId { get; set; }

        public ImageReference ImageReference { get; set; }
    }
}
