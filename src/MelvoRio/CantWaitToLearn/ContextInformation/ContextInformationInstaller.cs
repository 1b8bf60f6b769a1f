/*
 * Zenject installer for context information and the caregiver lock. Each controller is created as
 * a new component on its own new GameObject, each view is taken from a component already in the
 * scene hierarchy (inactive ones included), and every binding is single and non-lazy.
 */
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Onboarding;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ContextInformation
{
    public class ContextInformationInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<ContextInformationController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<ContextInformationView>().FromComponentInHierarchy(includeInactive: true).AsSingle().NonLazy();

            // BindInterfacesAndSelfTo lets this view be injected through its interfaces as well as
            // its own type.
            Container.BindInterfacesAndSelfTo<ExerciseInteractionBlockView>().FromComponentInHierarchy(includeInactive: true).AsSingle().NonLazy();

            Container.Bind<CaregiverLockController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<CaregiverLockView>().FromComponentInHierarchy(includeInactive: true).AsSingle().NonLazy();
        }
    }
}
