/*
 * Builds the caregiver's account panel as a grid of account tiles and passes tile and button
 * clicks out through public Action properties. Initialize wires the panel's buttons, then creates
 * tiles: in classroom mode only the signed-in profile, otherwise every stored profile. Each tile
 * shows the grade the user has in the active programme, which is the current programme if one is
 * set, else the first in the library. The panel broadcasts deletions and remove-mode requests to
 * every tile through delegates the tiles subscribe to. It mirrors a selection onto all tiles and
 * records it in AccountToEdit.
 */
using Cysharp.Threading.Tasks;
using Polyglot;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.Accounts;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.DownloadMode;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Localization;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public class AccountsPanelView : MonoBehaviour, IAccountsPanelView
    {
        [Inject] private IUserService userService;
        [Inject] private LocalizationProvider localizationProvider = default;
        [Inject] private ProgressProvider progressProvider = default;
        [Inject] private IUserDataProvider userDataProvider = default;
        [Inject] private DownloadModeModel downloadModeModel;
        [Inject] private ProgrammeLibrary programmeLibrary;

        [SerializeField] private GameObject removeConfirmationPanel;
        [SerializeField] private AccountButton accountPrefab;
        [SerializeField] private Transform accountTileGrid;

        [SerializeField] private Button addUserButton;

        [SerializeField] private Button removeUserButton;

        [SerializeField] private Button acceptConfirmationButton;
		[SerializeField] private Button cancelConfirmationButton;

        [SerializeField] private LocalizedTextMeshProUGUI removeUserConfirmationText;

        [SerializeField] private GameObject buttonPanel;

        /// <summary>
        /// Tiles in creation order. RemoveAccount and ChangeGrade find tiles here by Guid, and the
        /// first entry is selected after a removal.
        /// </summary>
        private List<AccountButton> buttonsList = new List<AccountButton>();

        public Action OnNewAccount { get; set; }
        public Action<Guid> OnEditAccount { get; set; }
        /// <summary>
        /// Each tile's remove-mode handler is appended here with += in InstantiateButton, so
        /// assigning this property later with = replaces those tile handlers.
        /// </summary>
        public Action<bool> OnTryRemove { get; set; }
        public Action<Guid> OnRemovePressed { get; set; }
        public Action OnAcceptConfirmation{ get; set; }
        public Action OnCancelConfirmation { get; set; }
        public Action OnMoreInfo { get; set; }
        public Action OnPrivacyPolicy { get; set; }
        public Action OnEditContextInformation { get; set; }
        public Action OnEditDownloadMode { get; set; }
        /// <summary>
        /// Private multicast delegate holding every tile's deletion handler, so one invoke in
        /// RemoveAccount reaches all tiles.
        /// </summary>
        private Action<Guid> OnAccountDeleted { get; set; }
        public Action<Guid,bool> OnUserSelected { get; set; }
        public Action OnBackButton { get; set; }
        public Guid AccountToEdit { get; set; }


        /// <summary>
        /// Listeners are added on every call, so calling this twice registers each click handler
        /// twice.
        /// </summary>
        public async UniTask Initialize(bool classroomMode)
        {
            acceptConfirmationButton.onClick.AddListener(OnAcceptConfirmationClick);
			cancelConfirmationButton.onClick.AddListener(OnCancelConfirmationClick);

            addUserButton.onClick.AddListener(OnNewAccountClick);

            removeUserButton.onClick.AddListener(OnTryRemoveClick);

            if (classroomMode)
            {
                await PopulateCurrentProfile();
            }
            else
            {
                await PopulateUserButtons();
            }

        }

        public void ShowButtonPanel(bool show)
        {
            buttonPanel.SetActive(show);
        }

        /// <summary>
        /// Awaits each user's progress in turn, so tiles appear in the order the profile dictionary
        /// enumerates its values.
        /// </summary>
        private async UniTask PopulateUserButtons(bool onlyCurrentUser = false)
        {
            Dictionary<Guid, UserProfileData> profilesByUserGuid = await userDataProvider.GetAllProfiles();

            // Falls back to the first programme when none is current, so grades are read from that
            // programme.
            Programme.Model.Programme activeProgramme = programmeLibrary.Programmes[0];
            if (programmeLibrary.HasCurrentProgramme)
            {
                activeProgramme = programmeLibrary.CurrentProgramme;
            }

            IProgrammeProgressProvider programmeProgress = await progressProvider.GetProgressForProgramme(activeProgramme);

            foreach (UserProfileData profile in profilesByUserGuid.Values)
            {
                Guid userGuid = profile.PlayerGuid.Value;
                UserProgressData progress = await programmeProgress.GetProgressForUser(userGuid);
                buttonsList.Add(InstantiateButton(profile.PlayerName.Value, progress.PlayerGrade.Value, userGuid));
            }
        }

        private async UniTask PopulateCurrentProfile()
        {

            Programme.Model.Programme activeProgramme = programmeLibrary.Programmes[0];
            if (programmeLibrary.HasCurrentProgramme)
            {
                activeProgramme = programmeLibrary.CurrentProgramme;
            }

            IProgrammeProgressProvider programmeProgress = await progressProvider.GetProgressForProgramme(activeProgramme);

            // Uses the signed-in profile from the user service rather than the stored profile
            // list.
            UserProfileData userProfile = userService.Profile;
            Guid userGuid = userProfile.PlayerGuid.Value;
            UserProgressData progress = await programmeProgress.GetProgressForUser(userGuid);

            buttonsList.Add(InstantiateButton(userProfile.PlayerName.Value, progress.PlayerGrade.Value, userGuid));
        }

        private AccountButton InstantiateButton(string username, int grade, Guid playerGuid)
        {
            AccountButton button = Instantiate(accountPrefab, accountTileGrid);
            // The last argument is true only for the tile whose Guid matches the signed-in
            // profile.
            button.Initialize(username, grade, playerGuid, playerGuid == userService.Profile.PlayerGuid.Value);
            button.OnRemoveButtonPressed = OnRemoveClick;
            button.OnEditButtonPressed = OnEditAccountClick;
            // Selection uses += while remove and edit use =, so a tile's selection can have other
            // listeners besides this panel.
            button.OnUserSelected += OnUserSelectedToggle;
            OnAccountDeleted += button.OnAccountDeleted;
            OnTryRemove += button.OnTryRemoveClick;

            return button;
        }

        /// <summary>
        /// Sends the selection to every tile so each can update its own state. For example,
        /// selecting B among tiles A, B and C calls all three with B's Guid, then raises
        /// OnUserSelected and stores B in AccountToEdit.
        /// </summary>
        private void OnUserSelectedToggle(Guid guid, bool active)
        {
            foreach(AccountButton button in buttonsList)
            {
                button.OnUserSelectedCallback(guid, active);
            }

            OnUserSelected?.Invoke(guid,active);
            AccountToEdit = guid;
        }

        private void OnAcceptConfirmationClick()
        {
            OnAcceptConfirmation?.Invoke();
        }

        private void OnCancelConfirmationClick()
        {
            OnCancelConfirmation?.Invoke();
        }

        private void OnTryRemoveClick()
        {
            // Always passes true, which reaches each tile's handler and any outside subscriber.
            OnTryRemove?.Invoke(true);
        }

        private void OnNewAccountClick()
        {
            OnNewAccount?.Invoke();
        }

        /// <summary>
        /// AccountToEdit is set before the event fires, so handlers can read the chosen account
        /// from it.
        /// </summary>
        private void OnEditAccountClick(Guid userId)
        {
            AccountToEdit = userId;
            UnityEngine.Debug.Log("Account to edit " +  AccountToEdit.ToString());
            OnEditAccount?.Invoke(userId);
        }

        private void OnRemoveClick(Guid userId)
        {
            OnRemovePressed?.Invoke(userId);
        }


        public void ShowRemoveConfirmation(bool active, string username)
        {
            // Parameters are set before the panel is toggled, so the text is formatted with the
            // given username even when hiding.
            removeUserConfirmationText.SetParameters(username);
            removeConfirmationPanel.SetActive(active);
        }

        /// <summary>
        /// Tiles are notified first, then the matching tile is deactivated rather than destroyed
        /// and dropped from the list. For example, removing B from A, B, C leaves A and C and
        /// selects A. Tiles stay subscribed to OnAccountDeleted after removal.
        /// </summary>
        public void RemoveAccount(Guid id)
        {
            OnAccountDeleted?.Invoke(id);

            // find the right button and remove it
            int index = buttonsList.FindIndex(x => x.Guid == id);
            buttonsList[index].gameObject.SetActive(false);
            buttonsList.RemoveAt(index);

            if (buttonsList.Count > 0)
            {
                buttonsList[0].SelectButton();
            }
        }

        /// <summary>
        /// Updates every tile whose Guid matches, and does nothing if none match.
        /// </summary>
        public void ChangeGrade(Guid guid, int grade)
        {
            foreach(AccountButton button in buttonsList)
            {
                if(button.Guid == guid)
                {
                    button.ChangeGrade(grade);
                }
            }
        }
    }
}
