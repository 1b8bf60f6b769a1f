/*
 * Registers the choose-context screen's controllers and views with Zenject. Each controller is
 * created on its own new GameObject when the container installs, and each view must already exist
 * in the scene hierarchy.
 */
using MelvoRio.CantWaitToLearn.Onboarding;
using Zenject;

namespace MelvoRio.CantWaitToLearn.ChooseContext
{
    public class ChooseContextInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<ChooseContextController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<ChooseContextView>().FromComponentInHierarchy().AsSingle();
            Container.Bind<CaregiverLockController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<CaregiverLockView>().FromComponentInHierarchy().AsSingle();
        }
    }
}
