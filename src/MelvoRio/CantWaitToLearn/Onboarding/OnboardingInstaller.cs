/*
 * Registers the onboarding scene's controllers and views with Zenject. Controllers each get a new
 * GameObject, while views are located in the existing hierarchy with inactive objects included, so
 * panels hidden at load still bind. Every binding here is NonLazy, so each one is resolved when
 * the container installs rather than on first injection.
 */
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Video;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class OnboardingInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<OnboardingView>().FromComponentInHierarchy(true).AsSingle().NonLazy();
            Container.Bind<OnboardingController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<CaregiverLockController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<VideoPlayerView>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            Container.Bind<AvatarSelectionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<AvatarSelectionView>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            Container.Bind<CaregiverLockView>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            // BindInterfacesAndSelfTo also registers the block view under each interface it
            // implements, so consumers can inject it by interface as well as by its own type.
            Container.BindInterfacesAndSelfTo<MelvoRio.CantWaitToLearn.Exercise.ExerciseInteractionBlockView>().FromComponentInHierarchy(true).AsSingle().NonLazy();

            Container.Bind<ProgrammeView>().FromComponentInHierarchy(true).AsSingle().NonLazy();

        }
    }
}
