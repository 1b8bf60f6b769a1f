/*
 * Moves the TotalPlaytime property from the player profile JSON into the player progress JSON, and
 * moves it back on MigrateDown. Both directions read the profile and progress keys from
 * PlayerPrefs and pair them with ZipUserDataByGuid. For each paired entry that has a profile and
 * at least one progress object, the property is moved. Profile and progress are then persisted
 * under their original keys. Progress is wrapped in a one-item list, and the private helpers wrap
 * it and unwrap element 0.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class MovePlaytimeFromProfileDataToProgressData : UserDataMigration
    {
        private const string PlayerProfileKey = "PlayerProfile";
        private const string PlayerProgressKey = "PlayerProgress";

        /// <summary>
        /// Embedded in all four backup key names, so each backup can be told apart from other
        /// migrations' backups.
        /// </summary>
        public override long MigrationVersion => 20221004133600;
        public override string UserProfileBackupKeyBeforeUp => $"{PlayerProfileKey}_BeforeUp_{MigrationVersion}";

        public override string[] UserProgressBackupKeysBeforeUp => new[]
        {
            $"{PlayerProgressKey}_BeforeUp_{MigrationVersion}"
        };

        public override string UserProfileBackupKeyBeforeDown => $"{PlayerProfileKey}_BeforeDown_{MigrationVersion}";

        public override string[] UserProgressBackupKeysBeforeDown => new[]
        {
            $"{PlayerProgressKey}_BeforeDown_{MigrationVersion}"
        };

        protected override async UniTask MigrateUp()
        {
            var profileData = await GetUserProfileData();
            var progressData = await GetUserProgressData();

            var zippedData = UserDataMigrationUtil.ZipUserDataByGuid(profileData, progressData);

            foreach (var data in zippedData.Values)
            {
                var loadedProfileData = data.Profile;
                // Entries that lack a profile or have no progress object are skipped and left
                // unchanged.
                if (loadedProfileData == null || data.ProgressPerProgramme.Count == 0)
                {
                    continue;
                }
                // Only the first progress object of the entry receives the property. JObject.Add
                // throws if TotalPlaytime already exists there, so a second MigrateUp over
                // migrated data fails rather than overwriting it.
                var progressForProgramme = data.ProgressPerProgramme[0];

                #region RELOCATING

                // properties to move
                var totalPlaytime = loadedProfileData["TotalPlaytime"];

                // move them over
                progressForProgramme.Add("TotalPlaytime", totalPlaytime);

                // remove from old place
                loadedProfileData.Remove("TotalPlaytime");

                #endregion
            }

            // Profile is persisted before progress, and both are written only after every entry
            // has been processed.
            await PersistUserProfileData(profileData);
            await PersistUserProgressData(progressData);
        }

        protected override async UniTask MigrateDown()
        {
            var profileData = await GetUserProfileData();
            var progressData = await GetUserProgressData();

            var zippedData = UserDataMigrationUtil.ZipUserDataByGuid(profileData, progressData);

            foreach (var data in zippedData.Values)
            {
                var loadedProfileData = data.Profile;
                if (loadedProfileData == null || data.ProgressPerProgramme.Count == 0)
                {
                    continue;
                }

                #region RELOCATING BACK

                // MigrateDown reads TotalPlaytime from the first progress object and adds it to
                // the profile; Add throws if the profile already has that property.
                var progressForProgramme = data.ProgressPerProgramme[0];

                // properties to move
                var totalPlaytime = progressForProgramme["TotalPlaytime"];

                // move them back over
                loadedProfileData.Add("TotalPlaytime", totalPlaytime);

                // remove from progress
                progressForProgramme.Remove("TotalPlaytime");

                #endregion
            }
            
            await PersistUserProfileData(profileData);
            await PersistUserProgressData(progressData);
        }

        protected override async UniTask BackupBeforeUp()
        {
            var profileData = await GetUserProfileData();
            var progressData = await GetUserProgressData();

            // create backup then store data
            await UserDataMigrationUtil.PersistUserData(UserProfileBackupKeyBeforeUp, profileData);
            // only ONE progress item for this migration
            var progress = progressData[0];
            // Only element 0 is saved because GetUserProgressData returns a one-item list.
            await UserDataMigrationUtil.PersistUserData(UserProgressBackupKeysBeforeUp[0], progress);
        }

        protected override async UniTask BackupBeforeDown()
        {
            var profileData = await GetUserProfileData();
            var progressData = await GetUserProgressData();

            // create backup then store data
            await UserDataMigrationUtil.PersistUserData(UserProfileBackupKeyBeforeDown, profileData);
            // only ONE progress item for this migration
            var progress = progressData[0];
            await UserDataMigrationUtil.PersistUserData(UserProgressBackupKeysBeforeDown[0], progress);
        }

        // MIGRATION UTILITY METHODS
        private async UniTask<JObject> GetUserProfileData()
        {
            // The profile key is read through the same reader used for PlayerProgress, which
            // returns the raw JObject stored under PlayerProfile.
            return await UserDataMigrationUtil.GetUserProgressDataFromPlayerPrefs(PlayerProfileKey);
        }

        private async UniTask<List<JObject>> GetUserProgressData()
        {
            var singleEntry = await UserDataMigrationUtil.GetUserProgressDataFromPlayerPrefs(PlayerProgressKey);

            // Wrapped so that ZipUserDataByGuid receives a list; PersistUserProgressData writes
            // back only element 0.
            return new List<JObject> {singleEntry};
        }

        private async UniTask PersistUserProfileData(JObject userProfileData)
        {
            await UserDataMigrationUtil.PersistUserData(PlayerProfileKey, userProfileData);
        }

        private async UniTask PersistUserProgressData(List<JObject> userProgressData)
        {
            await UserDataMigrationUtil.PersistUserData(PlayerProgressKey, userProgressData[0]);
        }
    }
}
