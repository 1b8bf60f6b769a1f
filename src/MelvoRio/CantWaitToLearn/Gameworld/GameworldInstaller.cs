/*
 * Registers the gameworld scene's controllers, views and providers with Zenject. Most views are
 * found among the scene's objects, including inactive ones, while several controllers are created
 * on new GameObjects. NonLazy bindings are built when the container is set up rather than on first
 * injection.
 */
using UnityEngine;
using Zenject;
using MelvoRio.CantWaitToLearn.Programme;
using MelvoRio.CantWaitToLearn.User;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class GameworldInstaller : MonoInstaller
    {
        public UpgradeButtonGiftPulse minor;
        public UpgradeButtonGiftPulse major;

        public override void InstallBindings()
        {
            // FromComponentInHierarchy(true) also searches inactive objects, so views that are
            // hidden at start can still be injected.
            Container.Bind<GameworldController>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            Container.Bind<GameworldView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            // Onboarding caregiver lock popup
            Container.Bind<Onboarding.CaregiverLockController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<Onboarding.CaregiverLockView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            // (Re-) Introduced a page swiper interface for the onboarding pages
            Container.Bind<IPageSwiper>().FromComponentInHierarchy(true).AsSingle();

            Container.Bind<VirtualTeacherOnboardingView>().FromComponentInHierarchy(true).AsSingle();

            Container.Bind<MinorUpgradeController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<MinorUpgradeOptionsView>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            Container.Bind<RewardShowcaseView>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            Container.Bind<IGamesPerBuildingProvider>().To<GamesPerBuildingConfigProvider>().AsSingle();

            // Binds the view under each interface it implements as well as under its own type.
            Container.BindInterfacesAndSelfTo<ExerciseInteractionBlockView>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            Container.Bind<BackButton>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            // These two Inspector-assigned instances are injected only where the matching Id is
            // requested.
            Container.BindInstance(minor).WithId("MinorUpgradeButton");
            Container.BindInstance(major).WithId("MajorUpgradeButton");
            
            
            // Persistence
            Container.Bind<GameworldData>().AsSingle();
            
            // Created on its own new GameObject rather than found in the scene.
            Container.Bind<CardRewardController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<CardRewardView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
        }
    }
}
