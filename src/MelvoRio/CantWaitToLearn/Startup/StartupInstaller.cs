/*
 * Binds the startup scene's objects. The two controllers are created as new components on new
 * GameObjects. The two views are found in the scene hierarchy. The three command factories resolve
 * the commands that the startup flow uses.
 */
using Zenject;
using Syvovo.Stage;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.Onboarding;

namespace MelvoRio.CantWaitToLearn.Startup
{
    public class StartupInstaller : MonoInstaller
    {
        [Inject]
        protected AppStage appStage;

        public override void InstallBindings()
        {
            // NonLazy creates the controller when the container is built, so its Start coroutine
            // runs without anything else resolving it.
            Container.Bind<StartupController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.Bind<StartupView>().FromComponentInHierarchy().AsSingle();

            Container.Bind<CaregiverLockController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<CaregiverLockView>().FromComponentInHierarchy().AsSingle();


            Container.BindFactory<FetchRemoteContentCommand, FetchRemoteContentCommand.Factory>().AsSingle();
            Container.BindFactory<FetchLocalDebugContentComand, FetchLocalDebugContentComand.Factory>().AsSingle();      
            Container.BindFactory<FetchAppLocalizationCommand, FetchAppLocalizationCommand.Factory>().AsSingle();
        }
    }
}
