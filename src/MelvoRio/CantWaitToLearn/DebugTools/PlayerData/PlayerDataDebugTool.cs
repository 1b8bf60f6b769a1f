#if DEBUG || DEVELOPMENT_BUILD
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.FileSystem.Util;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.User.Utils;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DebugTools.PlayerData
{
    // ReSharper disable once InconsistentNaming
    public class PlayerDataDebugTool : Syvovo.DebugMenu.AbstractDebugMenuPanel
    {
        [SerializeField]
        protected Button refreshDataButton;

        [SerializeField]
        protected Button resetDataButton;

        [SerializeField]
        protected Button writeCurrentUserDataToFileButton;

        [SerializeField]
        protected Button writeAllUserDataToFileButton;

        [SerializeField]
        protected TextMeshProUGUI playerDataText;

        [SerializeField]
        protected CanvasGroup menuCanvasGroup;

        [SerializeField]
        protected GameObject waitingOnDataElement;

        [Inject]
        protected IUserService userService;

        [Inject]
        protected IUserDataProvider userDataProvider;

        [Inject]
        protected Syvovo.DebugMenu.DebugMenuManager debugMenuManager;

        [Inject]
        protected ProgrammeLibrary programmeLibrary;

        public static string ExportPath => ApplicationUtils.IsEditorOrSimulator
            ? Path.Combine(Application.dataPath, "../CwtlData/Debug")
            : Application.persistentDataPath;

        protected void Start()
        {
            debugMenuManager.AddDebugPanel(this);

            refreshDataButton.onClick.AsObservable().TakeUntilDestroy(this).Subscribe(_ => { ReadPlayerData(); });
            resetDataButton.onClick.AsObservable().TakeUntilDestroy(this).Subscribe(_ => { ResetPlayerData(); });
            writeCurrentUserDataToFileButton.onClick.AsObservable().TakeUntilDestroy(this).Subscribe(_ =>
            {
                WriteCurrentUserDataToFile();
            });
            writeAllUserDataToFileButton.onClick.AsObservable().TakeUntilDestroy(this).Subscribe(_ =>
            {
                WriteAllUserDataToFile();
            });
        }

        public override void Initialize()
        {
            playerDataText.text =
                "Click on the 'refresh player data' (green) button to read player data. This might take a while...";
        }

        protected async UniTask WaitOnData()
        {
            menuCanvasGroup.interactable = false;
            waitingOnDataElement.SetActive(true);

            await userDataProvider.GetUserProfile();

            menuCanvasGroup.interactable = true;
            waitingOnDataElement.SetActive(false);

            await UniTask.CompletedTask;
        }

        protected void ReadPlayerData()
        {
            var serializedProfile = JsonConvert.SerializeObject(userService.Profile, Formatting.Indented);
            var serializedProgress = JsonConvert.SerializeObject(userService.Progress, Formatting.Indented);
            playerDataText.text = "Profile:\n" + serializedProfile + "\n\nProgress:" + serializedProgress;
        }

        protected void ResetPlayerData()
        {
            userService.ResetProfile();
            userService.ResetProgress();

            ReadPlayerData();
        }

        private void WriteCurrentUserDataToFile()
        {
            writeCurrentUserDataToFileButton.transform.localScale = Vector3.one * 0.2f;

            var timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            var serializedProfile = JsonConvert.SerializeObject(userService.Profile, Formatting.Indented);
            var profilePath = Path.Combine(
                ExportPath,
                $"{timestamp}_UserProfileExport_{userService.Profile.PlayerGuid}_{userService.Profile.PlayerName}.json");
            profilePath.EnsureDirectoryToFilePathExists();
            File.WriteAllText(profilePath, serializedProfile);

            var programmeId = programmeLibrary?.CurrentProgramme?.Id;

            var serializedProgress = JsonConvert.SerializeObject(userService.Progress, Formatting.Indented);
            var progressPath = Path.Combine(
                ExportPath,
                $"{timestamp}_UserProgressExport_{programmeId}_{userService.Profile.PlayerGuid}_{userService.Profile.PlayerName}.json");
            progressPath.EnsureDirectoryToFilePathExists();
            File.WriteAllText(progressPath, serializedProgress);

            writeCurrentUserDataToFileButton.transform.DOScale(1f, 0.45f);
        }

        private void WriteAllUserDataToFile()
        {
            writeAllUserDataToFileButton.transform.localScale = Vector3.one * 0.2f;

            var timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            var serializedProfile =
                JsonConvert.SerializeObject(
                    JsonConvert.DeserializeObject(PlayerPrefsUtils.GetString(PlayerPrefStrings.PlayerProfile)),
                    Formatting.Indented);
            var profilePath = Path.Combine(ExportPath, $"{timestamp}_UserProfileExport_All.json");
            profilePath.EnsureDirectoryToFilePathExists();
            File.WriteAllText(profilePath, serializedProfile);

            foreach (var programme in programmeLibrary?.Programmes)
            {
                var serializedProgress = JsonConvert.SerializeObject(
                    JsonConvert.DeserializeObject(
                        PlayerPrefsUtils.GetString(
                            UserDataPlayerPrefUtils.GetPlayerProgressPlayerPrefKeyForProgramme(programme))),
                    Formatting.Indented);
                var progressPath = Path.Combine(
                    ExportPath,
                    $"{timestamp}_{programme?.Id}_UserProgressExport_All.json");
                progressPath.EnsureDirectoryToFilePathExists();
                File.WriteAllText(progressPath, serializedProgress);
            }
            
            writeAllUserDataToFileButton.transform.DOScale(1f, 0.45f);
        }
    }
}
#endif
