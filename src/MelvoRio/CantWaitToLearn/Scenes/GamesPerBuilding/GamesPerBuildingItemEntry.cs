/*
 * Pairs an image id with the reference to its image and, once loaded, the cached Sprite.
 */
using MelvoRio.CantWaitToLearn.Content;
using System;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    [Serializable]
    public class GamesPerBuildingItemEntry
    {
        public string ImageItemId { get; set; }
        public ImageReference ImageReference { get; set; }
        public Sprite Sprite { get; set; }
    }
}
