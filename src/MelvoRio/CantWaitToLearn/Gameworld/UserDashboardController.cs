/*
 * Drives the caregiver's user dashboard for one account: its avatar, name, consent toggle, play
 * time, grade progress, competencies and the grade buttons of the programme being viewed. The
 * account is whatever AccountsPanelView.AccountToEdit holds; when no profile matches it, the
 * signed-in profile from IUserService is used instead. Grade changes come from the view's press
 * stream and go through PressedGrade, which first records the account's current grade and then
 * applies the new one, downloading the grade's content first when it is missing. Detail fields are
 * filled by SetUserData, which is started without being awaited.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using IEnumerableExtensions;
using Polyglot;
using Syvovo.ScreenTransition;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Caregiver;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.PlaySession.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    using Programme = MelvoRio.CantWaitToLearn.Programme.Model.Programme;

    public class UserDashboardController : MonoBehaviour
    {
        /// <summary>
        /// Programme whose progress and grade buttons are shown; it can differ from the library's
        /// current programme.
        /// </summary>
        private Programme ViewingProgramme;
        /// <summary>
        /// Grade number recorded by StoreGradeSelect before a change, used to restore the highlight
        /// if the download does not finish.
        /// </summary>
        private Dictionary<string, int> LastSelectedGradeByProgramme = new Dictionary<string, int>();

        [Inject] private AvatarSelectionView avatarView;
        [Inject] private UserDashboardView dashboardView;
        [Inject] private IUserService userService;
        [Inject] private IUserDataProvider userDataProvider;
        [Inject] private AccountsPanelView caregiverPanelView;
        [Inject] private PlaySessionController playSessionController;
        [Inject] private ProgrammeLibrary programmeLibrary;
        [Inject] private readonly IRemoteContentService remoteContentService;
        [Inject] private readonly ProgressProvider progressProvider;
        [Inject] private UserDashboardView changeGradeView;
        [Inject(Id = App.LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
        [Inject] private LaunchDownloadableContentCommand.Factory launchDownloadContentFactory;

        /// <summary>
        /// Set by ShowUserDashboard; when false, grade presses and programme switches are ignored.
        /// </summary>
        bool isInteractable;

        private void Start()
        {
            ViewingProgramme = programmeLibrary.CurrentProgramme;
            // With no current programme, the first programme in the library is shown.
            if (ViewingProgramme == null)
                ViewingProgramme = programmeLibrary.Programmes[0];
            
            dashboardView.SelectProgrammeButtonBasedOnId(ViewingProgramme.Id);
            avatarView.ConfirmButtonClicked += UpdateProfileIcon;
            Subscribe();
        }

        public void ShowUserDashboard(bool show, bool isInteractable = true)
        {
            // The ?? falls back to the signed-in profile when the edited account has no stored
            // profile.
            UserProfileData userProfile = userDataProvider.GetUserProfileByPlayerGuid(caregiverPanelView.AccountToEdit) ?? userService.Profile;
            if (userProfile.PlayerAvatarId.Value != null)
            {
                dashboardView.UpdateAvatarById(userProfile.PlayerAvatarId.Value);
            }
            
            dashboardView.UpdateConsentToggleState(isInteractable);
            dashboardView.gameObject.SetActive(show);
            this.isInteractable = isInteractable;
        }

        private void Subscribe()
        {
            changeGradeView.OnButtonChangeGradePressRX
                .Subscribe(async gradeData =>
                {
                    (Guid playerId, int newGrade) = gradeData;
                    // The loader is shown and hidden without waiting for its animation, with
                    // PressedGrade awaited in between.
                    globalLoaderView.ShowAsync(instant: false).Forget();
                    await PressedGrade(playerId, newGrade);
                    globalLoaderView.HideAsync(instant: false).Forget();
                })
                .AddTo(this);
        }

        private async UniTask PressedGrade(Guid userId, int newGrade)
        {
            // When the dashboard was opened read-only nothing changes, and the loader only
            // flashes.
            if (!isInteractable)
                return;
            
            // Order matters: the current grade must be stored before HandleChangeGrade reads it
            // back.
            await StoreGradeSelect(userId, newGrade);
            await HandleChangeGrade(userId, newGrade);
        }

        private async UniTask StoreGradeSelect(Guid userId, int newGrade)
        {
            var p = await progressProvider.GetProgressForProgramme(ViewingProgramme);
            var currentGradeNumber = await p.GetCurrentUserGradeIndex(userId);
            
            // The same number is written under every programme id, so HandleChangeGrade can read
            // it whichever programme is being viewed.
            foreach (var programmeId in programmeLibrary.ProgrammeIds)
            {
                LastSelectedGradeByProgramme[programmeId] = currentGradeNumber;
            }
        }

        public async UniTaskVoid SetViewingProgramme(Programme viewingProgramme)
        {
            if (!isInteractable)
                return;
            
            ViewingProgramme = viewingProgramme;
            dashboardView.SelectProgrammeButtonBasedOnId(ViewingProgramme.Id);
            var guid = caregiverPanelView.AccountToEdit;
            
            var p = await progressProvider.GetProgressForProgramme(ViewingProgramme);
            // Grade numbers start at 1 while button indexes start at 0, so grade 3 highlights
            // button 2.
            var gradeNumber = await p.GetCurrentUserGradeIndex(guid);
            SetUserData(caregiverPanelView.AccountToEdit).Forget();
            SetButtonBackgroundColorToSelected(gradeNumber - 1);
        }

        public void ShowAvatarSelection()
        {
            UserProfileData player = userDataProvider.GetUserProfileByPlayerGuid(caregiverPanelView.AccountToEdit);
            // When no profile matches, the signed-in profile from the user service is edited
            // instead.
            UserProfileData playerOrDefaultIfEditingTheGameOwner = player == null ? userService.Profile : player;

            avatarView.SetAccountToEdit(playerOrDefaultIfEditingTheGameOwner.PlayerGuid.Value);
            avatarView.SelectAvatarById(playerOrDefaultIfEditingTheGameOwner.PlayerAvatarId.Value);
            avatarView.gameObject.SetActive(true);
        }

        private void UpdateProfileIcon(Guid guid)
        {
            // Ignores the guid and reads the avatar id that the selection view now holds.
            dashboardView.UpdateAvatarById(avatarView.GetSelectedAvatarId());
        }
        
        /// <summary>
        /// Not awaited by callers, so the fields fill in after the call returns; a null profile
        /// falls back to the game owner's profile.
        /// </summary>
        private async UniTaskVoid SetUserData(Guid guid)
        {
            var progressForCurrentProgramme = await progressProvider.GetProgressForProgramme(ViewingProgramme);
            UserProgressData playerProgrammeProgress = await progressForCurrentProgramme.GetProgressForUser(guid);

            UserProfileData playerProfile = userDataProvider.GetUserProfileByPlayerGuid(guid) ?? userService.Profile;

            float percentageOfCurrentGradeFinished = await progressForCurrentProgramme.GetGradeProgress(guid);
            // Only a live session that belongs to this player adds its running duration.
            bool isPlayerInPlaySession = playSessionController.CurrentPlaySession != null 
                                         && guid == playSessionController.CurrentPlaySession.PlayerGuid;
            TimeSpan currentSessionTime = isPlayerInPlaySession
                ? playSessionController.CurrentPlaySession.Duration
                : TimeSpan.Zero;
            
            TimeSpan timePlayed = TimeSpan.Zero;
            var progressForUser = await progressForCurrentProgramme.GetProgressForUser(guid);
            if (progressForUser != null)
                timePlayed = progressForUser.TotalPlaytime.Value;

            
            // Example: 2 h of stored playtime plus a 15 min live session shows 2 h 15 min.
            TimeSpan time = timePlayed + currentSessionTime;

            int grade = playerProgrammeProgress.PlayerGrade.Value;
            dashboardView.SetGradeProgress(grade,percentageOfCurrentGradeFinished);
            dashboardView.SetTimePlayed(time);
            dashboardView.SetName(playerProfile.PlayerName.Value);
            dashboardView.SetConsentToggle(playerProfile.PlayerConsentPrefs.Value);
            // Competencies for the player's current grade, or an empty list when that grade has
            // none recorded.
            List<string> comp = playerProgrammeProgress.GradeCompetenciesLearned.TryGetValue(grade, out var gradeCompetencies)
                ? gradeCompetencies
                : new List<string>();
            dashboardView.SetCompetencies(comp);

            UpdateGradeButtons();
        }

        public async UniTask<bool> HandleChangeGrade(Guid userId, int newGrade)
        {
            var gradeId = Grade.IdFromNumber(newGrade);
            // Reads the grade saved by StoreGradeSelect, which PressedGrade runs before this
            // method.
            var currentGradeNumber = LastSelectedGradeByProgramme[ViewingProgramme.Id];
            
            changeGradeView.GradeLabel.Key = "grade-panel-grade-only";
            // The new grade is highlighted before any download is confirmed.
            SetButtonBackgroundColorToSelected(newGrade - 1);

            if (remoteContentService.GradeNeedsDownload(ViewingProgramme, gradeId))
            {
                UpdateGradeButtons();
                var result = await launchDownloadContentFactory.Create().ExecuteDownloadConfirmationForGrades(true,
                    new Dictionary<Programme, List<string>> { [ViewingProgramme] = new List<string> { gradeId } });

                // Any result other than a finished download restores the old highlight and returns
                // false, leaving the grade unchanged.
                if (result.State != DownloadContentResult.ResultState.DownloadFinished)
                {
                    SetButtonBackgroundColorToSelected(currentGradeNumber - 1);
                    // Hides the global loader shown by the press handler before returning.
                    await globalLoaderView.HideAsync(instant: false);
                    return false;
                }

                if (result.State == DownloadContentResult.ResultState.DownloadFinished)
                {
                    UpdateGradeButtons();
                }
                await globalLoaderView.HideAsync(instant: false);
            }

            await userService.SetPlayerGrade(userId, newGrade);
            // When a current programme is set, the player's current building is cleared after the
            // grade change.
            if (programmeLibrary.HasCurrentProgramme)
            {
                await userService.SetPlayerCurrentBuilding(userId, null);
            }

            var p = await progressProvider.GetProgressForProgramme(ViewingProgramme);
            // Progress is updated for the account being edited, and then the details are refreshed
            // without waiting.
            await p.SetUserGrade(caregiverPanelView.AccountToEdit, newGrade);
            SetUserData(caregiverPanelView.AccountToEdit).Forget();
            SetButtonBackgroundColorToSelected(newGrade - 1);
            
            return true;
        }

        private void SetButtonBackgroundColorToSelected(int buttonIndex)
        {
            // Only the button whose index equals buttonIndex is selected; an index outside the
            // range, such as -1 for grade 0, deselects every button.
            foreach (var (gradeButton, index) in changeGradeView.GradeButtons.WithIndex())
            {
                gradeButton.SetSelected(buttonIndex == index);
            }
        }

        /// <summary>
        /// Switches the dashboard to another account: it refreshes that account's details,
        /// highlights its grade and records that grade for a later change.
        /// </summary>
        public async void ResetGradeView(Guid playedGuid)
        {
            caregiverPanelView.AccountToEdit = playedGuid;
            SetUserData(playedGuid).Forget();
            var p = await progressProvider.GetProgressForProgramme(ViewingProgramme);
            var currentGradeNumber = await p.GetCurrentUserGradeIndex(playedGuid);
            SetButtonBackgroundColorToSelected(currentGradeNumber - 1);
            await StoreGradeSelect(playedGuid, currentGradeNumber);
        }

        public void SubscribeToConsentToggle()
        {
            // Every call adds one more subscription, and the subscription is not tied to this
            // component's lifetime.
            dashboardView.ConsentToggle.toggle.OnValueChangedAsObservable().Subscribe(userConsents => {
                var player = userService.GetPlayerProfile(caregiverPanelView.AccountToEdit);
                if(userConsents)
                {
                    dashboardView.ToggleText.Key = "consent-flow-enabled";
                }
                else
                {
                    dashboardView.ToggleText.Key = "consent-flow-disabled";
                }
                // Consent is saved against the edited account's profile, after the label key is
                // switched to match the new state.
                userService.SetUserDataTrackingConsent(player.PlayerGuid.Value, userConsents);
            });
        }

        private void UpdateGradeButtons()
        {
            for (int i = 0; i < dashboardView.GradeButtons.Length; i++)
            {
                // Button i stands for grade number i + 1; its download icon shows when that
                // grade's content for the viewed programme still needs downloading.
                var grade = Grade.IdFromNumber(i + 1);
                var needsDownload = remoteContentService.GradeNeedsDownload(ViewingProgramme, grade);
                dashboardView.GradeButtons[i].SetDownloadIconVisible(needsDownload);
            }
        }
    }
}
