/*
 * Resets the stored progress of optional exercises to zero for every user of every programme, and
 * keeps the old values so they can be put back. MigrateUp loads each programme's content and
 * builds an exercise lookup from the grade provider. It then walks each user's Grades, Buildings,
 * Lessons and Games objects and, for each optional exercise, copies CurrentProgress and
 * MaxProgress into that exercise's migrationData under keys that carry MigrationVersion before
 * zeroing both. MigrateDown reads those versioned keys and copies the values back. The backup
 * methods snapshot the profile once and the progress once per programme.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using MelvoRio.CantWaitToLearn.RemoteContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    /// <summary>
    /// The injected fields must be filled before use, because even the backup key properties
    /// enumerate programmeLibrary.
    /// </summary>
    public class ChangeBubbleProgressionForOptionalBubbles : UserDataMigration
    {
        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;
        [Inject]
        private readonly IGradeDataProvider gradeDataProvider;
        [Inject]
        private readonly IRemoteContentService remoteContentService;
        [Inject]
        private readonly IEnumerable<IProgrammeResettableProvider> programmeResettableProviders;
        
        private const string PlayerProfileKey = "PlayerProfile";
        private const string PlayerProgressKey = "PlayerProgress";

        /// <summary>
        /// This value is embedded in every backup PlayerPrefs key and in both migrationData key
        /// names. Changing it would stop MigrateDown from finding values written by an earlier
        /// MigrateUp.
        /// </summary>
        public override long MigrationVersion => 20230530141600;

        public override string UserProfileBackupKeyBeforeUp => UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeUp(MigrationVersion);

        /// <summary>
        /// Gives one key per programme in programmeLibrary order, built with the same helper that
        /// BackupBeforeUp writes with, so this list names exactly the keys that method fills.
        /// </summary>
        public override string[] UserProgressBackupKeysBeforeUp => 
            programmeLibrary.Programmes.Select(programme => UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeUp(programme, MigrationVersion)).ToArray();

        public override string UserProfileBackupKeyBeforeDown => UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeDown(MigrationVersion);

        public override string[] UserProgressBackupKeysBeforeDown => 
            programmeLibrary.Programmes.Select(programme => UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeDown(programme, MigrationVersion)).ToArray();

        protected override async UniTask MigrateUp()
        {
            // Each programme is taken through load, rewrite, save and provider reset before the
            // next programme starts.
            foreach (var programme in programmeLibrary.Programmes)
            {
                var programmeId = programme.Id;
                Debug.Log($"[{this.GetType().Name}] Migrating bubble progress for programme: '{programmeId}'.");

                // load content for given programme
                remoteContentService.LoadProgrammeContent(programme);
                
                // create a dict based on exercise Id for easy referencing
                var exercisesInCurriculum = gradeDataProvider.Grades.SelectMany(grade => grade.Buildings)
                    .SelectMany(building => building.Lessons)
                    .SelectMany(lesson => lesson.Configuration);
                // Keyed by ExerciseId so each stored game can be matched to its curriculum entry.
                // ToDictionary throws if two exercises in the loaded grades share an ExerciseId,
                // and that stops the whole migration.
                var exercisesInCurriculumById = exercisesInCurriculum.ToDictionary(exercise => exercise.ExerciseId);

                // load data for given programme
                var playerDataForProgramme = await UserDataMigrationUtil.GetUserProgressDataForProgramme(programme);

                // loop over all users for given programme
                foreach (var (userId, userData) in playerDataForProgramme)
                {
                    Debug.Log($"[{this.GetType().Name}] Migrating bubble progress for user: '{userId}'.");
                    
                    // search for all bubbles
                    foreach (var grade in userData["Grades"] as JObject ?? new JObject())
                    {
                        // A user whose data has no Grades object iterates over the empty JObject
                        // from the line above, so that user is left untouched.
                        foreach (var building in grade.Value["Buildings"] as JObject)
                        {
                            foreach (var lesson in building.Value["Lessons"] as JObject)
                            {
                                foreach (var game in lesson.Value["Games"] as JObject)
                                {
                                    // The game's JSON property name is the exercise id that is
                                    // looked up in the curriculum.
                                    var exerciseId = game.Key;
                                    var exerciseProgress = game.Value as JObject;
                                    
                                    // find data (might be missing), only optional exercises are migrated
                                    if (!exercisesInCurriculumById.ContainsKey(exerciseId) ||
                                        !exercisesInCurriculumById[exerciseId].IsOptional)
                                    {
                                        // Exercises missing from the current curriculum and
                                        // non-optional exercises keep their progress and get no
                                        // migrationData entry, so MigrateDown has nothing to
                                        // restore for them.
                                        continue;
                                    }

                                    // Since we are using the migrationData to store previous migration data 
                                    // make sure the object exists
                                    if (!exerciseProgress.ContainsKey("migrationData"))
                                    {
                                        // An existing migrationData object is reused, so entries
                                        // from other migrations survive; only the two versioned
                                        // keys below are added or replaced.
                                        exerciseProgress["migrationData"] = new JObject();
                                    }

                                    // Dump data in migrationData with properly identifiable key
                                    exerciseProgress["migrationData"]
                                        [$"CurrentProgress_BeforeUp_{MigrationVersion}"] =
                                        exerciseProgress["CurrentProgress"];

                                    // Both backup keys are written before any field is zeroed, so
                                    // the stored values are always the pre-migration ones for this
                                    // run.
                                    exerciseProgress["migrationData"]
                                        [$"MaxProgress_BeforeUp_{MigrationVersion}"] =
                                        exerciseProgress["MaxProgress"];

                                    // and override the CurrentProgress with 0
                                    exerciseProgress["CurrentProgress"] = 0;
                                    // Example with MigrationVersion 20230530141600: a game with
                                    // CurrentProgress 3 and MaxProgress 5 ends with
                                    // CurrentProgress_BeforeUp_20230530141600 = 3 and
                                    // MaxProgress_BeforeUp_20230530141600 = 5 in migrationData,
                                    // and both live fields set to 0. Running MigrateUp again would
                                    // replace those stored values with the zeros.
                                    exerciseProgress["MaxProgress"] = 0;
                                }
                            }
                        }
                    }
                }

                // save data
                await UserDataMigrationUtil.PersistUserData(programme, playerDataForProgramme);

                // reset the programme providers so the new changes are picked up
                foreach (var provider in programmeResettableProviders)
                {
                    // Providers are awaited one at a time and only after this programme's data is
                    // persisted. With N programmes, each provider is reset N times.
                    await provider.Reset();
                }
            }
        }

        /// <summary>
        /// Restores CurrentProgress and MaxProgress from the versioned migrationData keys for every
        /// game of every user in every programme. Games without migrationData keep their values.
        /// The backup entries stay in migrationData after the restore. No content is loaded and no
        /// providers are reset here.
        /// </summary>
        protected override async UniTask MigrateDown()
        {
            // WARNING: 
            // Only use this migration in the scenario where a dev intentionally rolls back
            // to an older state. This will overwrite any progress done on the new content.
            Debug.LogWarning($"[{this.GetType().Name}] Restoring bubble progress. This may overwrite progress done after snapshot.");
            foreach (var programme in programmeLibrary.Programmes)
            {
                var programmeId = programme.Id;
                Debug.Log($"[{this.GetType().Name}] Recovering bubble progress for programme: '{programmeId}'.");

                // load data for given programme
                var playerDataForProgramme = await UserDataMigrationUtil.GetUserProgressDataForProgramme(programme);

                // loop over all users for given programme
                foreach (var (userId, userData) in playerDataForProgramme)
                {
                    Debug.Log($"[{this.GetType().Name}] Recovering bubble progress for user: '{userId}'.");
                    
                    // search for all bubbles
                    foreach (var grade in userData["Grades"] as JObject ?? new JObject())
                    {
                        foreach (var building in grade.Value["Buildings"] as JObject)
                        {
                            foreach (var lesson in building.Value["Lessons"] as JObject)
                            {
                                foreach (var game in lesson.Value["Games"] as JObject)
                                {
                                    // No optional-exercise check is made here; only the presence
                                    // of the versioned keys decides what is restored.
                                    var exerciseProgress = game.Value as JObject;

                                    // check that migrationdata exists
                                    if (exerciseProgress.ContainsKey("migrationData"))
                                    {
                                        var migrationData = exerciseProgress["migrationData"] as JObject;
                                        
                                        // find backup with CurrentProgress info
                                        var currentProgressKey = $"CurrentProgress_BeforeUp_{MigrationVersion}";
                                        // Each field is restored on its own, so a game whose
                                        // backup holds only one of the two keys gets back only
                                        // that field.
                                        if (migrationData.ContainsKey(currentProgressKey))
                                        {
                                            // restore progress
                                            exerciseProgress["CurrentProgress"] = migrationData[currentProgressKey];
                                        }
                                        
                                        // find backup with MaxProgress info
                                        var maxProgressKey = $"MaxProgress_BeforeUp_{MigrationVersion}";
                                        if (migrationData.ContainsKey(maxProgressKey))
                                        {
                                            // restore progress
                                            exerciseProgress["MaxProgress"] = migrationData[maxProgressKey];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // save data
                await UserDataMigrationUtil.PersistUserData(programme, playerDataForProgramme);
            }
        }

        /// <summary>
        /// Writes the profile once and each programme's progress under BeforeUp keys. The keys come
        /// from the same helpers as UserProfileBackupKeyBeforeUp and
        /// UserProgressBackupKeysBeforeUp, so they match those properties.
        /// </summary>
        protected override async UniTask BackupBeforeUp()
        {
            // Profile is the same for each programme
            var userProfileData = await UserDataMigrationUtil.GetUserProfileData();
            await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeUp(MigrationVersion), userProfileData);

            // Progress is on programme basis
            foreach (var programme in programmeLibrary.Programmes)
            {
                // Programmes are read and written in sequence, one programme at a time.
                var userProgressData = await UserDataMigrationUtil.GetUserProgressDataForProgramme(programme);
                await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeUp(programme, MigrationVersion), userProgressData);
            }
        }

        /// <summary>
        /// Mirrors BackupBeforeUp but uses the BeforeDown helpers, so the two snapshots never share
        /// a key.
        /// </summary>
        protected override async UniTask BackupBeforeDown()
        {
            // Profile is the same for each programme
            var userProfileData = await UserDataMigrationUtil.GetUserProfileData();
            await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProfileBeforeDown(MigrationVersion), userProfileData);

            // Progress is on programme basis
            foreach (var programme in programmeLibrary.Programmes)
            {
                var userProgressData = await UserDataMigrationUtil.GetUserProgressDataForProgramme(programme);
                await UserDataMigrationUtil.PersistUserData(UserDataMigrationUtil.GetPlayerPrefKeyForProgressBeforeDown(programme, MigrationVersion), userProgressData);
            }
        }
    }
}
