/*
 * Moves PlayerGrade, PlayerCurrentBuilding and PlayerUnlockedFirstBuilding from the player profile
 * JSON into the player progress JSON, and moves them back on MigrateDown. Both directions read the
 * profile and progress PlayerPrefs keys and pair them with ZipUserDataByGuid. For each paired
 * entry with a profile and a non-empty progress list, all three properties are moved to or from
 * the first progress object, and both blobs are then persisted. Progress is held as a one-item
 * list by the private helpers, and the backups save only that item.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class MoveProgressRelatedPropertiesFromProfileDataToProgressData : UserDataMigration
    {
        private const string PlayerProfileKey = "PlayerProfile";
        private const string PlayerProgressKey = "PlayerProgress";

        /// <summary>
        /// This value goes into all four backup key names, e.g.
        /// PlayerProfile_BeforeUp_20220929230200.
        /// </summary>
        public override long MigrationVersion => 20220929230200;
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
                // The check is null-safe for the progress list as well as the profile; either
                // being missing, or the list being empty, leaves the entry unchanged.
                if (loadedProfileData == null || data.ProgressPerProgramme == null || !data.ProgressPerProgramme.Any())
                {
                    continue;
                }

                #region RELOCATING

                // Only the first progress object is modified for each entry.
                var progressForProgramme = data.ProgressPerProgramme[0];

                // properties to move
                var playerGrade = loadedProfileData["PlayerGrade"];
                // A missing profile property reads as null here rather than throwing.
                var playerBuilding = loadedProfileData["PlayerCurrentBuilding"];
                var unlockedFirstBuilding = loadedProfileData["PlayerUnlockedFirstBuilding"];

                // move them over
                progressForProgramme.Add("PlayerGrade", playerGrade);
                progressForProgramme.Add("PlayerCurrentBuilding", playerBuilding);
                // JObject.Add throws on an existing name, so progress that already holds any of
                // the three properties makes MigrateUp fail at that point.
                progressForProgramme.Add("PlayerUnlockedFirstBuilding", unlockedFirstBuilding);

                // remove from old place
                loadedProfileData.Remove("PlayerGrade");
                loadedProfileData.Remove("PlayerCurrentBuilding");
                // Properties are removed only after all three have been added, so a throw partway
                // through leaves the profile still holding them.
                loadedProfileData.Remove("PlayerUnlockedFirstBuilding");

                #endregion
            }
            
            // Nothing is persisted unless every entry was processed without an exception.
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
                if (loadedProfileData == null || data.ProgressPerProgramme == null || !data.ProgressPerProgramme.Any())
                {
                    continue;
                }

                #region RELOCATING BACK

                // MigrateDown reverses the move using the same three names, reading from progress
                // and adding to the profile.
                var progressForProgramme = data.ProgressPerProgramme[0];

                // properties to move
                var playerGrade = progressForProgramme["PlayerGrade"];
                var playerBuilding = progressForProgramme["PlayerCurrentBuilding"];
                var unlockedFirstBuilding = progressForProgramme["PlayerUnlockedFirstBuilding"];

                // move them back over
                loadedProfileData.Add("PlayerGrade", playerGrade);
                loadedProfileData.Add("PlayerCurrentBuilding", playerBuilding);
                // The Add calls throw if the profile still holds a property of the same name.
                loadedProfileData.Add("PlayerUnlockedFirstBuilding", unlockedFirstBuilding);

                // remove from progress
                progressForProgramme.Remove("PlayerGrade");
                progressForProgramme.Remove("PlayerCurrentBuilding");
                // These are removed from progress only after the profile has received all three
                // properties.
                progressForProgramme.Remove("PlayerUnlockedFirstBuilding");

                #endregion
            }
            
            await PersistUserProfileData(profileData);
            // Profile is saved first, then the single progress object.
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
            // Index 0 is the only element, because GetUserProgressData wraps a single JObject.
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
            // The profile key is read through the same reader as PlayerProgress, returning the raw
            // stored JObject.
            return await UserDataMigrationUtil.GetUserProgressDataFromPlayerPrefs(PlayerProfileKey);
        }

        private async UniTask<List<JObject>> GetUserProgressData()
        {
            var singleEntry = await UserDataMigrationUtil.GetUserProgressDataFromPlayerPrefs(PlayerProgressKey);

            // This one-item list is the shape ZipUserDataByGuid is given.
            return new List<JObject> {singleEntry};
        }

        private async UniTask PersistUserProfileData(JObject userProfileData)
        {
            await UserDataMigrationUtil.PersistUserData(PlayerProfileKey, userProfileData);
        }

        private async UniTask PersistUserProgressData(List<JObject> userProgressData)
        {
            // Only element 0 is written back to PlayerProgress; any further list elements would be
            // dropped.
            await UserDataMigrationUtil.PersistUserData(PlayerProgressKey, userProgressData[0]);
        }
    }
}
