/*
 * Zenject installer that registers the user module's services as single instances. The data
 * provider and user service are bound behind their interfaces, and the statistics controller under
 * its own type and all its interfaces. The account builder and progress translator are bound under
 * their concrete types, with a factory for progress-population commands. Non-lazy bindings are
 * created when the container starts rather than on first use, and the data-migration bindings come
 * from a nested installer.
 */
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Migration;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Installers
{
    public class UserServiceInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container
                .Bind<IUserDataProvider>()
                .To<UserDataProvider>()
                .AsSingle()
                .NonLazy();

            Container
                .Bind<IUserService>()
                .To<UserService>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesAndSelfTo<UserStatisticsController>()
                .AsSingle()
                .NonLazy();

            Container
                .Bind<AccountBuilder>()
                .AsSingle()
                .NonLazy();

            Container
                .BindFactory<PopulateProgressDataCommand, PopulateProgressDataCommand.Factory>()
                .AsSingle();

            Container
                .Bind<CompressedUserProgressTranslator>()
                .AsSingle()
                .NonLazy();

            Container
                .Install<UserDataMigrationInstaller>();
        }
    }
}
