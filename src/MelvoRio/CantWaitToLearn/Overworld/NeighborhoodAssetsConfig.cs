/*
 * Holds the prefabs used to build neighborhood views: layouts, POIs, situations and one exercise
 * callout. Each lookup returns the first list entry whose type or character id matches through
 * IsEqualsIgnoreCase, or null when none matches.
 */
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [CreateAssetMenu(fileName = "OverworldAssetsConfig", menuName = "Streetwise/Create Neighborhood Assets Config")]
    public class NeighborhoodAssetsConfig : ScriptableObject
    {
        [SerializeField] protected List<NeighborhoodLayoutView> layouts;
        [SerializeField] protected List<PoiView> pois;
        [SerializeField] protected List<SituationView> situations;
        [SerializeField] protected ExerciseStateView exerciseCallout;

        /// <summary>
        /// These properties hand out the serialized lists themselves, so a caller that changes a
        /// list changes the asset's data.
        /// </summary>
        public List<NeighborhoodLayoutView> Layouts => layouts;
        public List<PoiView> Pois => pois;

        public List<SituationView> Situations => situations;

        public NeighborhoodLayoutView GetLayoutPrefab(string layoutType) =>
            layouts.Find(l => l.LayoutType.IsEqualsIgnoreCase(layoutType));

        public PoiView GetPoiPrefab(string poiType) => pois.Find(p => p.PoiType.IsEqualsIgnoreCase(poiType));

        public SituationView GetSituationPrefab(string characterId) => situations.Find(l => l.CharacterId.IsEqualsIgnoreCase(characterId));

        public ExerciseStateView GetCalloutPrefab() => exerciseCallout;
    }
}
