/*
 * Wraps a single NeighborhoodConfig in a ScriptableObject so one neighborhood's content can be
 * authored as an asset.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [CreateAssetMenu(fileName = "NeighborhoodDemoContentConfig", menuName = "Streetwise/Overworld/Create Neighborhood Demo Content Config")]
    public class NeighborhoodDemoContentConfig : ScriptableObject
    {
        public NeighborhoodConfig neighborhoodConfig;
    }
}
