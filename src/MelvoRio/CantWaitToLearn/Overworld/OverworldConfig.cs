/*
 * Serializable top-level overworld data holding neighborhood references and full neighborhood
 * configs; both lookups match NeighborhoodId with ordinal ==, and GetNeighborhoodConfig returns
 * the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [Serializable]
    public class OverworldConfig
    {
        public List<NeighborhoodReference> NeighborhoodReferences { get; set; } = new List<NeighborhoodReference>();
        public List<NeighborhoodConfig> Neighborhoods { get; set; } = new List<NeighborhoodConfig>();

        public NeighborhoodConfig GetNeighborhoodConfig(string id)
        {
            return Neighborhoods.Find(n => n.NeighborhoodId == id);
        }

        public bool HasNeighborhood(string id) => Neighborhoods.Any(n => n.NeighborhoodId == id);
    }
}
