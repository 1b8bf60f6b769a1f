/*
 * Runs the scene that shows one building's lessons as swipeable pages of game buttons. Initialize
 * loads the building config into the view, subscribes the buttons, scrolls to a lesson and plays
 * the intro. It then replays progress queued on the score service: reward flights and progress
 * bars first, then a commit to the user service. After that it refreshes the lessons and checks
 * for unlock animations and minor or major upgrade rewards. A tapped button launches an exercise
 * for the swiper's current page, then reloads this scene; Dispose commits any queue entries that
 * were never played.
 */
using System;
using System.Linq;
using BestHTTP;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Syvovo.Events;
using Syvovo.ScreenTransition;
using IEnumerableExtensions;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.ExperienceApi.Events;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.Shared;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.Rewards;
using System.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Upgrades;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    /// <summary>
    /// Bound as a single instance with its interfaces by the scene installer, so Zenject calls
    /// Initialize when the scene starts and Dispose when it is torn down.
    /// </summary>
    public class GamesPerBuildingController : IInitializable, IDisposable
    {
        [Inject] private IGamesPerBuildingView view;
        [Inject] private IGamesPerBuildingProvider configProvider;
        [Inject] private IUserService userService;
        [Inject] private IScoreService scoreService;
        [Inject] private IRewardsCollectionsSystemView collectionsSystemView;
        [Inject] private IPageSwiper swiper;
        [Inject] private ZenjectSceneLoader sceneLoader;
        [Inject] protected ExerciseLaunchCommand.Factory exerciseLaunchFactory;
        [Inject] protected AudioController audioController;
        [Inject] private IGradeDataProvider gradeDataProvider;
        [Inject] private RewardShowcaseView rewardShowcaseView;
        [Inject] private ExerciseInteractionBlockView interactionBlocker;

        [Inject(Id = LoaderInstances.GlobalLoader)]
        protected FadeLoaderView globalLoaderView;

        [Inject] protected GlobalData globalData;
        [Inject] private RewardProvider rewardProvider;
        [Inject] private UpgradeInfoProvider upgradeInfoProvider;
        [Inject] private IUserDataProvider userDataProvider;
        [Inject] private FeatureFlags featureFlags;
        [Inject] private IEventDispatcher eventDispatcher;

        /// <summary>
        /// Splits a stage's total points into five equal bands, one per minor upgrade. With 100
        /// total points the band is 100 / 5 = 20, so with 2 minor upgrades already unlocked the
        /// next triggers at (2 + 1) * 20 = 60 points.
        /// </summary>
        private int totalUpgradesPerBuildingStage = 5;
        
        public Action<string> OnStepCompleted;

        /// <summary>
        /// Read once from user progress in Initialize and passed to every exercise launch.
        /// </summary>
        private string currentBuildingId;

        /// <summary>
        /// Replaced by each GetBuildingConfig call; its lock and completion flags drive every
        /// lesson index and upgrade decision below.
        /// </summary>
        private Building currentBuilding;

        private string currentGameId;

        /// <summary>
        /// StartConfig is awaited before RegisterEvents and the swiper setup, so currentBuilding
        /// and the map exist before any button is subscribed or any page is scrolled to.
        /// Interactivity stays off from the intro until queued rewards are done.
        /// </summary>
        public async void Initialize()
        {
            globalLoaderView.Show(true, delay: 0f);
            currentBuildingId = userService.Progress.PlayerCurrentBuilding.Value;
            view.Initialize();
            await StartConfig();
            RegisterEvents();
            swiper.Initialize();
            // Arriving from a scene whose name contains "Gameworld" (for example "GameworldMain")
            // gives false and shows the latest playable lesson; any other previous scene snaps
            // instantly to the score service's current lesson.
            bool introAnimation = userService.PreviousSceneName.IndexOf("Gameworld") == -1;
            if (introAnimation)
            {
                ScrollToCurrentLesson(true);
            }
            else
            {
                ScrollToLatestLesson(false);
            }

            globalLoaderView.Hide(false, 0f);
            view.SetMultitouch(false);
            view.SetInteractivity(false);

            // The intro targets the same lesson index that the scroll above chose.
            await view.AnimateIntro(introAnimation
                ? (scoreService.GetCurrentLessonIndex())
                : GetLastPlayableLessonIndex());
            
            await CheckCurrentRewardsPending();
            
            view.SetInteractivity(true);
        }

        /// <summary>
        /// Each queued entry sends its rewards, one per reward id, to the matching minigame slot on
        /// the current page and fills that slot's progress. Only then is the score committed
        /// through AddExerciseProgress. Afterwards the lessons are rebuilt from fresh config before
        /// any unlock or upgrade check.
        /// </summary>
        private async UniTask CheckCurrentRewardsPending()
        {
            // With nothing queued, the method returns before the delay, so neither unlock
            // animations nor upgrade checks run on a plain visit.
            if (scoreService.QueuedMinigameProgression.Count == 0)
            {
                return;
            }
            
            await UniTask.Delay(1000);

            // Walks from the end so that RemoveAt never shifts an entry that has not been visited
            // yet.
            for (var i = scoreService.QueuedMinigameProgression.Count - 1; i >= 0; i--)
            {
                var data = scoreService.QueuedMinigameProgression[i];
                for (var j = 0; j < data.RewardId.Length; j++)
                {
                    var currentLesson = swiper.CurrentPage;
                    await collectionsSystemView.SentRewardToLessonView(data.RewardId[j], view.GetMinigamePosition(currentLesson, data.ExerciseId, j));
                    await view.SetMinigameProgress(currentLesson, data.ExerciseId, data.Score, j);
                }
                
                userService.AddExerciseProgress(data.ExerciseId,data.Score, data.Stars);
                scoreService.QueuedMinigameProgression.RemoveAt(i);
            }

            // Assessment pages get a shorter 400 ms pause and skip the button unlock animation.
            var isAssessment = currentBuilding.Lessons[swiper.CurrentPage].IsAssessment;
            await UniTask.Delay(isAssessment ? 400 : 1000);
            
            UpdateLessons();
            
            // A pending minor or major upgrade flag on the user service also suppresses the unlock
            // animation.
            if (!isAssessment && !userService.UpgradeMinorAvailable && !userService.UpgradeMajorAvailable)
            {
                await UnlockButtons();
            }

            await CheckUpgradeReward();
        }

        private void LockLessonAfterAssessment()
        {
            for (var i = currentBuilding.Lessons.Count -1; i >= 1; i--)
            {
                if (currentBuilding.Lessons[i - 1].IsAssessment &&
                    !currentBuilding.Lessons[i - 1].IsLocked)
                {
                    currentBuilding.Lessons[i].Configuration[0].IsLocked = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Starts at the last completed assessment and returns the first lesson from there that is
        /// unfinished or is an assessment marked RecentlyAdded. Example: [done, assessment done,
        /// done, open] skips 1 element, starts at the assessment and returns 3.
        /// </summary>
        private int GetLastPlayableLessonIndex()
        {
            var lessonsList = currentBuilding.Lessons;

            var lastCompletedAssessmentIndex = lessonsList
                .WithIndex()
                .Where(lessonIndexPair => lessonIndexPair.value.IsAssessment)
                .Where(assessmentIndexPair => assessmentIndexPair.value.IsCompleted)
                .LastOrDefault()
                .index;

            var lessonsAfterThatLastAssessment = lessonsList
                .WithIndex()
                .Skip(lastCompletedAssessmentIndex);

            // Skip(n) drops n elements, so the walk begins at the assessment itself, not after it.
            foreach (var (lesson, index) in lessonsAfterThatLastAssessment)
            {
                var assessmentIsCompletedButNotInitialized = lesson.IsAssessment && lesson.RecentlyAdded;
                if (assessmentIsCompletedButNotInitialized)
                {
                    return index;
                }

                var lessonNotCompleted = !lesson.IsCompleted;
                if (lessonNotCompleted)
                {
                    return index;
                }
            }

            // When every lesson from the assessment on is complete, the result is the assessment
            // only if it is the final lesson; otherwise it falls back to page 0.
            if(lastCompletedAssessmentIndex >= lessonsList.Count -1)
            {
                return lastCompletedAssessmentIndex;
            }
            
            return 0;
        }

        private void ScrollToCurrentLesson(bool instant = false)
        {
            var lessonIndex = scoreService.GetCurrentLessonIndex();
            ScrollToLesson(lessonIndex, instant);
        }

        private void ScrollToLatestLesson(bool instant = false)
        {
            var lessonIndex = GetLastPlayableLessonIndex();
            ScrollToLesson(lessonIndex, instant);
        }

        /// <summary>
        /// The swiper call is not awaited here, so the scroll runs while the caller continues.
        /// </summary>
        private void ScrollToLesson(int lessonIndex, bool instant = false)
        {
            swiper.MovePanelToIndex(lessonIndex, instant);
        }

        /// <summary>
        /// Plays the click sound and shows the loader before loading the game world scene. Texture
        /// clearing and asset unloading are chained after the load call. ReceiveUpgrade also calls
        /// this to leave the scene once a reward has flown.
        /// </summary>
        private void OnBackButtonPressed()
        {
            audioController.PlaySfx(AudioIds.Click);
            globalLoaderView.ShowWithDelay(0.1f)
                .Then(() => { sceneLoader.LoadSceneAsync(userService.GameworldScene); })
                .Then(() =>
                {
                    rewardProvider.ClearUnmanagedTextures();
                    Resources.UnloadUnusedAssets();
                });
        }

        /// <summary>
        /// Each click subscription is tied to its button's lifetime through AddTo, which is why
        /// UnRegisterEvents removes only the back-button handler.
        /// </summary>
        private void RegisterEvents()
        {
            view.OnBackButtonPressed += OnBackButtonPressed;
            var buttons = view.GetAllGameButtons();
            foreach (var button in buttons)
            {
                button.GetComponent<Button>()
                    .OnPointerClickAsObservable()
                    .Subscribe(x => TappedButton(button))
                    .AddTo(button);
            }
        }

        /// <summary>
        /// Locked buttons still play their feedback but leave interactivity alone. Assessment
        /// buttons wait for the feedback to finish before launching; other buttons launch while it
        /// plays. The lock state is read again after the feedback in both cases.
        /// </summary>
        private async UniTaskVoid TappedButton(GameButton button)
        { 
            var unlocked = !button.IsLocked();

            if (unlocked)
            {
                view.SetInteractivity(false);
            }
            
            if (button is AssessmentButton)
            {
                await button.ShowFeedback();
                if (!button.IsLocked())
                {
                    OnGameButtonClick(button.id, button.exerciseId);
                }
            }
            else
            {
                button.ShowFeedback();

                if (!button.IsLocked())
                {
                    OnGameButtonClick(button.id, button.exerciseId);
                }
            }
        }

        /// <summary>
        /// The 0.1 s loader delay runs before the launch, so the loader covers the transition.
        /// </summary>
        public void OnGameButtonClick(string id, string exerciseId)
        {
            currentGameId = id;
            globalLoaderView.ShowWithDelay(0.1f).Then(() => { LaunchExercise(exerciseId); });
        }

        private void UnRegisterEvents()
        {
            view.OnBackButtonPressed -= OnBackButtonPressed;
        }

        private void GetBuildingConfig()
        {
            currentBuilding = configProvider.GetBuildingConfig();
        }

        /// <summary>
        /// Clears the lock flag on each lesson and on each of its configurations. It has to be
        /// reapplied after every GetBuildingConfig, since that call replaces currentBuilding.
        /// </summary>
        private void UnlockAllGames()
        {
            foreach (var lesson in currentBuilding.Lessons)
            {
                lesson.IsLocked = false;
                foreach (var config in lesson.Configuration)
                {
                    config.IsLocked = false;
                }
            }
        }

        private async UniTask StartConfig()
        {
            GetBuildingConfig();
            if (featureFlags.UnlockAllGames)
            {
                UnlockAllGames();
            }

            await view.ShowMap(currentBuilding);
        }
        
        /// <summary>
        /// This commits any queued progress that Initialize did not get to play, so leaving the
        /// scene early loses no scores. The early return on an empty queue still runs the
        /// assessment texture cleanup and the event unregistration.
        /// </summary>
        public void Dispose()
        {
            if (scoreService.QueuedMinigameProgression.Count == 0)
            {
                rewardProvider.ClearUnmanagedAssessmentTextures();
                UnRegisterEvents();
                return;
            }

            // Commits progress without animation, in the same reverse order as
            // CheckCurrentRewardsPending.
            for (var i = scoreService.QueuedMinigameProgression.Count - 1; i >= 0; i--)
            {
                var data = scoreService.QueuedMinigameProgression[i];
                var currentLesson = swiper.CurrentPage;
                    
                userService.AddExerciseProgress(data.ExerciseId, data.Score, data.Stars);
                scoreService.QueuedMinigameProgression.RemoveAt(i);
            }

            rewardProvider.ClearUnmanagedAssessmentTextures();
            UnRegisterEvents();
        }

        /// <summary>
        /// The lesson comes from the swiper's current page, not from the tapped button's id. Start
        /// tracking is fire-and-forget. Once the exercise finishes, the scene reloads, which runs
        /// Initialize afresh.
        /// </summary>
        public async UniTask LaunchExercise(string exerciseId)
        {
            var CompletingLesson = currentBuilding.Lessons[swiper.CurrentPage]; 
            TrackLessonStarted(CompletingLesson).Forget();
            
            var command = exerciseLaunchFactory.Create(exerciseId, currentBuildingId, null,  CompletingLesson);
            await command.ExecuteAndWait(ExerciseMode.Default);

            sceneLoader.LoadScene("GamesPerBuilding");
        }

        /// <summary>
        /// Re-reads config so that completion and unlock flags reflect the scores just committed,
        /// then redraws progress.
        /// </summary>
        private void UpdateLessons()
        {
            GetBuildingConfig();

            if (featureFlags.UnlockAllGames)
            {
                UnlockAllGames();
            }

            view.UpdateProgress(currentBuilding);
        }

        /// <summary>
        /// Unlocks the current lesson's ready buttons first. Then, if the next lesson is marked
        /// JustUnlocked, it swipes there and animates it. Buttons are locked visually before each
        /// animation so that the animation shows them opening.
        /// </summary>
        private async UniTask UnlockButtons()
        {
            var currentLessonIndex = scoreService.GetCurrentLessonIndex();
            var currentButtonsReadyToUnlock = view.ButtonsReadyToUnlock(currentLessonIndex);
            
            if (currentButtonsReadyToUnlock)
            {
                view.LockJustUnlockedButtons(currentLessonIndex);
                await view.UnlockButtonsAnimation(currentLessonIndex);
            }
            
            // The count check stops at the final lesson. With 5 lessons and current index 4, 5 > 5
            // is false, so lesson 5 is never read.
            var nextButtonsReadyToUnlock = currentBuilding.Lessons.Count > currentLessonIndex + 1
                                           && currentBuilding.Lessons[currentLessonIndex + 1].JustUnlocked;
            
            if (nextButtonsReadyToUnlock)
            {
                view.LockJustUnlockedButtons(currentLessonIndex + 1);
                await swiper.MovePanelToIndex(currentLessonIndex + 1);
                await view.UnlockButtonsAnimation(currentLessonIndex + 1);
            }
        }

        /// <summary>
        /// Uses the score service's current lesson index, not the swiper page. A completed
        /// assessment can grant a major upgrade and may unlock the next building. Any other lesson
        /// can grant a minor upgrade once the stage's points pass the next band.
        /// </summary>
        private async UniTask CheckUpgradeReward()
        {
            var currentLessonIndex = scoreService.GetCurrentLessonIndex();

            var totalAssessmentsInThisBuilding = 0;
            var completedAssessmentsInBuilding = 0;
            
            foreach (var buildingLesson in currentBuilding.Lessons)
            {
                if (buildingLesson.IsAssessment)
                {
                    totalAssessmentsInThisBuilding++;
                }
                
                if (buildingLesson.IsAssessment && buildingLesson.IsCompleted)
                {
                    completedAssessmentsInBuilding++;
                }
            }

            var lesson = currentBuilding.Lessons[currentLessonIndex];

            var buttonConfig = currentBuilding.Lessons[currentLessonIndex].Configuration[0];

            // JustCompleted on the first configuration limits this branch to the run right after
            // the assessment's first completion.
            var isAssessmentCompleted = lesson.IsAssessment && buttonConfig.IsCompleted && buttonConfig.JustCompleted;

            // Assessment Completed
            if (isAssessmentCompleted)
            {
                var totalMajorUpgradesUnlocked = upgradeInfoProvider.GetUnlockedMajorUpgradesForBuilding(currentBuilding).Count();
                // When every assessment in the building is complete, the next building is marked
                // unlockable and the progress is saved. The lessons are then refreshed.
                if (completedAssessmentsInBuilding == totalAssessmentsInThisBuilding)
                {
                    // Unlock the next building
                    var nextBuilding = userService.GetNextBuildingProgress();
                    if (nextBuilding != null)
                    {
                        // Only a still-locked next building is flagged; a null result, meaning no
                        // next building, leaves everything as is.
                        if (nextBuilding.IsLocked)
                        {
                            nextBuilding.IsUnlockable = true;
                        }
                    }
                    userDataProvider.SaveUserProgress(userService.Profile.PlayerGuid.Value, userService.Progress);

                    await UniTask.Delay(TimeSpan.FromSeconds(0.5f));

                    UpdateLessons();

                    // When the building has as many major upgrades as assessments, the scene
                    // returns to the game world here and skips the major upgrade check below.
                    if (totalAssessmentsInThisBuilding == currentBuilding.MajorUpgrades.Count)
                    {
                        await UniTask.Delay(TimeSpan.FromSeconds(1.2f));
                        
                        globalLoaderView.ShowWithDelay(0.1f).Then(() =>
                        {
                            sceneLoader.LoadSceneAsync(userService.GameworldScene);
                        }).Then(() =>
                        {
                            rewardProvider.ClearUnmanagedTextures();
                            Resources.UnloadUnusedAssets();
                        });
                        return;
                    }
                }

                // A major upgrade is presented only while at least one is still locked for this
                // building.
                var totalMajorUpgrades = upgradeInfoProvider.GetLockedMajorUpgradesForBuilding(currentBuilding).Count();
                if (totalMajorUpgrades > 0)
                {
                    Debug.Log($"[{GetType().Name}] Assessment with id: '{currentBuilding.Lessons[currentLessonIndex].LessonId}' was completed for the first time and unlocked a major upgrade.");

                    userService.UpgradeMajorAvailable = true;
                    await ReceiveUpgrade(UpgradeType.Major);
                }
            }
            else
            {
                Debug.Log($"It does not seem like an assessment (lesson {currentBuilding.Lessons[currentLessonIndex].LessonId})");

                // Minor upgrades come only from stages with no completed assessment.
                var minorUpgradeInteractions = scoreService.GetCurrentStageLessons();
                var progressPointsCurrentStage = scoreService.GetProgressPointsCurrentStage(minorUpgradeInteractions);
                var totalPointsCurrentStage = scoreService.GetTotalPointsCurrentStage(minorUpgradeInteractions);

                var IsCompletedAssessmentOnMinorUpgradeInteractions = false;
                foreach (var interaction in minorUpgradeInteractions)
                {
                    if (interaction.IsAssessment && interaction.IsCompleted)
                    {
                        IsCompletedAssessmentOnMinorUpgradeInteractions = true;
                        break;
                    }
                }

                if (!IsCompletedAssessmentOnMinorUpgradeInteractions)
                {
                    var totalUnlockedMinorUpgradesForThisBuildingStage = upgradeInfoProvider
                        .GetUnlockedMinorUpgradesForCurrentBuildingStage(currentBuilding).Count();
                    var totalLockedMinorUpgradesForThisBuildingStage = upgradeInfoProvider
                        .GetLockedMinorUpgradesForCurrentBuildingStage(currentBuilding).Count();

                    var minorUpgradeTriggerThreshold = (totalUnlockedMinorUpgradesForThisBuildingStage + 1) *
                                                       (totalPointsCurrentStage / totalUpgradesPerBuildingStage);

                    // All three conditions must hold: points reached, no present already on
                    // screen, and a locked minor upgrade left in the stage. Otherwise the minor
                    // flag is reset to false.
                    if (progressPointsCurrentStage >= minorUpgradeTriggerThreshold && !collectionsSystemView.PresentActive && totalLockedMinorUpgradesForThisBuildingStage > 0)
                    {
                        Debug.Log(
                            $"[GamesPerBuildingController] progressPointsCurrentStage {progressPointsCurrentStage} >= {minorUpgradeTriggerThreshold} triggerthreshold");

                        userService.UpgradeMinorAvailable = true;
                        await ReceiveUpgrade(UpgradeType.Minor);
                    }
                    else
                    {
                        userService.UpgradeMinorAvailable = false;
                        Debug.Log(
                            $"[GamesPerBuildingController] progressPointsCurrentStage {progressPointsCurrentStage} < {minorUpgradeTriggerThreshold} triggerthreshold");
                    }
                }
            }
        }

        /// <summary>
        /// Pauses 200 ms for a minor or 1300 ms for a major upgrade, then lets the collection view
        /// present the reward. Its image is shown in the showcase, flown to the back button, and
        /// the scene is left for the game world, so a granted upgrade always ends this scene.
        /// </summary>
        private async UniTask ReceiveUpgrade(UpgradeType type)
        {
            view.SetInteractivity(false);

            if (type == UpgradeType.Minor)
            {
                await UniTask.Delay(200);
            }

            if (type == UpgradeType.Major)
            {
                await UniTask.Delay(1300);
            }

            RewardData reward = null;
            
            switch (type)
            {
                case UpgradeType.Minor:
                    reward = await collectionsSystemView.UpgradeMinorPresent();
                    break;
                case UpgradeType.Major:
                    reward = await collectionsSystemView.UpgradeMajorPresent();
                    break;
            }
            
            // A new GameObject holds the reward sprite in an Image and starts at scale zero at the
            // showcase's local origin.
            var rewardGO = new GameObject();
            rewardGO.AddComponent<Image>();

            rewardGO.GetComponent<Image>().sprite = reward.rewardImage;

            rewardGO.transform.SetParent(rewardShowcaseView.transform);
            rewardGO.transform.localPosition = Vector3.zero;
            rewardGO.transform.localScale = Vector3.zero;

            // Stops any tweens on the transform before the showcase takes it over.
            rewardGO.transform.DOKill();
            await rewardShowcaseView.Show(rewardGO, 0.76f, -1, false, false);

            await Task.Delay(1100);
            await rewardShowcaseView.Hide();

            await SentRewardToGameWorld(rewardGO);

            OnBackButtonPressed();
        }

        /// <summary>
        /// Reparents to the canvas while keeping the world position, then flies to the back button
        /// over 0.6 s. Meanwhile it pops to 1.24 times its scale and shrinks to 0.75, each half
        /// taking 0.3 s so the pop ends with the move. It then hides and punches the back button.
        /// </summary>
        async UniTask SentRewardToGameWorld(GameObject rewardGO)
        {
            var gameWorldButton = view.BackButton;
            
            var timeToTravel = 0.6f;
            
            rewardGO.transform.SetParent(view.CanvasTransform, true);
            rewardGO.transform.DOKill();

            var popAnim = DOTween.Sequence();
            popAnim.Append(rewardGO.transform.DOScale(rewardGO.transform.localScale.x * 1.24f, timeToTravel * 0.5f).SetEase(Ease.OutQuad));
            popAnim.Append(rewardGO.transform.DOScale(0.75f, timeToTravel * 0.5f).SetEase(Ease.InQuad));
            popAnim.Play();

            await rewardGO.transform
                .DOMove(gameWorldButton.transform.position, timeToTravel)
                .SetEase(Ease.InQuad);

            rewardGO.SetActive(false);

            await gameWorldButton.transform.DOPunchScale(Vector3.one * 0.3f, 0.3f, 3, 0.7f);
        }

        /// <summary>
        /// Loads the stored progress for the player and finds this lesson by grade, building and
        /// lesson id. The started event is dispatched only when no game in the lesson has any
        /// interaction or completion yet.
        /// </summary>
        private async UniTaskVoid TrackLessonStarted(Lesson lesson)
        {
            var userProgress = await userDataProvider.GetUserProgressByPlayerGuid(
                userService.Profile.PlayerGuid.Value);

            var gradeId = lesson.Building.Grade.GradeId;
            var buildingId = lesson.Building.BuildingId;
            var lessonId = lesson.LessonId;

            var lessonProgress = userProgress.Grades[gradeId].Buildings[buildingId].Lessons[lessonId];

            var anyExerciseStarted = lessonProgress.Games.Values.Any(exercise => exercise.currentInteraction > 0);
            var anyExerciseCompleted = lessonProgress.Games.Values.Any(exercise => exercise.IsCompleted);

            if (anyExerciseStarted || anyExerciseCompleted)
            {
                return;
            }

            Debug.Log($"[GamesPerBuildingsController] TrackLessonStarted - New lesson started!");

            var lessonStartedEvent = new LearnerStartedLessonEvent
            {
                LessonId = lessonId,
                LessonType = lesson.LessonType,
                BuildingId = buildingId,
                GradeId = gradeId
            };

            eventDispatcher.DispatchEvent(lessonStartedEvent);
        }

        /// <summary>
        /// Chooses the pre-present delay and which present the collection view shows.
        /// </summary>
        private enum UpgradeType
        {
            Minor,
            Major
        }
    }
}
