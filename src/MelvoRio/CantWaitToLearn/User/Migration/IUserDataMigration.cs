/*
 * Declares one reversible user data migration with a version number, Up and Down steps, and the
 * backup keys for profile and progress saved before each step.
 */
namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public interface IUserDataMigration
    {
        long MigrationVersion { get; }

        public string UserProfileBackupKeyBeforeUp { get; }
        public string[] UserProgressBackupKeysBeforeUp { get; }
        public string UserProfileBackupKeyBeforeDown { get; }
        public string[] UserProgressBackupKeysBeforeDown { get; }

        public Cysharp.Threading.Tasks.UniTask Up();
        public Cysharp.Threading.Tasks.UniTask Down();
    }
}
