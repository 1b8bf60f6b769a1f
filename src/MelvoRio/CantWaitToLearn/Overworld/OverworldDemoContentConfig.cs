/*
 * Gathers NeighborhoodDemoContentConfig assets into one ScriptableObject list, so demo content for
 * the whole overworld is one asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [CreateAssetMenu(fileName = "OverworldConfig", menuName = "Streetwise/Overworld/Create Overworld Demo Content Config")]
    public class OverworldDemoContentConfig : ScriptableObject
    {
        public List<NeighborhoodDemoContentConfig> neighborhoods;
    }
}
