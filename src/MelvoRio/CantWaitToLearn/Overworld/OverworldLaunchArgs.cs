/*
 * Tells the overworld which neighborhood and POI to open, what was newly unlocked or completed,
 * and whether the mission was interrupted. The lists start empty, not null.
 */
using System;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [Serializable]
    public class OverworldLaunchArgs
    {
        public string NeighborhoodId;
        public string PoiId;
        public List<string> NewlyUnlockedNeighborhoods = new List<string>();
        public List<string> NewlyUnlockedExercises = new List<string>();
        public List<string> NewlyCompletedExercises = new List<string>();
        public bool MissionWasInterrupted;
    }
}
