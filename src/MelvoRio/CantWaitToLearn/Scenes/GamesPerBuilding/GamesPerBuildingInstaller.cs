/*
 * Sets up the GamesPerBuilding scene container. The controller is a single instance bound with its
 * interfaces, so Zenject drives Initialize and Dispose, and the config provider maps to its
 * concrete class. The swiper, views and showcases are taken from components already in the scene
 * hierarchy.
 */
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.Rewards;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    using Zenject;

    public class GamesPerBuildingInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<GamesPerBuildingController>().AsSingle();
            Container.Bind<IPageSwiper>().FromComponentInHierarchy().AsSingle();
            Container.Bind<IGamesPerBuildingView>().FromComponentInHierarchy().AsSingle();
            Container.BindInterfacesAndSelfTo<RewardsCollectionsSystemView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<RewardShowcaseView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<IGamesPerBuildingProvider>().To<GamesPerBuildingConfigProvider>().AsSingle();
            Container.Bind<VirtualTeacherOnboardingView>().FromComponentInHierarchy().AsSingle();
            // NonLazy resolves the interaction blocker when the container starts, not on first
            // request.
            Container.BindInterfacesAndSelfTo<ExerciseInteractionBlockView>().FromComponentInHierarchy().AsSingle()
                .NonLazy();
        }
    }
}
