/*
 * Forwards each overworld asset lookup to one of three injected configs. Neighborhood assets
 * supply layouts, POIs, situations and the status card, badge assets supply exercise badges, and
 * map assets supply per-character map data. The installer binds these configs only for this class,
 * so other code reaches them through it.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class OverworldAssetProvider
    {
        [Inject] protected NeighborhoodAssetsConfig assetsConfig;
        [Inject] protected BadgesAssetsConfig badgesAssetsConfig;
        [Inject] protected OverworldMapAssetsConfig overworldMapAssetsConfig;

        public NeighborhoodLayoutView GetLayoutPrefab(string layoutType)
        {
            return assetsConfig.GetLayoutPrefab(layoutType);
        }

        public PoiView GetPoiPrefab(string poiType)
        {
            return assetsConfig.GetPoiPrefab(poiType);
        }

        public SituationView GetSituationPrefab(string characterId)
        {
            return assetsConfig.GetSituationPrefab(characterId);
        }

        public ExerciseStateView GetExerciseStatePrefab()
        {
            return assetsConfig.GetCalloutPrefab();
        }

        public Sprite GetBadgeSprite(string exerciseId)
        {
            return badgesAssetsConfig.GetBadgeSprite(exerciseId);
        }

        public OverworldMapAssetsConfig.OverworldMapAssets GetCharacterMapAssets(string characterId)
        {
            return overworldMapAssetsConfig.GetCharacterMapAssets(characterId);
        }
    }
}
