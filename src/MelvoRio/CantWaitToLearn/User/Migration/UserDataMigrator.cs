/*
 * Runs every injected data migration not yet recorded as executed, oldest version first, and keeps
 * the list of executed versions as JSON in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class UserDataMigrator
    {
        public const string ExecutedMigrationsPlayerPrefKey = "ExecutedUserDataMigrations";

        [Inject]
        private IEnumerable<IUserDataMigration> migrations;

        /// <summary>
        /// Sorted by MigrationVersion ascending, so DefaultToOfflineMode runs before
        /// CreatePlayerPrefForSetupFlowCompleted, which runs before DefaultUsersToStudent.
        /// </summary>
        public IOrderedEnumerable<IUserDataMigration> OrderedMigrationsFromOldestToNewest => migrations.OrderBy(m => m.MigrationVersion);

        public List<long> ExecutedMigrationVersions
        {
            get
            {
                // No key means nothing has run yet, so every migration is pending.
                if (!PlayerPrefs.HasKey(ExecutedMigrationsPlayerPrefKey)) return new List<long>();
                return JsonConvert.DeserializeObject<List<long>>(PlayerPrefsUtils.GetString(ExecutedMigrationsPlayerPrefKey, ""));
            }
            set
            {
                string jsonString = JsonConvert.SerializeObject(value);
                PlayerPrefsUtils.SetString(ExecutedMigrationsPlayerPrefKey, jsonString);
            }
        }

        public async UniTask<bool> ExecuteMigrations()
        {
            bool didMigrate = false;
            // Read once and updated in memory; the list is written back only after the loop, so if
            // an Up throws, versions completed earlier in this call are not saved.
            List<long> executedMigrationVersions = ExecutedMigrationVersions;
            
            foreach (IUserDataMigration migration in OrderedMigrationsFromOldestToNewest)
            {
                if (executedMigrationVersions.Contains(migration.MigrationVersion)) continue;

                Debug.Log($"[UserDataMigrator] Executing migration with version: '{migration.MigrationVersion}'...");

                // Each Up is awaited before the next one starts, so a migration sees data already
                // changed by every older one.
                await migration.Up();

                executedMigrationVersions.Add(migration.MigrationVersion);

                Debug.Log($"[UserDataMigrator] Migration with version '{migration.MigrationVersion}' was executed.");
                didMigrate = true;
            }

            if (!didMigrate) Debug.Log($"[UserDataMigrator] No migrations needed. Migrations that have been done in the past: '{string.Join(", ", ExecutedMigrationVersions)}'.");

            ExecutedMigrationVersions = executedMigrationVersions;

            await UniTask.CompletedTask;

            return didMigrate;
        }


    }
}
