/*
 * Registers the overworld scene's dependencies with Zenject. Navigation state, asset provider and
 * layout factory are single shared instances. Each of the three controllers is created on its own
 * new GameObject at install time because of NonLazy, so its Start runs without anything requesting
 * it. Views come from components already in the scene, and the serialized asset configs are
 * visible only to OverworldAssetProvider.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class OverworldInstaller : MonoInstaller
    {
        [SerializeField] protected NeighborhoodAssetsConfig neighborhoodAssetsConfig;
        [SerializeField] protected BadgesAssetsConfig badgesAssetsConfig;
        [SerializeField] protected OverworldMapAssetsConfig overworldMapAssetsConfig;
        
        /// <summary>
        /// This is optional, so resolution does not fail when no launch arguments are provided; the
        /// field then stays null.
        /// </summary>
        [InjectOptional] protected OverworldLaunchArgs launchArgs;

        public override void InstallBindings()
        {
            Container.Bind<OverworldNavigationState>()
                .AsSingle();

            Container.BindInstance(launchArgs)
                .WhenInjectedInto<MapNavigationController>();

            Container.Bind<OverworldAssetProvider>()
                .AsSingle();

            Container.Bind<MapNavigationController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            Container.Bind<OverworldMapController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            Container.Bind<NeighborhoodController>()
                .FromNewComponentOnNewGameObject()
                .AsSingle()
                .NonLazy();

            Container.BindInstance(neighborhoodAssetsConfig)
                .WhenInjectedInto<OverworldAssetProvider>();

            Container.BindInstance(badgesAssetsConfig)
                .WhenInjectedInto<OverworldAssetProvider>();

            Container.BindInstance(overworldMapAssetsConfig)
                .WhenInjectedInto<OverworldAssetProvider>();

            Container.Bind<OverworldMapView>()
                .FromComponentInHierarchy()
                .AsSingle();

            Container.Bind<NeighborhoodView>()
                .FromComponentInHierarchy()
                .AsSingle();

            // Billboards get the neighborhood camera's transform and status cards get the UI world
            // camera, both read from NeighborhoodView when resolved.
            Container.Bind<Transform>()
                .FromResolveGetter<NeighborhoodView>(view => view.NeigborhoodCamera.transform)
                .WhenInjectedInto<BillboardBehaviour>();

            Container.Bind<Camera>()
                .FromResolveGetter<NeighborhoodView>(view => view.UiWorldCamera)
                .WhenInjectedInto<ExerciseStateView>();

            Container.BindFactory<NeighborhoodConfig, NeighborhoodLayoutView, NeighborhoodLayoutFactory>()
                .AsSingle();
            
        }
    }
}
