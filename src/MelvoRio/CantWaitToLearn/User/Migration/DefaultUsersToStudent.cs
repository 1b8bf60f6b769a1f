/*
 * Migration that gives every stored user profile a PlayerType of Student, unless the profile
 * already holds a non-empty one. Up first backs up the profile JSON and each programme's progress
 * JSON under versioned BeforeUp keys. It then edits the profile JSON read from PlayerPrefs in
 * place and writes the whole object back to the live PlayerProfile key. Down backs up under
 * BeforeDown keys, then strips PlayerType from each profile and writes the object back the same
 * way.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class DefaultUsersToStudent : UserDataMigration
    {
        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;
        [Inject]
        private readonly IUserService userService;

        public override long MigrationVersion => 20230703153900;
        public override string UserProfileBackupKeyBeforeUp => UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeUp(MigrationVersion);
        public override string[] UserProgressBackupKeysBeforeUp => programmeLibrary.Programmes.Select(programme => UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeUp(programme, MigrationVersion)).ToArray();

        public override string UserProfileBackupKeyBeforeDown => UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeDown(MigrationVersion);
        public override string[] UserProgressBackupKeysBeforeDown => programmeLibrary.Programmes.Select(programme => UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeDown(programme, MigrationVersion)).ToArray();

        private const string PlayerProfileKey = "PlayerProfile";
        private const string PlayerProgressKey = "PlayerProgress";
        /// <summary>
        /// Each profile stores PlayerType as an object with Value and HasValue members, which is
        /// the shape both branches of MigrateUp read and write.
        /// </summary>
        private const string PlayerTypePropertyKey = "PlayerType";

        
        protected override async UniTask MigrateUp()
        {
            var profilesObj = await UserDataMigrationUtil.GetUserProfileData();
            // Each top-level property is one profile; an empty or unreadable profile value is read
            // as an empty object, so nothing is changed and {} is written back.
            foreach (var playerProfile in profilesObj)
            {
                JObject userProfileData = playerProfile.Value as JObject;
                if(userProfileData.ContainsKey(PlayerTypePropertyKey)) // PlayerType may already be there, just need to set it
                {
                    // Only an empty Value is replaced, e.g. {"Value":"","HasValue":false} becomes
                    // {"Value":"Student","HasValue":true}; a non-empty value is kept as it is.
                    if (string.IsNullOrEmpty(((userProfileData[PlayerTypePropertyKey])["Value"]).ToString()))
                    {
                        (userProfileData[PlayerTypePropertyKey])["Value"] = UserType.Student.ToString();
                        (userProfileData[PlayerTypePropertyKey])["HasValue"] = true;
                    }
                }
                else // just default it to student
                {
                    // Builds the same shape, so a profile without the property gains PlayerType:
                    // {"Value":"Student","HasValue":true}; UserType.Student.ToString() yields the
                    // member name.
                    JObject playerTypeJObject = new JObject();
                    playerTypeJObject.Add("Value", UserType.Student.ToString());
                    playerTypeJObject.Add("HasValue", true);
                    userProfileData.Add(PlayerTypePropertyKey, playerTypeJObject);
                }
            }
            // Writes to the live profile key, not a backup key, so the edited profiles replace the
            // stored ones.
            await UserDataMigrationUtil.PersistUserData(PlayerProfileKey, profilesObj);
        }

        protected override async UniTask MigrateDown()
        {
            var profilesObj = await UserDataMigrationUtil.GetUserProfileData();
            foreach (var playerProfile in profilesObj)
            {
                JObject userProfileData = playerProfile.Value as JObject;
                if(userProfileData.ContainsKey(PlayerTypePropertyKey))
                {  
                    // Removes PlayerType whatever its value, including values that were present
                    // before Up ran; the BeforeUp backup holds the profiles as they were before
                    // Up.
                    userProfileData.Remove(PlayerTypePropertyKey);
                }
            }
            await UserDataMigrationUtil.PersistUserData(PlayerProfileKey, profilesObj);
        }

        protected override async UniTask BackupBeforeUp()
        {
            JObject profilesObj = await UserDataMigrationUtil.GetUserProfileData();

            await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeUp(MigrationVersion), profilesObj);

            foreach (var programme in programmeLibrary.Programmes)
            {
                var progressObj = await UserDataMigrationUtil.GetUserProgressDataForProgramme(programme);
                await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeUp(programme, MigrationVersion), progressObj);
            }
        }

        protected override async UniTask BackupBeforeDown()
        {
            JObject profilesObj = await UserDataMigrationUtil.GetUserProfileData();

            await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeDown(MigrationVersion), profilesObj);

            foreach (var programme in programmeLibrary.Programmes)
            {
                var progressObj = await UserDataMigrationUtil.GetUserProgressDataForProgramme(programme);
                await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeDown(programme, MigrationVersion), progressObj);
            }
        }
    }
}
