/*
 * Serializable record of where a player was placed and the Guids of placements already processed.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Classroom;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    [Serializable]
    public class PlacementInfo
    {
        public PlacementLocation PlacedAt { get; set; }
        public List<Guid> ProcessedPlacementGuids { get; set; } = new List<Guid>();
    }
}
