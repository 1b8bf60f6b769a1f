/*
 * Drives the gameworld scene, where the player swipes between building segments, unlocks them,
 * enters them and receives minor and major upgrade gifts. Start copies lock state from saved
 * progress into the grade config, loads the view and programme assets, and wires input and
 * reactive subjects in Subscribe. It then runs OnGameworldLoaded, which checks upgrades first and
 * only then building unlocks, onboarding and the hand hint. Upgrade gifts go through
 * ActivateUpgradeGift, which emits on an opened subject and waits for a matching received subject
 * before giving interactivity back. gameworldData holds the centered segment index and id, which
 * the swiper updates and most checks read; subclasses supply programme assets and major-upgrade
 * rules through virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BezierSolution;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Syvovo.ScreenTransition;
using UniRx;
using UniRx.Diagnostics;
using UniRx.Triggers;
using UnityEngine;
using Zenject;
using Ease = DG.Tweening.Ease;
using Random = System.Random;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Runtime.CompilerServices;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Feedback;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Upgrades;


namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class GameworldController : MonoBehaviour
    {
        public delegate List<GameObject> CreateRewardGameObjectsFuncType(List<string> stringList);

        public CreateRewardGameObjectsFuncType CreateMinorUpgradeGameObjectsFunc { get; set; }

        public delegate Task OnRewardTappedType(GameObject go);

        public OnRewardTappedType OnRewardTappedFunc;

        [Inject] private IUserService userService;
        [Inject] private ZenjectSceneLoader sceneLoader;
        [Inject] private GameworldView view;
        [Inject] private RewardShowcaseView rewardShowcaseView;
        [Inject(Id = LoaderInstances.GlobalLoader)] protected FadeLoaderView globalLoaderView;
        [Inject] private AudioController audioController;
        [Inject] private IGradeDataProvider gradeDataProvider;
        [Inject] private IScoreService scoreService;
        [Inject] private IPageSwiper swiper;
        [InjectOptional] private ExerciseInteractionBlockView interactionBlocker;
        [Inject(Id="MinorUpgradeButton")] protected UpgradeButtonGiftPulse minorUpgradeButton;
        [Inject(Id="MajorUpgradeButton")] protected UpgradeButtonGiftPulse majorUpgradeButton;
        [Inject] private GameworldData gameworldData;
        [Inject] private CardRewardView cardRewardView;
        [Inject] private VirtualTeacherOnboardingView virtualTeacherOnboardingView;
        [Inject] private IUserDataProvider userDataProvider;
        [Inject] private SpritesheetProvider spritesheetProvider;
        [Inject] private IGamesPerBuildingProvider configProvider;
        [Inject] private CharacterAudioIds characterAudioIds;
        [Inject] protected IUpgradeInfoProvider upgradeInfoProvider;
        [Inject] protected FeatureFlags featureFlags;

        /// <summary>
        /// Carries the id of the building to enter; Subscribe reacts only to its first emission, so
        /// later presses in the same scene do nothing.
        /// </summary>
        public ISubject<string> OnBuildingButtonPressRx = new Subject<string>();

        /// <summary>
        /// Emits the upgrade options when a minor gift is opened; a listener must later push the
        /// chosen reward name into OnMinorUpgradeReceivedRx, or the gift task never completes and
        /// input stays blocked.
        /// </summary>
        public UniRx.Subject<MinorUpgradeStruc> OnOpenedRewardMinorRx { get; private set; } = new UniRx.Subject<MinorUpgradeStruc>();
        public UniRx.Subject<MajorUpgradeStruc> OnOpenedRewardMajorRx { get; private set; } = new UniRx.Subject<MajorUpgradeStruc>();
        /// <summary>
        /// Each name pushed here is saved as a minor reward and triggers a fresh upgrade check.
        /// </summary>
        public ISubject<string> OnMinorUpgradeReceivedRx = new Subject<string>();
        public ISubject<string> OnMajorUpgradeReceivedRx = new Subject<string>();
        public ISubject<List<GameObject>> OnMinorRewardsShownRx = new Subject<List<GameObject>>();
        /// <summary>
        /// UnlockSegment emits 1 here after a segment unlock; while CheckOnboarding's listener is
        /// attached, the first emission completes the cutscene-onboarding-002 step.
        /// </summary>
        public ISubject<int> OnUnlockedNewBuildingRx = new Subject<int>();

        /// <summary>
        /// Splits a stage's total points into equal steps, one step per minor upgrade; see
        /// GetMinorUpgradeThreshold.
        /// </summary>
        protected const int numMinorUpgradesPerBuildingStage = 5;

        /// <summary>
        /// The order matters: lock flags in the config are settled before SubscribeToSegments reads
        /// them to choose each segment's tap handler.
        /// </summary>
        protected virtual async UniTaskVoid Start()
        {
            globalLoaderView.ShowAsync(true).Forget(); //Loader will be turned off once the gameworld has loaded

            Building firstBuilding = userService.GetBuildingConfig(0);
            // If no current building was saved yet, the highest unlocked building in progress
            // becomes current, or building 0 if none is unlocked.
            if (userService.Progress.PlayerCurrentBuilding.Value == null) {
                var currentBuildingConfig = GetLastUnlockedSegmentConfig();
                await userService.SetPlayerCurrentBuilding(currentBuildingConfig.BuildingId);
            }

            // UnlockAllGames changes only the config flags and saves nothing; otherwise the config
            // flags are overwritten from saved progress.
            if(featureFlags.UnlockAllGames)
            {
                UnlockAllGames();
            }
            else
            {
                AlignBuildingConfigWithProgress();
            }
            
            upgradeInfoProvider.ConnectUpgradesConfigWithProgress();

            configProvider.GetBuildingConfig();

            // Runs after the unlock or align step, so it overrides both: before onboarding, the
            // first building is forced into the locked-but-unlockable state so the player unlocks
            // it with a tap.
            if (!userService.IsUserOnboardedAt("cutscene-onboarding-002"))
            {
                firstBuilding.IsLocked = true;
                firstBuilding.IsUnlockable = true;
            }

            // Seeds the shared view state that OnGameworldLoaded, CheckUnlockNextBuilding and the
            // hand hint read.
            gameworldData.CurrentViewId = userService.Progress.PlayerCurrentBuilding.Value;
            gameworldData.CurrentViewIndex = userService.CurrentBuildingIndex;

            // Both gift buttons start hidden; ActivateUpgradeGift also hides the pressed one
            // before showing its cloned graphic.
            minorUpgradeButton.gameObject.SetActive(false);
            majorUpgradeButton.gameObject.SetActive(false);

            // The idle and talk spritesheets are awaited before the view is built.
            await spritesheetProvider.GetSpritesheetData(CharacterAnim.Idle);
            await spritesheetProvider.GetSpritesheetData(CharacterAnim.Talk);
  
            { //Initialize the view and the programme specific assets
                await view.Initialize();
                await LoadProgrammeSpecificAssets();
            }

            //Subscribe
            Subscribe();

            // Not awaited, so the loader starts hiding while the swipe, the card animation and the
            // upgrade checks are still running.
            OnGameworldLoaded().Forget();
            
            globalLoaderView.HideAsync(false, 0.2f).Forget();
        }

        protected virtual async UniTask OnGameworldLoaded()
        {
            swiper.MovePanelToIndex(gameworldData.CurrentViewIndex).Forget(); //center panel on current building coming from
            cardRewardView.AnimtateStacksStaggeredIn(0.5f, 0).Forget();

            // CheckUpgrades is awaited, so a gift flow has finished (its received subject has
            // fired) before the next building unlock is checked and the onboarding listener is
            // attached.
            CheckZoomOutBuilding();
            await CheckUpgrades();
            CheckUnlockNextBuilding();
            CheckOnboarding();
            CheckShowUnlockHandIcon().Forget();
        }

        /// <summary>
        /// Copies IsLocked and IsUnlockable from saved progress onto the config list, looking each
        /// building up by its BuildingId, so later checks in this class can read the config alone.
        /// Every config building needs a progress entry with the same id.
        /// </summary>
        public void AlignBuildingConfigWithProgress() {
            var gradeConfig = userService.CurrentGradeConfig;
            var gradeProgress = userService.CurrentGradeProgress;

            for (int i = 0; i < gradeConfig.Buildings.Count; i++)
            {
                var bp = gradeProgress.Buildings[gradeConfig.Buildings[i].BuildingId];
                gradeConfig.Buildings[i].IsLocked = bp.IsLocked;
                gradeConfig.Buildings[i].IsUnlockable = bp.IsUnlockable;
            }
        }

        /// <summary>
        /// Clears the lock flags on every building and lesson in the current grade config; progress
        /// is left untouched.
        /// </summary>
        public void UnlockAllGames() {
            var gradeConfig = userService.CurrentGradeConfig;

            foreach(var buildingConfig in gradeConfig.Buildings)
            {
                buildingConfig.IsLocked = false;
                buildingConfig.IsUnlockable = false;
                foreach(var lesson in buildingConfig.Lessons)
                {
                    lesson.IsLocked = false;
                }
            }

        }

        /// <summary>
        /// Only after onboarding and when returning from the GamesPerBuilding scene: the zoom
        /// content starts at 1.1 and eases back to 1 over 0.4 s after a 0.1 s delay, reversing the
        /// zoom-in used when entering a building.
        /// </summary>
        private void CheckZoomOutBuilding() {
            if (userService.IsUserOnboardedAt("cutscene-onboarding-002") && userService.PreviousSceneName == "GamesPerBuilding") 
            {
                var zoomContent = view.zoomContent;
                zoomContent.transform.localScale = Vector3.one * 1.1f;
                zoomContent.transform.DOScale(1, 0.4f).SetEase(Ease.OutQuad).SetDelay(0.1f);
            }
        }

        /// <summary>
        /// Shows a minor gift without a tap: blocks input, centers the minor gift button and, after
        /// 1.2 s, runs the same gift flow as a tap on that button.
        /// </summary>
        protected virtual async UniTask UnlockMinorUpgrade()
        {
            SetInteractivity(false);

            //Await one frame to avoid the first animation in this method to be skipped/overridden due to undefined execution order.
            await UniTask.DelayFrame(1);

            // Set again after the frame so a change made by another component during that frame
            // does not leave input enabled.
            SetInteractivity(false);
            // Screen.width / 2 is integer division, e.g. 1125 gives 562; z is kept.
            minorUpgradeButton.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, minorUpgradeButton.transform.position.z);
            await UniTask.Delay(TimeSpan.FromSeconds(1.2f));
            
            await ActivateUpgradeGift(minorUpgradeButton,GetMinorUpgradeData(),OnOpenedRewardMinorRx,OnMinorUpgradeReceivedRx);
        }

        /// <summary>
        /// Returns true only when two things hold: the points in the current stage reach the next
        /// threshold, and the current major upgrade still has locked minor upgrades. Example: 100
        /// total points and 2 upgrades unlocked give a threshold of 60. With 60 points and 2 of 5
        /// unlocked it returns true; with 5 of 5 unlocked it returns false. With no current major
        /// upgrade the list is empty, that counts as all unlocked, and it returns false.
        /// </summary>
        protected bool ShouldMinorUpgradeBeUnlocked() {
            var currentStageLessonList = scoreService.GetCurrentStageLessons();
            var currentBuildingConfig = userService.CurrentBuildingConfig;

            var currentThreshold = GetMinorUpgradeThreshold(currentStageLessonList);
            var currentUnlocked = upgradeInfoProvider.GetUnlockedMinorUpgradesForCurrentBuildingStage(currentBuildingConfig).Count();

            var progressPoints = scoreService.GetProgressPointsCurrentStage(currentStageLessonList);
            Debug.Log($"[{GetType().Name}] current point progress : {progressPoints} >= {currentThreshold} (triggerthreshold) ");
            var isThresholdTobeReached = progressPoints >= currentThreshold;

            var currentMau = upgradeInfoProvider.GetCurrentMajorUpgrade(currentBuildingConfig);
            var allMinorUpgrades = currentMau?.MinorUpgrades ?? new List<MinorUpgrade>();
            
            var areAllMinorUpgradesUnlocked = currentUnlocked >= allMinorUpgrades.Count;
            if (isThresholdTobeReached)
            {
                if (!areAllMinorUpgradesUnlocked)
                {
                    return true;
                }
                else
                {
                    Debug.Log($"[{GetType().Name}] ${numMinorUpgradesPerBuildingStage} minorupgrades already unlocked but assessment not completed");
                    return false;
                } 
            }
            else
            { 
                return false;
            }
        }

        // Each programme's gameworld decides when a major upgrade is earned and how it is handed out.
        protected virtual bool ShouldMajorUpgradeBeUnlocked() => false;

        /// <summary>
        /// The default awards nothing; it runs only in overrides whose ShouldMajorUpgradeBeUnlocked
        /// returns true.
        /// </summary>
        protected virtual UniTask UnlockMajorUpgrade() => UniTask.CompletedTask;

        /// <summary>
        /// Hands out at most one upgrade per call, major before minor. A chain of minor gifts comes
        /// from the received handler in Subscribe calling this method again.
        /// </summary>
        public async UniTask CheckUpgrades()
        {
            //check MAU
            if (ShouldMajorUpgradeBeUnlocked()) {
                await UnlockMajorUpgrade();
            }
            else //check MU only one can be unlocked at a time
            {
                Debug.Log($"[{GetType().Name}] No MAU to be awarded found");
                if (ShouldMinorUpgradeBeUnlocked())
                {
                    await UnlockMinorUpgrade();
                }
            }
        }

        /// <summary>
        /// Reads the centered index, not the saved current building. For index 2 of 5 buildings it
        /// takes the id at BuildingReferences[3] and finds the config with that id; if that
        /// building is unlockable, the swipe-and-hint flow runs. On the last building nothing
        /// happens.
        /// </summary>
        protected void CheckUnlockNextBuilding() {
            var gradeConfig = userService.CurrentGradeConfig;
            var playerCurrentbuildingIndex = gameworldData.CurrentViewIndex;
            if (playerCurrentbuildingIndex + 1 < gradeConfig.Buildings.Count) {
                var nextBuildingId = string.Empty;
                nextBuildingId = gradeConfig.BuildingReferences[playerCurrentbuildingIndex + 1];
                var nextBuilding = gradeConfig.Buildings.Find(x => x.BuildingId.Equals(nextBuildingId));

                if (nextBuilding.IsUnlockable) {
                    UnlockNextBuildingProcess(playerCurrentbuildingIndex + 1).Forget();
                }
            }
        }

        /// <summary>
        /// One-shot listener: the first new-building unlock marks the onboarding step done and then
        /// disposes itself. dispose is assigned before any emission, because a UniRx Subject does
        /// not replay past values.
        /// </summary>
        private void CheckOnboarding() {
            if (!userService.IsUserOnboardedAt("cutscene-onboarding-002")) {
                IDisposable dispose = null;
                dispose = OnUnlockedNewBuildingRx.Subscribe((index) => {
                    
                    userService.SetUserOnboardedId("cutscene-onboarding-002").Forget();
                    dispose.Dispose();
                }).AddTo(this);
            }
        }

        /// <summary>
        /// Acts only when the centered building is still unlockable: the onboarding view blocks for
        /// the delay, then points a hand at that segment's button and is given a callback that
        /// turns input off.
        /// </summary>
        private async UniTaskVoid CheckShowUnlockHandIcon(float delay = 0.6f) {
            var index = gameworldData.CurrentViewIndex;
            var currentBuildingConfig = userService.GetBuildingConfig(index);
            if ( currentBuildingConfig.IsUnlockable) {
                await virtualTeacherOnboardingView.BlockAndDelay(delay);
                virtualTeacherOnboardingView.ActiveWithHandIcon(GetCurrentSegmentView().Button, ()=> {
                    SetInteractivity(false);
                });
            }
        }

        /// <summary>
        /// Hook for subclasses, awaited in Start after view.Initialize and before Subscribe; the
        /// default does nothing.
        /// </summary>
        protected virtual async UniTask LoadProgrammeSpecificAssets()
        {
            await UniTask.CompletedTask;
        }

        private void Subscribe()
        {
            // Tapping a gift button runs the gift flow with data built at the moment of the tap.
            minorUpgradeButton.button.OnPointerClickAsObservable().Subscribe(_ =>
            {
                ActivateUpgradeGift(minorUpgradeButton,GetMinorUpgradeData(),OnOpenedRewardMinorRx,OnMinorUpgradeReceivedRx).Forget();

            }).AddTo(this);

            majorUpgradeButton.button.OnPointerClickAsObservable().Subscribe(_ =>
            {
                ActivateUpgradeGift(majorUpgradeButton,GetMajorUpgradeData(),OnOpenedRewardMajorRx,OnMajorUpgradeReceivedRx).Forget();
            }).AddTo(this);

            // Saves the chosen minor reward and clears the availability flag before checking
            // again.
            OnMinorUpgradeReceivedRx.Subscribe((rewardName) => {
                userService.SetMinorUpgradeReward(rewardName);
                userService.UpgradeMinorAvailable = false;

                //spawn next upgrade animation if needed (e.g two rewards at once): now our logic is that you get new minor upgrade animation everytime your unlock
                CheckUpgrades();
            }).AddTo(this);

            OnMajorUpgradeReceivedRx.Subscribe((majorUpgradeId) => {
                // All minor upgrades of the latest unlocked major upgrade are saved before the
                // major reward itself is recorded.
                UnlockAndSaveAllMinorUpgradesOnCurrentBuilding();
                userService.SetMajorUpgradeReward(majorUpgradeId);

                userService.UpgradeMajorAvailable = false;
            }).AddTo(this);

            //Open Segment
            OnBuildingButtonPressRx.First().Subscribe((objectPressedId) => { //only the first building press enters a building
                audioController?.PlayOneShot(AudioIds.BuildingEnter);
                // The current building is set and the scene is loaded only after the global loader
                // has finished showing.
                globalLoaderView.Show(false).Then(() => {
                    userService.SetPlayerCurrentBuilding(objectPressedId);
                    sceneLoader.LoadScene("GamesPerBuilding");
                });
            }).AddTo(this);

            // Keeps gameworldData in step with the centered segment; everything that reads the
            // current view index depends on this.
            swiper.OnSwipeRX.Subscribe(viewIndex => {
                gameworldData.CurrentViewIndex = viewIndex;
                gameworldData.CurrentViewId = view.SegmentViews[viewIndex].Id;
            }).AddTo(this);

            swiper.OnSwitchActiveRX.Subscribe(active =>
            {
                if(active)
                {
                    view.ShowDots();
                }
                else
                {
                    view.HideDots();
                }
            }).AddTo(this);

            SubscribeToSegments();
        }

        /// <summary>
        /// Matches segment views to the grade config's buildings by index, so both must be in the
        /// same order, and there must be no more segments than buildings. Each segment gets one of
        /// three handlers: a one-shot unlock, enter on tap, or a shake for coming-soon and locked
        /// segments.
        /// </summary>
        public void SubscribeToSegments()
        {
            for (var i = 0; i < view.SegmentViews.Count; i++) {
                var segment = view.SegmentViews[i];
                var segmentButton = segment.Button;
                var buildings = userService.CurrentGradeConfig.Buildings;
                // IsComingSoon is tested first, so coming-soon segments never reach the unlock or
                // enter branch.
                if (!segment.IsComingSoon && buildings[i].IsLocked && buildings[i].IsUnlockable) {
                    IDisposable cancel = null;
                    // Disposed after the first tap so the unlock runs once; UnlockSegment then
                    // attaches the enter-on-tap handlers.
                    cancel = segmentButton.OnPointerClickAsObservable().Subscribe(x => {
                        UnlockSegment(segment).Forget();
                        cancel.Dispose();
                    }).AddTo(this);
                }
                else if (!segment.IsComingSoon && !userService.CurrentGradeConfig.Buildings[i].IsLocked) {
                    SubscribeBuildingToEnterOnTap(segmentButton);
                }
                else {
                    // Covers coming-soon segments and locked ones that can't be unlocked yet: the
                    // zoom content shakes 25 units sideways over 0.5 s.
                    segmentButton.OnPointerUpAsObservable().Subscribe(x => {
                        var go = view.zoomContent;
                        go.transform.DOKill();
                        go.transform.DOShakePosition(0.5f, Vector3.right * 25, 6, 0);
                    }).AddTo(this);
                }
            }
        }

        /// <summary>
        /// A tap enters a building only if no swipe started between pointer down and pointer up.
        /// Down arms enter and zooms to 1.1; a swipe start disarms it and eases back to 1; up then
        /// either zooms to 1.4 and emits the centered view id, or eases back. DOKill before each
        /// tween stops an earlier zoom from fighting the new one.
        /// </summary>
        public void SubscribeBuildingToEnterOnTap(Button buildingButton) {
            bool enter = false;
            var zoomContent = view.zoomContent;
            buildingButton.OnPointerDownAsObservable().Subscribe(x => {
                //e.g. village "Slice" zoom
                zoomContent.transform.DOKill();
                zoomContent.transform.DOScale(1.1f, 0.4f).SetEase(Ease.OutQuad).SetDelay(0.15f);
                enter = true;
            }).AddTo(this);

            swiper.OnSwipeStartRX.Subscribe(x => { //e.g. village "Slice" zoom
                zoomContent.transform.DOKill();
                zoomContent.transform.DOScale(1f, 0.4f).SetEase(Ease.OutQuad);
                enter = false;
            }).AddTo(this);

            buildingButton.OnPointerUpAsObservable().Subscribe(x => {
                // A release that ends a drag is ignored; the swipe-start handler has already reset
                // the zoom.
                if (x.dragging) { return; }
                //e.g. village "Slice" but always
                zoomContent.transform.DOKill();
                if (enter) {
                    zoomContent.transform.DOScale(1.4f, 0.5f).SetEase(Ease.Linear);
                    // Emits the centered building's id rather than an id tied to this button.
                    OnBuildingButtonPressRx.OnNext(gameworldData.CurrentViewId);
                }
                else
                {
                    zoomContent.transform.DOScale(1f, 0.6f).SetEase(Ease.InOutQuad);
                }
            }).AddTo(this);

        }

        /// <summary>
        /// Hook for programmes whose major upgrade changes assets; the default does nothing.
        /// </summary>
        protected virtual async UniTask PreMajorUpgradeAction(string majorUpgradeId)
        { //Different programmes have different MAU asset transformations, if so, this class needs overriding
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Returns a task that completes only when onReceveidGiftRX emits, which also restores
        /// input. The pressed gift button is hidden and its graphic cloned under it; the clone is
        /// shown in the showcase, made tappable, and destroyed after its open animation. The tap
        /// subscription is tied to the clone's lifetime.
        /// </summary>
        protected UniTask ActivateUpgradeGift<T>(UpgradeButtonGiftPulse upgradeGift,T data, ISubject<T> onOpenGiftRX, ISubject<string> onReceveidGiftRX)
        {
            var taskCompletionSource = new UniTaskCompletionSource();
            SetInteractivity(false);

            upgradeGift.gameObject.SetActive(false);

            LaunchShowcaseRewardIcon();
            
            async void LaunchShowcaseRewardIcon()
            {
                var rewardIconShow = Instantiate(upgradeGift.graphicGO, upgradeGift.transform);
                rewardIconShow.name = "rewardIconShow";
                rewardIconShow.transform.localPosition = Vector3.zero;
                Button rewardIconShowButton = rewardIconShow.GetComponent<Button>();
                rewardIconShowButton.interactable = false;
                
                //1. Animate
                await rewardShowcaseView.Show(rewardIconShow);
                rewardIconShowButton.interactable = true;
                var buttonFeedback = rewardIconShow.GetComponent<ButtonFeedback>();
                buttonFeedback.SetStartScaleAtCurrent();
                buttonFeedback.scaleMultiplier = 1.11f;
                
                //2. interaction
                var onButtonTap = rewardIconShowButton.OnPointerClickAsObservable().Where(_=>rewardIconShowButton.interactable).Subscribe(async _ =>
                {
                    // Disabled first so the Where filter drops further taps and the gift opens
                    // only once.
                    rewardIconShowButton.interactable = false;
                    await OnTapRewardIconShowButton();
                    Destroy(rewardIconShow);
                });
                
                onButtonTap.AddTo(rewardIconShow);
                
                //3. open the gift with an animation and hand out its data
                async UniTask OnTapRewardIconShowButton()
                {
                    await Opened();
                    
                    async UniTask Opened()
                    {
                        audioController.PlaySfx(AudioIds.MeterFill);
                        var sequence = DOTween.Sequence();
                        // The showcase grows to 1.5 times its scale in 0.2 s, pauses 0.1 s, then
                        // hides with the reward.
                        sequence.Append(rewardShowcaseView.transform.DOScale(rewardShowcaseView.transform.localScale * 1.5f, 0.2f).SetEase(Ease.OutQuad));
                        sequence.AppendInterval(0.1f);
                        sequence.AppendCallback(() => { rewardShowcaseView.HideWithReward();   }); 
                        sequence.Play();
                        // Subscribed before the data is emitted, so a listener that replies
                        // synchronously from onOpenGiftRX is still caught; only the first reply
                        // counts.
                        onReceveidGiftRX.First().Subscribe((rewardName) => {
                            SetInteractivity(true);
                            taskCompletionSource.TrySetResult();
                        }).AddTo(this);
                        onOpenGiftRX.OnNext(data);
                        await sequence.AwaitForComplete();
                    }

                }
            }

            return taskCompletionSource.Task;

        }

        /// <summary>
        /// The threshold grows in equal steps. Example: 47 total points / 5 = 9 by integer
        /// division, so with 0, 1 or 2 upgrades unlocked the thresholds are 9, 18 and 27; the
        /// points lost to the division are never required.
        /// </summary>
        private int GetMinorUpgradeThreshold(List<Lesson> currentStageLessonList)
        {
            var numUpgradesUnlockedAlready = upgradeInfoProvider.GetUnlockedMinorUpgradesForCurrentBuildingStage().Count();
            var currentPointThreshold = scoreService.GetTotalPointsCurrentStage(currentStageLessonList) / numMinorUpgradesPerBuildingStage;
            return (numUpgradesUnlockedAlready + 1) * currentPointThreshold; //first threshold is always after the first playthough, so starts at 1 and not 0
        }

        /// <summary>
        /// Expects both a current and a next major upgrade to exist.
        /// </summary>
        protected MajorUpgradeStruc GetMajorUpgradeData()
        {
            return new MajorUpgradeStruc()
            {
                currentId = upgradeInfoProvider.GetCurrentMajorUpgrade().MajorUpgradeId,
                nextId = upgradeInfoProvider.GetNextMajorUpgrade().MajorUpgradeId
            };

        }


        MinorUpgradeStruc GetMinorUpgradeData()
        {
            return new MinorUpgradeStruc()
            {
                upgradeOptions = GetMinorUpgradeOptions()
            };
        }

        /// <summary>
        /// Returns up to three locked minor upgrade ids of the current major upgrade, in config
        /// order. Example: with A unlocked and B, C, D and E locked it gives B, C, D; with all
        /// unlocked it gives an empty list.
        /// </summary>
        List<string> GetMinorUpgradeOptions()
        {

            List<string> unlockOptions = new List<string>();

            //Get the current upgrade options based on if they are already unlocked
            //Create lists with all possible upgrades and currently unlocked ones
            List<string> possibleUpgrades = new List<string>();
            List<string> unlockedUpgrades = new List<string>();

            var currentMajorUpgrade = upgradeInfoProvider.GetCurrentMajorUpgrade();

            //Add all possible and unlocked ones to the lists
            for (int i = 0; i < currentMajorUpgrade.MinorUpgrades.Count; i++)
            {
                possibleUpgrades.Add(currentMajorUpgrade.MinorUpgrades[i].MinorUpgradeId);
            }

            
            foreach (var minorUpgrade in currentMajorUpgrade.MinorUpgrades)
            {
                if ( !minorUpgrade.Progress.IsLocked )
                {
                    unlockedUpgrades.Add(minorUpgrade.MinorUpgradeId);
                }
            }
            

            //At most three upgrades will be unlocked next
            for (int i = 0; i < possibleUpgrades.Count; i++)
            {
                if (!unlockedUpgrades.Contains(possibleUpgrades[i]))
                {
                    unlockOptions.Add(possibleUpgrades[i]);
                    if (unlockOptions.Count >= 3)
                        break;
                }
            }

            return unlockOptions;

        }

        /// <summary>
        /// Picks the last major upgrade in list order whose progress is unlocked, falling back to
        /// the first when none is, and saves every minor upgrade under it as a reward. The list
        /// must have at least one entry.
        /// </summary>
        public void UnlockAndSaveAllMinorUpgradesOnCurrentBuilding()
        { //when your MAU is unlocked that means every MU within that MAU is already (quietly) unlocked
            //we pick the latest MAU that is already unlocked
            var buildingConfig = userService.CurrentBuildingConfig;
            MajorUpgrade GetLatestUnlockedMajorUpgrade(List<MajorUpgrade> majorUpgradesList)
            {
                var result = majorUpgradesList[0];
                for(int i = 0;i < majorUpgradesList.Count;i++)
                {
                    if(!majorUpgradesList[i].Progress.IsLocked )
                    {
                        result = majorUpgradesList[i];
                    }
                }
                return result;
            }

            var mau = GetLatestUnlockedMajorUpgrade(buildingConfig.MajorUpgrades);
            //and we save ALL minor upgrades within this MAU
            for (int i = 0; i < mau.MinorUpgrades.Count; i++) {
                var minorUpgradeId = mau.MinorUpgrades[i].MinorUpgradeId;
                userService.SetMinorUpgradeReward(minorUpgradeId);
            }
        }

        /// <summary>
        /// Blocks input, waits 400 ms, then moves the swiper to the next building. With
        /// UnlockAllGames it restores input directly; otherwise the hand-hint check decides what
        /// happens, based on the centered building.
        /// </summary>
        public virtual async UniTask UnlockNextBuildingProcess(int nextBuildingIndex)
        {
            SetInteractivity(false);

            await UniTask.Delay(400);
            Debug.Log($"UnlockNExtBuildingProcess" );
            await view.swiper.MovePanelToIndex(nextBuildingIndex, false);
            if(featureFlags.UnlockAllGames)
            {
                //don't show hand icon
                SetInteractivity(true);
            }
            else
            {
                CheckShowUnlockHandIcon().Forget();
            }

        }

        /// <summary>
        /// Unlocks the building in saved progress only and saves at once; the grade config flags
        /// are not changed here. It then animates the segment and attaches enter-on-tap. It starts
        /// the intro character for the 1-based building number (index 0 is building 1) and emits
        /// OnUnlockedNewBuildingRx.
        /// </summary>
        private async UniTask UnlockSegment(GameworldSegmentView segmentView) {

            var button = segmentView.Button;
            var segmentViewIndex = view.SegmentViews.IndexOf(segmentView);
            audioController.PlayOneShot(AudioIds.Click);

            var currentbuildingConfig = userService.CurrentGradeConfig.Buildings[segmentViewIndex];

            userService.CurrentGradeProgress.Buildings[currentbuildingConfig.BuildingId].IsLocked = false;
            userService.CurrentGradeProgress.Buildings[currentbuildingConfig.BuildingId].IsUnlockable = false;
            userDataProvider.SaveUserProgress(userService.Profile.PlayerGuid.Value, userService.Progress);
            
            segmentView.SetUnlockable(false);
            await segmentView.SetUnlockedWithAnimation();

            SubscribeBuildingToEnterOnTap(button);

            var playerGrade = userService.Progress.PlayerGrade.Value;
            string introCharacter = characterAudioIds.GetIntroCharacter(playerGrade, segmentViewIndex+1);
 
            virtualTeacherOnboardingView.ActivateWithButton(button, introCharacter);
            
            OnUnlockedNewBuildingRx.OnNext(1);
        }

        public GameworldSegmentView GetCurrentSegmentView()
        {
            return view.SegmentViews[gameworldData.CurrentViewIndex];
        }

        /// <summary>
        /// Scans progress from the last building down and returns the config of the first unlocked
        /// one. With five buildings where 0 to 2 are unlocked it returns building 2; if none is
        /// unlocked or found, it returns building 0.
        /// </summary>
        private Building GetLastUnlockedSegmentConfig() {
            var buildingProgressList = userService.CurrentGradeProgress.Buildings;
            for(int i = buildingProgressList.Count - 1; i >= 0; --i) {
                var progress = userService.GetBuildingProgress(i);
                if( progress != null && !progress.IsLocked ) {
                    return userService.GetBuildingConfig(i);
                }
            }
            return userService.GetBuildingConfig(0);
        }

        /// <summary>
        /// The optional blocker is active while input is off; the swiper is toggled in either case.
        /// </summary>
        public void SetInteractivity(bool interactive)
        {
            if (interactionBlocker != null)
                interactionBlocker.SetActive(!interactive);
            swiper.SetInteractivity(interactive);
        }

    }
}
