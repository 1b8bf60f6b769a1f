/*
 * Copies the single stored progress blob from the PlayerProgress key to the programme-specific
 * PlayerProgress_ua-uk-math key, and copies it back on MigrateDown. Each direction reads one
 * PlayerPrefs key and persists that JObject under the other key; nothing here deletes the source
 * key. Each backup method snapshots the profile plus the progress key its direction reads from.
 */
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class ChangePlayerPrefKeyForUserProgressDataToBeProgrammeSpecific : UserDataMigration
    {
        private const string PlayerProfileKey = "PlayerProfile";
        private const string OldProgressDataPlayerPref = "PlayerProgress";
        private const string NewProgressDataPlayerPref = "PlayerProgress_ua-uk-math";

        public override long MigrationVersion => 20221005143300;
        /// <summary>
        /// Example: with MigrationVersion 20221005143300 this gives
        /// PlayerProfile_BeforeUp_20221005143300.
        /// </summary>
        public override string UserProfileBackupKeyBeforeUp => $"{PlayerProfileKey}_BeforeUp_{MigrationVersion}";

        /// <summary>
        /// Holds exactly one key, for the old unprefixed progress entry; BackupBeforeUp writes to
        /// index 0.
        /// </summary>
        public override string[] UserProgressBackupKeysBeforeUp => new[]
        {
            $"{OldProgressDataPlayerPref}_BeforeUp_{MigrationVersion}"
        };

        public override string UserProfileBackupKeyBeforeDown => $"{PlayerProfileKey}_BeforeDown_{MigrationVersion}";

        /// <summary>
        /// Names the new key, because that is the key MigrateDown reads from.
        /// </summary>
        public override string[] UserProgressBackupKeysBeforeDown => new[]
        {
            $"{NewProgressDataPlayerPref}_BeforeDown_{MigrationVersion}"
        };

        protected override async UniTask MigrateUp()
        {
            var oldUserProgressData =
                await UserDataMigrationUtil.GetUserProgressDataFromPlayerPrefs(OldProgressDataPlayerPref);

            // The old key's data is written under the new key as read, with no change to its
            // content.
            await UserDataMigrationUtil.PersistUserData(NewProgressDataPlayerPref, oldUserProgressData);
        }

        protected override async UniTask MigrateDown()
        {
            var newUserProgressData =
                await UserDataMigrationUtil.GetUserProgressDataFromPlayerPrefs(NewProgressDataPlayerPref);

            await UserDataMigrationUtil.PersistUserData(OldProgressDataPlayerPref, newUserProgressData);
        }

        protected override async UniTask BackupBeforeUp()
        {
            var profileData = await UserDataMigrationUtil.GetUserProfileDataFromPlayerPrefs(PlayerProfileKey);
            var progressData =
                await UserDataMigrationUtil.GetUserProgressDataFromPlayerPrefs(OldProgressDataPlayerPref);

            await UserDataMigrationUtil.PersistUserData(UserProfileBackupKeyBeforeUp, profileData);
            // Profile and progress are both read before either backup is written.
            await UserDataMigrationUtil.PersistUserData(UserProgressBackupKeysBeforeUp[0], progressData);
        }

        protected override async UniTask BackupBeforeDown()
        {
            var profileData = await UserDataMigrationUtil.GetUserProfileDataFromPlayerPrefs(PlayerProfileKey);
            var progressData =
                await UserDataMigrationUtil.GetUserProgressDataFromPlayerPrefs(NewProgressDataPlayerPref);

            await UserDataMigrationUtil.PersistUserData(UserProfileBackupKeyBeforeDown, profileData);
            await UserDataMigrationUtil.PersistUserData(UserProgressBackupKeysBeforeDown[0], progressData);
        }
    }
}
