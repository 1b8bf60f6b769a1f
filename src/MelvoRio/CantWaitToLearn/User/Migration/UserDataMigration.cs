using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    /// <summary>
    /// Base for a single versioned step: each step supplies its backup keys, its backups and its
    /// changes in both directions.
    /// </summary>
    public abstract class UserDataMigration : IUserDataMigration
    {
        public abstract long MigrationVersion { get; }

        public abstract string UserProfileBackupKeyBeforeUp { get; }
        public abstract string[] UserProgressBackupKeysBeforeUp { get; }

        public abstract string UserProfileBackupKeyBeforeDown { get; }
        public abstract string[] UserProgressBackupKeysBeforeDown { get; }

        protected abstract UniTask BackupBeforeUp();
        protected abstract UniTask BackupBeforeDown();

        protected abstract UniTask MigrateUp();
        protected abstract UniTask MigrateDown();


        /// <summary>
        /// The backup and migrate tasks are run in that order and awaited, so the returned
        /// task completes only after both have finished.
        /// </summary>
        public async UniTask Up()
        {
            await BackupBeforeUp();
            await MigrateUp();
        }

        public virtual async UniTask Down()
        {
            await BackupBeforeDown();
            await MigrateDown();
        }
    }
}
