/*
 * Binds the classroom onboarding pieces in Zenject as single instances created at install time.
 * Views are taken from components already in the scene hierarchy. Controllers are added as new
 * components on new GameObjects, so their Start methods run.
 */
using MelvoRio.CantWaitToLearn.Exercise;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class ClassroomOnboardingInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<ClassroomOnboardingView>().FromComponentInHierarchy().AsSingle().NonLazy();
            Container.Bind<ClassroomOnboardingController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.Bind<AvatarSelectionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<AvatarSelectionView>().FromComponentInHierarchy().AsSingle().NonLazy();
            
            Container.Bind<CaregiverLockController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<CaregiverLockView>().FromComponentInHierarchy().AsSingle().NonLazy();
            
            // Also binds every interface of ExerciseInteractionBlockView to that same scene
            // instance.
            Container.BindInterfacesAndSelfTo<ExerciseInteractionBlockView>().FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}
