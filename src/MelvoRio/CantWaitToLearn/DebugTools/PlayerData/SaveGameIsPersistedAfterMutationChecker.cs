#if DEBUG || DEVELOPMENT_BUILD
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.Utils;

using Zenject;

using Object = UnityEngine.Object;

namespace MelvoRio.CantWaitToLearn.DebugTools.PlayerData
{
    // ReSharper disable once InconsistentNaming
    public class SaveGameIsPersistedAfterMutationChecker : ITickable
    {
        [Inject]
        private ProgressProvider progressProvider;

        [Inject]
        private GameContextController gameContextController;

        private float nextCheck = Time.time;
        private float checkIntervalInSeconds = 5f;

        public void Tick()
        {
            if (gameContextController.IsInClassroomMode) return;
            if (Time.time < nextCheck) return;
            CheckForUserProgressDesync().Forget();
            nextCheck = Time.time + checkIntervalInSeconds;
        }

        private async UniTask CheckForUserProgressDesync()
        {
            var progress = progressProvider.Progress;
            foreach (var programmeProgress in progress)
            {
                var persistedProgressJson = PlayerPrefsUtils.GetString(programmeProgress.PersistencePlayerPrefsKey);
                var persistedProgrammeProgressData = JsonConvert.DeserializeObject<Dictionary<Guid, UserProgressData>>(persistedProgressJson);
                var maintainedProgrammeProgressData = await programmeProgress.GetProgressForAllUsers();
                AssertUserProgressToBeEqual(maintainedProgrammeProgressData, persistedProgrammeProgressData, programmeProgress.Programme.Id);
            }
        }

        private bool AssertUserProgressToBeEqual(Dictionary<Guid, UserProgressData> maintainedProgrammeProgressData, Dictionary<Guid, UserProgressData> persistedProgrammeProgressData, string tag = "")
        {
            if (!maintainedProgrammeProgressData.Any() && persistedProgrammeProgressData == null)
            {
                return true;
            }

            if (maintainedProgrammeProgressData.Any() && persistedProgrammeProgressData == null)
            {
                Debug.LogError($"[{GetType().Name}]({tag}) AssetDictionariesAreEqual = false, some progress data is maintained but not persisted.");
                return false;
            }

            if (maintainedProgrammeProgressData.Count != persistedProgrammeProgressData.Count)
            {
                Debug.LogError($"[{GetType().Name}]({tag}) AssetDictionariesAreEqual = false, counts differ.");
                return false;
            }

            var maintainedProgrammeProgressDataValues = maintainedProgrammeProgressData.Values.ToArray();
            var persistedProgrammeProgressDataValues = persistedProgrammeProgressData.Values.ToArray();

            for (var index = 0; index < maintainedProgrammeProgressDataValues.Length; index++)
            {
                var maintainedUserProgress = maintainedProgrammeProgressDataValues[index];
                var persistedUserProgress = persistedProgrammeProgressDataValues[index];
                var maintainedJson = JsonConvert.SerializeObject(maintainedUserProgress);
                var persistedJson = JsonConvert.SerializeObject(persistedUserProgress);
                if (maintainedJson != persistedJson)
                {
                    Debug.LogError($"[{GetType().Name}]({tag}) AssetDictionariesAreEqual = false, UserProgressData differs.");
                    return false;
                }
            }

            return true;
        }
    }
}
#endif
