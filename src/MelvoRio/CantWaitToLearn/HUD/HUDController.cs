/*
 * Runs the in-game heads-up display. On Start it hides the settings modal, binds the HUD,
 * caregiver-lock and settings-modal buttons to handlers through UniRx pointer-click streams tied
 * to this object's lifetime, prepares the programme-switch button, and listens for
 * CelebrationClosedEvent until OnDestroy. Most navigation handlers follow one pattern: play a
 * click, show the global fade loader, await work on the user, progress or remote-content services,
 * then load a scene and hide the loader. Advancing a grade and leaving the dashboard both check
 * whether grade content needs downloading first, and stop with the loader hidden unless the
 * download finishes. The next-grade button check and GotoNextGrade both cap the grade number at 4.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Syvovo.Events;
using Syvovo.ScreenTransition;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Authentication;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Celebration;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.DownloadableContent;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Onboarding;
using MelvoRio.CantWaitToLearn.Programme.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.HUD
{
    /// <summary>
    /// All collaborators arrive through Zenject field injection. OnBackButton lets the owner of the
    /// HUD react to the map button.
    /// </summary>
    public class HUDController : MonoBehaviour
    {
        [Inject] private HUDView                     HUDview;
        [Inject] private Modals.SettingsModal        settingsModal;
        [Inject] private NotificationDialog          notificationModal;
        [Inject] private CaregiverLockView           caregiverlockView;
        [Inject] private CaregiverLockController     caregiverlockController;
        [Inject] private ZenjectSceneLoader          sceneLoader;
        [Inject] private IEventDispatcher            eventDispatcher;
        [Inject] private IUserService                userService;
        [Inject] private AudioController             audioController;
        [Inject] private FeedbackCharactersConfig    charactersConfig;
        /// <summary>
        /// Resolved by its binding Id, so a FadeLoaderView bound without that Id is not injected
        /// here.
        /// </summary>
        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected FadeLoaderView                     globalLoaderView;
        [Inject] private readonly IRemoteContentService remoteContentService;
        [Inject] private ProgrammeLibrary             programmeLibrary;
        [Inject] private ProgressProvider             progressProvider;
        
        [Inject] private readonly RequestProgrammeChangeCommand.Factory   requestProgrammeChangeCommandFactory;
        [Inject] private LaunchDownloadableContentCommand.Factory         launchDownloadContentFactory;
        [Inject] private GameContextController        gameContextController;
        [Inject] private GoogleDataService            googleDataService;
        [Inject] private FeatureFlags                 featureFlags;
        [Inject] private readonly EndOfYearCelebrationCommand.Factory endOfYearCelebrationCommandFactory;
        [Inject] private IGradeDataProvider           gradeDataProvider;

        private IDisposable downloadBackDisposable;
        private IDisposable downloadConfirmDisposable;

        /// <summary>
        /// Invoked by the map button handler while the loader is up and before it hides. A null
        /// value is skipped.
        /// </summary>
        public Action OnBackButton { get; set; }

        /// <summary>
        /// Subscribe reads the injected views and services. InitProgrammeButton renames the switch
        /// button, and SwitchProgramme later reads that name as its target programme id.
        /// </summary>
        private void Start()
        {
            settingsModal.Hide();
            Subscribe();
            InitProgrammeButton();

            eventDispatcher.AddEventListener<CelebrationClosedEvent>(HandleCelebrationClosedEvent);
        }

        /// <summary>
        /// Removes the listener added in Start, so the dispatcher keeps no handler for a destroyed
        /// HUD.
        /// </summary>
        private void OnDestroy() {
            eventDispatcher.RemoveEventListener<CelebrationClosedEvent>(HandleCelebrationClosedEvent);
        }

        /// <summary>
        /// The button is deactivated before the view is asked to show it, so ShowDiplomaButton
        /// always starts from a hidden button.
        /// </summary>
        public void AwardDiploma() {
            HUDview.DiplomaButton.gameObject.SetActive(false);
            HUDview.ShowDiplomaButton();
        }

        public async UniTask ShowDiplomaButtonAfterCelebration() {

            HUDview.DiplomaButton.gameObject.SetActive(false);

            await Task.Delay(TimeSpan.FromSeconds(.5)); // Wait for animations to end

            // Two awaits: the first resolves the progress provider for the current programme, and
            // the second resolves the progress record for the signed-in player's guid.
            UserProgressData progressForUser = await (await progressProvider.GetProgressForCurrentProgramme()).GetProgressForUser(userService.Profile.PlayerGuid.Value);
            string currentGradeId = userService.CurrentGradeConfig.GradeId;

            // The grade id comes from the current grade config, not from the progress record. The
            // diploma button returns only when that grade is marked completed; otherwise it stays
            // hidden.
            if(progressForUser.CompletedGrade(currentGradeId)) {
                HUDview.ReturnDiplomaButton();
            }
        }

        /// <summary>
        /// Hides the next-grade button up front. The button is shown again only when the current
        /// grade is completed and the next grade number is at most 4.
        /// </summary>
        public async UniTask InitNextGradeButton() {
            HUDview.NextGradeButton.gameObject.SetActive(false);

            UserProgressData progressForUser = await (await progressProvider.GetProgressForCurrentProgramme()).GetProgressForUser(userService.Profile.PlayerGuid.Value);
            string currentGradeId = userService.CurrentGradeConfig.GradeId;

            // Example: PlayerGrade 2 gives nextGradeNumber 3. If the current grade is completed, 3
            // <= 4 passes and the view receives the programme id and 2 (nextGradeNumber - 1).
            // PlayerGrade 4 gives 5, which fails the check and leaves the button hidden.
            int nextGradeNumber = progressForUser.PlayerGrade.Value + 1;

            bool completedCurrentGrade = progressForUser.CompletedGrade(currentGradeId);
            bool exceedsMaxGrades = nextGradeNumber <= 4;

            if(completedCurrentGrade && exceedsMaxGrades) {
                HUDview.ShowNextGradeButton( programmeLibrary.CurrentProgramme.Id, nextGradeNumber - 1 );
            }

        }

        /// <summary>
        /// Fills in the player name and avatar, then prepares the switch button. Its GameObject
        /// name is set to the id of the other programme, and the child icon for the current
        /// programme is hidden.
        /// </summary>
        private void InitProgrammeButton()
        {
            HUDview.SetUsernameText(userService.Profile.PlayerName.Value);
            HUDview.SetProfileAvatar(userService.Profile.PlayerAvatarId.Value);
            // Only these two programme ids are handled. For any other id the button keeps its
            // existing name and all of its child icons.
            if( programmeLibrary.CurrentProgramme.Id == "ua-uk-math" )
            {
                HUDview.SwitchProgrammeButton.gameObject.name = "ua-uk-reading";
                
                // Iterating a Transform visits only its direct children. The first child named
                // math is hidden and the loop stops there.
                foreach (Transform transform in HUDview.SwitchProgrammeButton.gameObject.transform)
                {
                    if (transform.name == "math")
                    {
                        transform.gameObject.SetActive(false);
                        break;
                    }
                }
            }
            // This is a separate if rather than else-if. The two ids differ, so at most one of the
            // two branches runs.
            if( programmeLibrary.CurrentProgramme.Id == "ua-uk-reading" )
            {
                HUDview.SwitchProgrammeButton.gameObject.name = "ua-uk-math";
                
                foreach (Transform transform in HUDview.SwitchProgrammeButton.gameObject.transform)
                {
                    if (transform.name == "reading")
                    {
                        transform.gameObject.SetActive(false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Declared async void to fit the dispatcher's void listener signature, so the dispatcher
        /// does not wait for the steps below.
        /// </summary>
        private async void HandleCelebrationClosedEvent(CelebrationClosedEvent evt) {
            // Hides the next-grade button before the diploma button is handled. The extra
            // half-second delay lets that animation settle before InitNextGradeButton decides
            // whether to show the next-grade button again.
            HUDview.NextGradeButton.gameObject.SetActive(false);
            await ShowDiplomaButtonAfterCelebration();
            await Task.Delay(TimeSpan.FromSeconds(.5)); // Wait for animations to end
            await InitNextGradeButton();


            // The user's progress is fetched again before Save is awaited on the same provider;
            // the fetched record itself is not kept.
            User.Models.UserProfileData userProfile = userService.Profile;
            IProgrammeProgressProvider programmeProgress = await progressProvider.GetProgressForCurrentProgramme();
            await programmeProgress.GetProgressForUser(userProfile.PlayerGuid.Value);

            await programmeProgress.Save();
        }

        /// <summary>
        /// Each subscription is bound with AddTo(this), so UniRx disposes it when this component's
        /// GameObject is destroyed.
        /// </summary>
        private void Subscribe()
        {
            // PlayerAvatarId is observed rather than read once, so later avatar changes update the
            // HUD image too.
            userService.Profile.PlayerAvatarId.Subscribe(
                (id) =>
                {
                    HUDview.SetProfileAvatar(id);
                }).AddTo(this);

            // Which logout path runs depends on classroom mode; see SwitchUserButtonClicked.
            HUDview.SwitchAccountButton.OnPointerClickAsObservable().
                Subscribe(async (x) => await SwitchUserButtonClicked()).
                AddTo(this);

            // Forget starts SwitchProgramme without awaiting it inside the click stream.
            HUDview.SwitchProgrammeButton.OnPointerClickAsObservable().
                Subscribe((x) => SwitchProgramme().Forget()).
                AddTo(this);
            
            // Turns the interaction blocker off, then starts the end-of-year celebration command
            // without awaiting it.
            HUDview.DiplomaButton.OnPointerClickAsObservable().
                Subscribe(x=>
                {
                    HUDview.SetInteractionBlockerEnabled(false);
                    audioController.PlayOneShot(AudioIds.Click, 1);
                    endOfYearCelebrationCommandFactory.Create().OpenForCurrent().Forget();
                }).AddTo(this);
            
            HUDview.NextGradeButton.OnPointerClickAsObservable().
                Subscribe(x=>
                {
                    audioController.PlayOneShot(AudioIds.Click, 1);
                    GotoNextGrade().Forget();
                }).AddTo(this);

            // Leaving the caregiver lock happens behind the loader. It restores the settings
            // button, hides the lock, switches the change-grade images back to the profile
            // variant, and closes the settings panel with a 0 duration before the loader hides.
            HUDview.CaregiverLockBackButton.OnPointerClickAsObservable().
                Subscribe((x) =>
                {
                    audioController.PlayOneShot(AudioIds.Click, 1);
                    globalLoaderView.ShowWithDelay( 0.1f ).Then( ()=>
                    {
                        HUDview.SettingsButton.gameObject.SetActive(true);
                        caregiverlockView.gameObject.SetActive(false);
                        HUDview.ChangeGradeProfileImage.gameObject.SetActive(true);
                        HUDview.ChangeGradeHomeImage.gameObject.SetActive(false);
                        HUDview.ShowGameworldSettings(false, 0f);
                        globalLoaderView.Hide();
                    });
                }).
                AddTo(this);

            // Closes the settings panel with a 0.4 duration, unlike the 0 duration used when the
            // loader already covers the screen.
            HUDview.CloseSettingsButton.OnPointerClickAsObservable().
                Subscribe((x) =>
                {
                    audioController.PlayOneShot(AudioIds.Click, 1);
                    HUDview.ShowGameworldSettings(false, 0.4f);
                }).
                AddTo(this);

            // OnBackButton and the loader hide run in the callback passed to Then, after the 0.1
            // delayed show.
            HUDview.MapButton.OnPointerClickAsObservable().
                Subscribe((x) =>
                {
                    audioController.PlayOneShot(AudioIds.Click, 1);
                    globalLoaderView.ShowWithDelay( 0.1f ).Then( ()=>
                    {
                        OnBackButton?.Invoke();
                        globalLoaderView.Hide();
                    } );
                }).
                AddTo(this);

            HUDview.UserDashboardBackButton.OnPointerClickAsObservable().
                Subscribe((x) =>
                {
                    audioController.PlayOneShot(AudioIds.Click, 1);
                    LeaveSettings().Forget();
                }).
                AddTo(this);

            HUDview.SettingsButton.OnPointerClickAsObservable().
                Subscribe((x) =>
                {
                    audioController.PlayOneShot(AudioIds.Click, 1);
                    HUDview.ToggleGameworldSettings();
                }).
                AddTo(this);
            
            HUDview.CaregiverButton.OnPointerClickAsObservable().
                Subscribe(x=> CaregiverButtonPushed().Forget()).
                AddTo(this);

            // Only a true emission from the caregiver lock continues; false values are ignored.
            // The caregiver panel then loads behind the loader, which is not hidden here.
            caregiverlockController.OnCorrectAnswerAfterFeedback.Subscribe((x) =>
            {
                if(x == true)
                {
                    globalLoaderView.ShowWithDelay( 0.1f ).Then( ()=>
                    {
                        GotoCaregiverPanelView();
                    } );
                }
            }).AddTo(this);

            SubscribeSettingsButtons();
        }

        /// <summary>
        /// Reads the player's grade, raises it by one and reloads the gameworld scene. If the next
        /// grade's content needs downloading, the download must finish before the grade is written.
        /// </summary>
        private async UniTask GotoNextGrade() {

            Guid userGuid = userService.Profile.PlayerGuid.Value;
            IProgrammeProgressProvider programmeProgress = await progressProvider.GetProgressForCurrentProgramme();
            UserProgressData progressForUser =  await programmeProgress.GetProgressForUser(userGuid);

            int nextGradeNumber = progressForUser.PlayerGrade.Value + 1;
            string nextGradeId = Grades.Grade.IdFromNumber(nextGradeNumber);

            // Example: PlayerGrade 4 gives 5. That value is logged and the method returns without
            // changing the grade or touching the loader.
            if(nextGradeNumber > 4) {
                Debug.LogError($"[{GetType().Name}] GotoNextGrade - Cannot go to grade {nextGradeNumber} as there is no such grade.");
                return;
            }

            Programme.Model.Programme currentProgramme = programmeProgress.Programme;

            if (remoteContentService.GradeNeedsDownload(currentProgramme, nextGradeId)) {
                // The confirmation command takes a map from programme to grade ids. Here it holds
                // one entry containing only the next grade.
                Dictionary<Programme.Model.Programme, List<string>> downloadData = new Dictionary<Programme.Model.Programme, List<string>>() {
                    { currentProgramme, new List<string>() { nextGradeId } }
                };
                DownloadContentResult result = await launchDownloadContentFactory.Create().ExecuteDownloadConfirmationForGrades( true,  downloadData);

                // Any state other than DownloadFinished hides the loader and returns, leaving the
                // player's grade unchanged.
                if( result.State != DownloadContentResult.ResultState.DownloadFinished ) {
                    await globalLoaderView.HideAsync();
                    return;
                }
                await userService.SetPlayerGrade(userGuid, nextGradeNumber);


            } else {
                // Next grade exists or doesn't need downloading - increment the player grade and move overworld
                await userService.SetPlayerGrade(userGuid, nextGradeNumber);
            }

            // GameworldScene is read only after SetPlayerGrade has been awaited on either branch.
            // The loader hide is awaited after the load call.
            sceneLoader.LoadScene(userService.GameworldScene);
            await globalLoaderView.HideAsync();
        }
        
        /// <summary>
        /// In classroom mode the user is logged out to ChooseContext; otherwise they go to the
        /// Accounts scene.
        /// </summary>
        private async UniTask SwitchUserButtonClicked()
        {
            if( gameContextController.IsInClassroomMode )
            {
                await LogOutGoogleClassroom();
            }
            else
            {
                await SwitchUser();
            }
        }
        
        /// <summary>
        /// Plays the click itself and shows the loader after a 0.1 delay. It then awaits logout,
        /// resets the Google data service, and loads Accounts with the loader still shown.
        /// </summary>
        private async UniTask SwitchUser()
        {
            audioController.PlayOneShot(AudioIds.Click, 1);
            await globalLoaderView.ShowWithDelayAsync(.1f);
            await userService.LogOut();
            googleDataService.Reset();
            sceneLoader.LoadScene("Accounts");
        }
        
        /// <summary>
        /// Shows the loader without delay and awaits the async load of ChooseContext; no click
        /// sound plays on this path.
        /// </summary>
        private async UniTask LogOutGoogleClassroom()
        {
            await globalLoaderView.ShowAsync();
            await userService.LogOut();
            googleDataService.Reset();
            await sceneLoader.LoadSceneAsync("ChooseContext");
        }

        /// <summary>
        /// A teacher in classroom mode skips the lock and goes straight to the caregiver panel.
        /// Everyone else gets the lock view, with the settings panel closed and the settings button
        /// hidden.
        /// </summary>
        private async UniTask CaregiverButtonPushed()
        {
            await globalLoaderView.ShowWithDelayAsync( 0.1f );
            if( gameContextController.IsInClassroomMode && userService.Profile.IsTeacher )
            {
                GotoCaregiverPanelView();
            }
            else
            {
                HUDview.ShowGameworldSettings(false, 0f);
                HUDview.SettingsButton.gameObject.SetActive(false);
                audioController.PlayOneShot(AudioIds.Click, 1);
                caregiverlockView.gameObject.SetActive(true);
                // The loader hide is not awaited, because the lock view is already active beneath
                // it.
                globalLoaderView.HideAsync().Forget();
            }
        }

        /// <summary>
        /// Before returning from the dashboard, checks that the user's current grade content is
        /// present. If a needed download does not finish, the method returns early, the dashboard
        /// back button stays visible and the map button stays hidden.
        /// </summary>
        private async UniTask LeaveSettings()
        {
            await globalLoaderView.ShowAsync();

            Programme.Model.Programme currentProgramme = programmeLibrary.CurrentProgramme;

            Guid userGuid = userService.Profile.PlayerGuid.Value;
            // The grade id is read from the progress provider for the current programme, not from
            // CurrentGradeConfig as the diploma and next-grade checks do.
            string currentGradeId = await (await progressProvider.GetProgressForCurrentProgramme()).GetCurrentUserGradeId(userGuid);

            if (remoteContentService.GradeNeedsDownload(currentProgramme, currentGradeId)) {
                Dictionary<Programme.Model.Programme, List<string>> downloadData = new Dictionary<Programme.Model.Programme, List<string>>() {
                    { currentProgramme, new List<string>() { currentGradeId } }
                };
                DownloadContentResult result = await launchDownloadContentFactory.Create().ExecuteDownloadConfirmationForGrades( true,  downloadData );

                if( result.State != DownloadContentResult.ResultState.DownloadFinished ) {
                    await globalLoaderView.HideAsync();
                    return;
                }
            } 
            // Reached when no download was needed or the download finished. Swaps the dashboard
            // back button out for the map button.
            HUDview.UserDashboardBackButton.gameObject.SetActive(false);
            HUDview.MapButton.gameObject.SetActive(true);
            await globalLoaderView.HideAsync();
        }

        /// <summary>
        /// Closes settings, changes programme and reloads the matching scene. The loader is only
        /// hidden at the end.
        /// </summary>
        private async UniTaskVoid SwitchProgramme()
        {
            audioController.PlayOneShot(AudioIds.Click, 1);
            HUDview.SettingsButton.gameObject.SetActive(false);
            HUDview.ShowGameworldSettings(false, 0.4f);
            
            // The target id is whatever name the switch button's GameObject carries, as set by
            // InitProgrammeButton for the two known programmes.
            Programme.Model.Programme newProgramme = programmeLibrary.GetProgrammeById(HUDview.SwitchProgrammeButton.gameObject.name);

            // The change is awaited before choosing a scene, so IsUserOnboardedAt and
            // GameworldScene are read after the command has run.
            await requestProgrammeChangeCommandFactory.Create(newProgramme).Execute(true);

            // Users not onboarded at this id are sent to the Onboarding scene instead of the
            // gameworld.
            if( userService.IsUserOnboardedAt( "cutscene-onboarding-001" ) )
            {
                sceneLoader.LoadScene( userService.GameworldScene );

            }
            else
            {
                sceneLoader.LoadScene("Onboarding");
            }
           
            await globalLoaderView.HideAsync();
        }

        /// <summary>
        /// Shared by the lock's correct-answer stream and the teacher shortcut in
        /// CaregiverButtonPushed. It loads CaregiverMenu and leaves the global loader shown.
        /// </summary>
        public void GotoCaregiverPanelView()
        {
            caregiverlockView.gameObject.SetActive(false);
            HUDview.SettingsButton.gameObject.SetActive(false);
            HUDview.GameMap.gameObject.SetActive(false);
            sceneLoader.LoadScene("CaregiverMenu");
        }

        /// <summary>
        /// Shows the dashboard back button in place of the map button; the Guid argument is not
        /// read.
        /// </summary>
        private void OnEditAccount(Guid obj)
        {
            HUDview.UserDashboardBackButton.gameObject.SetActive(true);
            HUDview.MapButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Makes the same swap as OnEditAccount; the bool argument is not read.
        /// </summary>
        private void OnNewAccount(bool useless)
        {
            HUDview.UserDashboardBackButton.gameObject.SetActive(true);
            HUDview.MapButton.gameObject.SetActive(false);
        }

        private void OnUserSelected()
        {
            HUDview.SetUsernameText(userService.Profile.PlayerName.Value);
        }

        /// <summary>
        /// Every settings-modal button plays the click and the pulse animation. Close, register and
        /// change-registration then hide the modal; sfx and music flip their mute flags instead.
        /// </summary>
        private void SubscribeSettingsButtons()
        {
            settingsModal.CloseButton.OnPointerClickAsObservable().
                Subscribe((x) =>
                {
                    AnimateButtonAndPlaySound(this.settingsModal.CloseButton.transform);
                    settingsModal.Hide();
                }).
                AddTo(this);

            settingsModal.SfxButton.OnClickAsObservable().
                Subscribe((x) =>
                {
                    AnimateButtonAndPlaySound(this.settingsModal.SfxButton.transform);
                    // Inverts the current mute flag, so each press alternates between muted and
                    // unmuted.
                    this.audioController.SfxVolume.IsMuted.Value = !this.audioController.SfxVolume.IsMuted.Value;
                }).
                AddTo(this);

            settingsModal.MusicButton.OnClickAsObservable().
                Subscribe((x) =>
                {
                    AnimateButtonAndPlaySound(this.settingsModal.MusicButton.transform);
                    this.audioController.BackgroundMusicVolume.IsMuted.Value = !this.audioController.BackgroundMusicVolume.IsMuted.Value;
                }).
                AddTo(this);

            settingsModal.RegisterButton.OnClickAsObservable().
                Subscribe((x) =>
                {
                    AnimateButtonAndPlaySound(this.settingsModal.RegisterButton.transform);
                    settingsModal.Hide();
                }).
                AddTo(this);

            settingsModal.ChangeRegistrationButton.OnClickAsObservable().
                Subscribe((x) =>
                {
                    AnimateButtonAndPlaySound(this.settingsModal.ChangeRegistrationButton.transform);
                    this.settingsModal.Hide();
                }).
                AddTo(this);
        }

        /// <summary>
        /// Shared click feedback for the settings modal buttons.
        /// </summary>
        private void AnimateButtonAndPlaySound(Transform buttonTransform)
        {
            this.audioController.PlayOneShot(AudioIds.Click, 1);
            // Kills any tween still running on this transform, so quick repeated taps restart the
            // pulse instead of stacking tweens.
            buttonTransform.DOKill();
            // Scales from 1.2 back to 1 over 0.3 seconds with OutBack easing.
            buttonTransform.DOScale(1f, 0.3f).From(1.2f, true).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Forwards to the notification dialog. The final dialog argument is always true and
        /// callers cannot change it.
        /// </summary>
        public void ShowNotification( string titleKey, string messageKey, bool allowClose = true, bool allowContinue = true, Action onClosed = null )
        {
            notificationModal.Show(titleKey, messageKey, allowClose, allowContinue, onClosed, true);
        }
    }
}
