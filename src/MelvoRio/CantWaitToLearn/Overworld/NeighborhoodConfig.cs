/*
 * Serializable description of one neighborhood: its overworld zone and character, layout,
 * prerequisite neighborhoods, POIs, exercise locations, and ambient audio that defaults to
 * GenericAmbient. The lookups search ExerciseLocations and return the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [Serializable]
    public class NeighborhoodConfig
    {
        public string NeighborhoodId;
        public OverworldZoneReference OverworldZone;
        public CharacterProfile OverworldCharacter;
        public NeighborhoodLayoutReference LayoutType;
        
        public List<NeighborhoodReference> DependsOnNeighborhoods = new List<NeighborhoodReference>();
        
        public List<PoiConfig> Pois = new List<PoiConfig>();
        public List<ExerciseLocationConfig> ExerciseLocations = new List<ExerciseLocationConfig>();

        public AudioIds ambientAudioId = AudioIds.GenericAmbient;
        
        public ExerciseLocationConfig GetExerciseLocationForPoi(string poiId)
        {
            return ExerciseLocations.Find(l => poiId.IsEqualsIgnoreCase(l.AssignedPoiId));
        }
        
        public ExerciseLocationConfig GetExerciseLocationWithExercise(string exerciseId)
        {
            return ExerciseLocations.Find(l => exerciseId.IsEqualsIgnoreCase(l.AssignedExerciseId));
        }

        /// <summary>
        /// HasExercise compares with plain ordinal ==, while GetExerciseLocationWithExercise goes
        /// through IsEqualsIgnoreCase, so the two are not interchangeable.
        /// </summary>
        public bool HasExercise(string exerciseId) => ExerciseLocations.Any(l => l.AssignedExerciseId == exerciseId);

        /// <summary>
        /// Returns one entry per location in list order, including null for a location with no
        /// assigned exercise.
        /// </summary>
        public List<string> GetAllExerciseIds() => ExerciseLocations.Select(x => x.AssignedExerciseId).ToList();
    }
}
