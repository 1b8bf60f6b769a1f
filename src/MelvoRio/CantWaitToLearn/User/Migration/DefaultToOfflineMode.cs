/*
 * Migration that sets the download mode on DownloadModeModel. Going up, it chooses Offline when
 * saved profiles exist and the model's default otherwise; going down, it always chooses Offline.
 * Before either change, the base class runs a backup that copies the profile JSON and every
 * programme's progress JSON from PlayerPrefs into keys tagged with BeforeUp or BeforeDown and this
 * migration's version. These are the same keys that the backup properties report.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class DefaultToOfflineMode : UserDataMigration
    {
        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;
        [Inject]
        private readonly DownloadModeModel downloadModeModel;
        [Inject]
        private readonly IUserService userService;

        public override long MigrationVersion => 20230609164300;

        public override string UserProfileBackupKeyBeforeUp => UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeUp(MigrationVersion);
        /// <summary>
        /// Built from ProgrammeLibrary.Programmes on each read, giving one key per programme in the
        /// same form that BackupBeforeUp writes.
        /// </summary>
        public override string[] UserProgressBackupKeysBeforeUp => programmeLibrary.Programmes.Select(programme => UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeUp(programme, MigrationVersion)).ToArray();

        public override string UserProfileBackupKeyBeforeDown => UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeDown(MigrationVersion);
        public override string[] UserProgressBackupKeysBeforeDown => programmeLibrary.Programmes.Select(programme => UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeDown(programme, MigrationVersion)).ToArray();

        private const string PlayerProfileKey = "PlayerProfile";
        private const string PlayerProgressKey = "PlayerProgress";

        protected override async UniTask MigrateUp()
        {
            // Any top-level entry in the stored profile JSON counts as a profile; a missing, empty
            // or unparseable value is read as an empty object, so Count is 0 and the default
            // branch runs.
            bool hasAvailableProfiles = (await UserDataMigrationUtil.GetUserProfileData()).Count > 0;
            if (hasAvailableProfiles)
            {
                this.downloadModeModel.DownloadMode = DownloadMode.DownloadMode.Offline;
            }
            else
            {
                this.downloadModeModel.DownloadMode = DownloadModeModel.DOWNLOAD_MODE_DEFAULT;
            }
        }

        protected override UniTask MigrateDown()
        {
            // Sets Offline whatever mode was active before Up, without reading the backup.
            this.downloadModeModel.DownloadMode = DownloadMode.DownloadMode.Offline;

            return UniTask.CompletedTask;
        }

        protected override async UniTask BackupBeforeUp()
        {
            JObject profilesObj = await UserDataMigrationUtil.GetUserProfileData();

            await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeUp(MigrationVersion), profilesObj);

            // Takes one progress snapshot per programme in ProgrammeLibrary; a programme with no
            // stored progress still gets a key, which holds an empty JSON object.
            foreach (var programme in programmeLibrary.Programmes)
            {
                var progressObj = await UserDataMigrationUtil.GetUserProgressDataForProgramme(programme);
                await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeUp(programme, MigrationVersion), progressObj);
            }
        }

        protected override async UniTask BackupBeforeDown()
        {
            JObject profilesObj = await UserDataMigrationUtil.GetUserProfileData();

            // Same snapshot as BeforeUp but under BeforeDown keys, so a Down never overwrites the
            // data saved before an earlier Up.
            await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeDown(MigrationVersion), profilesObj);

            foreach (var programme in programmeLibrary.Programmes)
            {
                var progressObj = await UserDataMigrationUtil.GetUserProgressDataForProgramme(programme);
                await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeDown(programme, MigrationVersion), progressObj);
            }
        }


    }
}
