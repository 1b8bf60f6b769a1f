/*
 * Binds the data migrations and the migrator that runs them.
 */
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class UserDataMigrationInstaller : Installer
    {
        public override void InstallBindings()
        {
            // Each migration is bound under IUserDataMigration, so UserDataMigrator receives all
            // of them as one sequence; the run order comes from MigrationVersion, not from the
            // order of these lines.
            Container.Bind<IUserDataMigration>().To<MoveProgressRelatedPropertiesFromProfileDataToProgressData>().AsTransient();
            Container.Bind<IUserDataMigration>().To<ChangePlayerPrefKeyForUserProgressDataToBeProgrammeSpecific>().AsTransient();
            Container.Bind<IUserDataMigration>().To<MovePlaytimeFromProfileDataToProgressData>().AsTransient();
            Container.Bind<IUserDataMigration>().To<ChangeBubbleProgressionForOptionalBubbles>().AsTransient();
            Container.Bind<IUserDataMigration>().To<DefaultToOfflineMode>().AsTransient();
            Container.Bind<IUserDataMigration>().To<CreatePlayerPrefForSetupFlowCompleted>().AsTransient();
            Container.Bind<IUserDataMigration>().To<DefaultUsersToStudent>().AsTransient();

            // NonLazy makes the container create the single migrator while installing, instead of
            // on first request.
            Container.Bind<UserDataMigrator>().ToSelf().AsSingle().NonLazy();
        }
    }
}
