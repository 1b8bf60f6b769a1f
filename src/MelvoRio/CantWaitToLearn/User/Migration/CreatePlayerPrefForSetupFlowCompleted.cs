/*
 * Migration that stores, in a PlayerPrefs boolean, whether setup counts as completed, based on
 * whether any saved profile exists. Through the base class, Up first backs up the stored profile
 * JSON and each programme's progress JSON under keys that carry this migration's version, then
 * sets the flag. Down takes the same kind of backup under BeforeDown keys and then deletes the
 * flag. The backup key properties rebuild, from ProgrammeLibrary.Programmes, the same keys that
 * the backup methods write to.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class CreatePlayerPrefForSetupFlowCompleted : UserDataMigration
    {
        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;
        [Inject]
        private readonly IUserService userService;

        public override long MigrationVersion => 20230612132000;
        public override string UserProfileBackupKeyBeforeUp => UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeUp(MigrationVersion);
        /// <summary>
        /// Recomputed on every read, so the array follows the programmes in the library at that
        /// moment, with one key per programme; a programme with Id p and version v gives
        /// PlayerProgress_p_BeforeUp_v.
        /// </summary>
        public override string[] UserProgressBackupKeysBeforeUp => programmeLibrary.Programmes.Select(programme => UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeUp(programme, MigrationVersion)).ToArray();

        public override string UserProfileBackupKeyBeforeDown => UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeDown(MigrationVersion);
        public override string[] UserProgressBackupKeysBeforeDown => programmeLibrary.Programmes.Select(programme => UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeDown(programme, MigrationVersion)).ToArray();

        private const string PlayerProfileKey = "PlayerProfile";
        private const string PlayerProgressKey = "PlayerProgress";

        protected override async UniTask MigrateUp()
        {
            // True when the stored profile JSON has at least one top-level entry; a missing, empty
            // or unparseable value is read as an empty object, so the flag becomes false.
            bool hasAvailableProfiles = (await UserDataMigrationUtil.GetUserProfileData()).Count > 0;
            PlayerPrefsUtils.SetBool(PlayerPrefBools.HasCompletedSetup, hasAvailableProfiles);

        }

        protected override UniTask MigrateDown()
        {
            // Removes the entry whose key is the enum member's name, which leaves the flag unset
            // rather than stored as false.
            PlayerPrefs.DeleteKey(PlayerPrefBools.HasCompletedSetup.ToString());
            return UniTask.CompletedTask;
        }

        protected override async UniTask BackupBeforeUp()
        {
            JObject profilesObj = await UserDataMigrationUtil.GetUserProfileData();

            // The snapshot is written before MigrateUp changes anything, because Up awaits this
            // method first; profile data that cannot be read is stored as an empty JSON object.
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
