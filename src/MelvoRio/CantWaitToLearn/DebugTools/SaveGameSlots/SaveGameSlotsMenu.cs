#if DEBUG || DEVELOPMENT_BUILD
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Migration;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Utils;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DebugTools.SaveGameSlots
{
    // ReSharper disable once InconsistentNaming
    public class SaveGameSlotsMenu : Syvovo.DebugMenu.AbstractDebugMenuPanel
    {
        // Save game slots panel.
        [SerializeField]
        private List<SaveSlotButtonConfig> saveSlotButtons = new List<SaveSlotButtonConfig>();

        [SerializeField]
        private List<LoadSlotButtonConfig> loadSlotButtons = new List<LoadSlotButtonConfig>();

        [SerializeField]
        private bool excludeFromDebugMenu = false;

        [Inject]
        private readonly Syvovo.DebugMenu.DebugMenuManager debugManager;

        [Inject]
        private readonly ProgrammeLibrary programmeLibrary;

        [Inject]
        private readonly IUserDataProvider userDataProvider;

        [Inject]
        private readonly UserDataMigrator userDataMigrator;

        private void Start()
        {
            if (!excludeFromDebugMenu)
            {
                debugManager.AddDebugPanel(this);
            }
        }

        private void OnDestroy()
        {
            RemoveEventListeners();
        }

        public override void Initialize()
        {
            AddEventListeners();
            UpdateButtons();
        }

        private void AddEventListeners()
        {
            foreach (var saveSlotButton in saveSlotButtons)
            {
                saveSlotButton.button.onClick.AddListener(() =>
                {
                    SaveSlot(saveSlotButton.slotNumber);
                });
            }
            foreach (var loadSlotButton in loadSlotButtons)
            {
                loadSlotButton.button.onClick.AddListener(async () =>
                {
                    await LoadSlot(loadSlotButton.slotNumber);
                });
            }
        }

        private void RemoveEventListeners()
        {
            foreach (var saveSlotButton in saveSlotButtons)
            {
                saveSlotButton.button.onClick.RemoveAllListeners();
            }

            foreach (var loadSlotButton in loadSlotButtons)
            {
                loadSlotButton.button.onClick.RemoveAllListeners();
            }
        }

        private void UpdateButtons()
        {
            foreach (var loadSlotButton in loadSlotButtons)
            {
                loadSlotButton.button.interactable = HasSaveGameForSlot(loadSlotButton.slotNumber);
            }
        }

        private async UniTask LoadSlot(int slotNumber)
        {
            var profile = PlayerPrefsUtils.GetString(GetProfilePlayerPrefKeyForSlot(slotNumber));
            if (profile == null)
            {
                return;
            }
            PlayerPrefsUtils.SetString(PlayerPrefStrings.PlayerProfile, profile);

            foreach (var programme in programmeLibrary.Programmes)
            {
                var progress = PlayerPrefsUtils.GetString(GetProgressPlayerPrefKeyForSlot(slotNumber, programme));
                if (progress == null)
                {
                    PlayerPrefs.DeleteKey($"{PlayerPrefStrings.PlayerProgress}_{programme.Id}");
                    continue;
                }
                PlayerPrefsUtils.SetString($"{PlayerPrefStrings.PlayerProgress}_{programme.Id}", progress);
            }

            var migrations = PlayerPrefsUtils.GetString(GetMigrationsPlayerPrefKeyForSlot(slotNumber));
            PlayerPrefsUtils.SetString("ExecutedUserDataMigrations", migrations);

            await userDataMigrator.ExecuteMigrations();
            await userDataProvider.Reset();

            SceneManager.LoadScene("Accounts");
        }

        private void SaveSlot(int slotNumber)
        {
            var profile = PlayerPrefsUtils.GetString(PlayerPrefStrings.PlayerProfile);
            if (profile == null)
            {
                return;
            }
            PlayerPrefsUtils.SetString(GetProfilePlayerPrefKeyForSlot(slotNumber), profile);

            foreach (var programme in programmeLibrary.Programmes)
            {
                var progress = PlayerPrefsUtils.GetString($"{PlayerPrefStrings.PlayerProgress}_{programme.Id}");
                if (progress != null)
                {
                    PlayerPrefsUtils.SetString(GetProgressPlayerPrefKeyForSlot(slotNumber, programme), progress);
                }
            }

            var migrations = PlayerPrefsUtils.GetString("ExecutedUserDataMigrations");
            PlayerPrefsUtils.SetString(GetMigrationsPlayerPrefKeyForSlot(slotNumber), migrations);

            UpdateButtons();
        }

        private string GetProfilePlayerPrefKeyForSlot(int slotNumber)
        {
            return $"DEBUG_{PlayerPrefStrings.PlayerProfile}_{slotNumber}";
        }

        private string GetProgressPlayerPrefKeyForSlot(int slotNumber, Programme.Model.Programme programme)
        {
            return $"DEBUG_{PlayerPrefStrings.PlayerProgress}_{programme.Id}_{slotNumber}";
        }

        private string GetMigrationsPlayerPrefKeyForSlot(int slotNumber)
        {
            return $"DEBUG_{"ExecutedUserDataMigrations"}_{slotNumber}";
        }

        private bool HasSaveGameForSlot(int slotNumber)
        {
            return PlayerPrefs.HasKey(GetProfilePlayerPrefKeyForSlot(slotNumber));
        }

        public override void Toogle(bool isActive)
        {
            UpdateButtons();
            base.Toogle(isActive);
        }
    }
}
#endif
