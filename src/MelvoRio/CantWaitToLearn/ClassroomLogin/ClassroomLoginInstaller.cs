/*
 * Binds the classroom login controller, created eagerly on its own new GameObject, its view, found
 * in the scene even when inactive, and the Google authentication controller behind its abstract
 * base type.
 */
using Zenject;

namespace MelvoRio.CantWaitToLearn.ClassroomLogin
{
    public class ClassroomLoginInstaller: MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<ClassroomLoginController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<ClassroomLoginView>().FromComponentInHierarchy(true).AsSingle();
            Container.Bind<Authentication.AbstractGoogleAuthenticationController>().To<Authentication.GoogleAuthenticationController>().AsSingle();
        }
    }
}
