/*
 * Builds a neighborhood's layout view from its config, creating every view through the DI
 * container so its injections are filled. It instantiates the layout prefab and places a POI view
 * on each POI's assigned plot. Then, for each exercise location, it creates a situation view and a
 * status card, sets both from the saved score and attaches them to the location's POI. A missing
 * POI or situation prefab is logged and only that entry is skipped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Score;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class NeighborhoodLayoutFactory : PlaceholderFactory<NeighborhoodConfig, NeighborhoodLayoutView>
    {
        [Inject] protected DiContainer diContainer;
        [Inject] protected OverworldAssetProvider assetProvider;
        [Inject] protected ExerciseConfigProvider exerciseConfigProvider;
        [Inject] protected IScoreService scoreService;

        public override NeighborhoodLayoutView Create(NeighborhoodConfig config)
        {
            var layoutPrefab = assetProvider.GetLayoutPrefab(config.LayoutType.LayoutId);
            var mapView = diContainer.InstantiatePrefabForComponent<NeighborhoodLayoutView>(layoutPrefab.gameObject);
            mapView.Initialize();

            foreach (var poiConfig in config.Pois)
            {
                var poiPrefab = assetProvider.GetPoiPrefab(poiConfig.PoiType.PoiType);
                if (poiPrefab == null)
                {
                    LogError($"Could not find POI prefab with type '{poiConfig.PoiType.PoiType}'");
                    // Skips only this POI; exercise locations assigned to it are still processed
                    // below.
                    continue;
                }

                var poiView = diContainer.InstantiatePrefabForComponent<PoiView>(poiPrefab.gameObject);
                poiView.Initialize(poiConfig.PoiId);
                mapView.AddPoiToPlot(poiView, poiConfig.AssignedPlotId);
            }

            foreach (var exerciseLocation in config.ExerciseLocations)
            {
                var exerciseId = exerciseLocation.AssignedExerciseId;
                var exerciseConfig = exerciseConfigProvider.GetExerciseConfig(exerciseId);

                var situationPrefab = assetProvider.GetSituationPrefab(exerciseConfig.CharacterId);
                if (situationPrefab == null)
                {
                    LogError($"Could not find Situation prefab for character '{exerciseConfig.CharacterId}' in exercise '{exerciseConfig.Id}' " +
                             $"assigned to '{exerciseLocation.AssignedPoiId}'");
                    continue;
                }

                var situationView = diContainer.InstantiatePrefabForComponent<SituationView>(situationPrefab.gameObject);

                var calloutPrefab = assetProvider.GetExerciseStatePrefab();
                var exerciseStateView = diContainer.InstantiatePrefabForComponent<ExerciseStateView>(calloutPrefab.gameObject);
                // The card takes its portraits from the situation view just created and its badge
                // from the asset provider, keyed by exercise id.
                exerciseStateView.Initialize(situationView.PortraitInfected, situationView.PortraitCleared, assetProvider.GetBadgeSprite(exerciseId), exerciseConfig.ExerciseType);

                int starsScored = scoreService.GetStarsWonInExercise(exerciseId);
                bool isCompleted = scoreService.IsExerciseCompleted(exerciseId);
                bool isUnlocked = scoreService.IsExerciseUnlocked(exerciseId);
                // For example, 2 stars, not completed and unlocked gives an active card with two
                // filled stars and the infected portrait.
                exerciseStateView.SetState(isUnlocked, starsScored, isCompleted);

                situationView.Initialize(exerciseConfig.ExerciseType);
                situationView.SetState(isUnlocked, isCompleted, false);
                var activeArea = exerciseLocation.AreaRadius;
                mapView.AddExerciseToPoi(exerciseLocation.AssignedPoiId, situationView, exerciseStateView, isCompleted, activeArea);
            }
            
            return mapView;
        }

        protected void LogError(string message)
        {
            Debug.LogError("[" + GetType().Name + "] " + message);
        }

        protected int GetExerciseScore(string exerciseId)
        {
            int starsScored = scoreService.GetStarsWonInExercise(exerciseId);
            return starsScored;
        }
    }
}
