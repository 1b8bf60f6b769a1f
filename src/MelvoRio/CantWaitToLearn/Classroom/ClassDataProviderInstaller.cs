/*
 * Zenject installer that registers the class data provider and the Google data service, its access
 * token refresher and its debug tooling as singletons, plus a transient factory for the classroom
 * user data fetch command.
 */
using MelvoRio.CantWaitToLearn.GoogleClassroom.Controller;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Classroom
{
    public class ClassDataProviderInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // NonLazy makes the container build the provider during install rather than on its
            // first injection.
            Container.Bind<ClassDataProvider>().AsSingle()
                .NonLazy();
            // Ticked so the access token is refreshed before it expires.
            Container.BindInterfacesAndSelfTo<Authentication.GoogleDataService>().AsSingle();
            Container.Bind<Authentication.AccessTokenRefresher>().AsSingle();
            Container.BindInterfacesTo<Authentication.GoogleDataService.DebugTooling>().AsSingle();
            Container.BindFactory<FetchClassroomUserDataCommand, FetchClassroomUserDataCommand.Factory>()
                .AsTransient();
        }
    }
}
