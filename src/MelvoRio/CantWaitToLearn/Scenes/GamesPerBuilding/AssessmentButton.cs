/*
 * Shows an assessment exercise as a map button with a row of fruit reward icons and, when the user
 * has recorded mistakes for this exercise, a practice button. Callers pass the fruit list to
 * SetFruitsData before Initialize, which runs the base setup and then loads each fruit's collected
 * or uncollected sprite. SetProgress later advances the collected count and redraws the row. The
 * practice button runs a practice session and then reloads the GamesPerBuilding scene.
 */
using System;
using System.Collections.Generic;
using Cdm.PointCounterAnimation;
using Cdm.Scripts.Gameplay.Building;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Polyglot;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.ProgressionSystem;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Scenes;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public class AssessmentButton : GameButton
    {
        [SerializeField]
        private GameObject[] fruitGameobjects;

        [SerializeField]
        private GameObject horizontalLayoutGroupGO;

        [SerializeField] private UnityEngine.UI.Button practiceButton;
        
        
        [Inject] private RewardProvider rewardProvider;

        /// <summary>
        /// Fruit ids in display order; entry i is drawn into fruitGameobjects[i], so that array
        /// needs at least as many entries.
        /// </summary>
        private List<string> fruitRewardsData = new();
        private int numFruitRewardsCollected;
        private ButtonConfig m_config;
        [Inject] private IUserService userService;
        [Inject]
        private PracticeModeLaunchCommand.Factory practiceLaunchFactory;
        [Inject]
        private readonly ZenjectSceneLoader sceneLoader;
        public Action PracticeButtonAction { get; set; }
        /// <summary>
        /// Replaces the base setup rather than extending it, so no progress fill, sprite or event
        /// listeners are set here. SetLocked runs before lockedImage is set again from
        /// lessonLocked, so the visible lock image ends up following lessonLocked, not
        /// config.IsLocked.
        /// </summary>
        protected override void InitializeGameButton(bool lessonLocked, ButtonConfig config)
        {
            m_config = config;
            // The practice button appears only when a mistake list exists for this exercise and
            // holds at least one entry.
            if (userService.Progress.AssessmentInteractionMistakes.ContainsKey(m_config.ExerciseId))
            {
                practiceButton.gameObject.SetActive(userService.Progress.AssessmentInteractionMistakes[m_config.ExerciseId].Count>0);
            }
            else
            {
                practiceButton.gameObject.SetActive(false);
            }

            practiceButton.onClick.AddListener(() =>
            {
                PracticeButton().Forget();
            });
            
            SetLocked(config.IsLocked);
            completedImage.gameObject.SetActive(config.IsCompleted);
            gameImage.gameObject.SetActive(!lessonLocked);
            horizontalLayoutGroupGO.SetActive(!lessonLocked);
            lockedImage.gameObject.SetActive(lessonLocked);
            
            StopAnimation();
        }

        public override async void Initialize(bool lessonLocked, ButtonConfig config)
        {
            base.Initialize(lessonLocked, config);

            await PlaceFruits();
        }

        public void SetFruitsData(List<string> fruitList, int numCollected)
        {
            fruitRewardsData = fruitList;
            numFruitRewardsCollected = numCollected;
        }

        async UniTask PlaceFruits()
        {
            // Rebuilds the layout first so the fruit slots have current positions before
            // GetFruitTargetPosition reads them.
            LayoutRebuilder.ForceRebuildLayoutImmediate(horizontalLayoutGroupGO.GetComponent<RectTransform>());

            for (int i = 0; i < fruitRewardsData.Count; i++)
            {
                var fruitId = fruitRewardsData[i];
                // The first numFruitRewardsCollected fruits count as collected: with three fruits
                // and one collected, index 0 is Collected and indexes 1 and 2 are Uncollected.
                var state = i < numFruitRewardsCollected
                    ? ExerciseProgressionSystemView.RewardState.Collected
                    : ExerciseProgressionSystemView.RewardState.Uncollected;

                var img = fruitGameobjects[i].GetComponent<UnityEngine.UI.Image>();

                // Sprites are fetched one at a time, each awaited before the next slot.
                var rewardImage = await rewardProvider.GetRewardImage(fruitId, state);
                img.sprite = rewardImage;
            }
        }

        public override async UniTask SetProgress(float progress, int currentIndex)
        {
            // Adds at most one per call, and only when the fruit at currentIndex is not yet
            // counted: with 1 collected, currentIndex 1 makes it 2, while currentIndex 0 leaves it
            // at 1.
            if (numFruitRewardsCollected <= currentIndex)
            {
                numFruitRewardsCollected++;
            }

            await PlaceFruits();
            await fruitGameobjects[currentIndex].transform.DOPunchScale(Vector3.one * 0.3f, 0.3f, 3, 0.7f);
        }

        private async UniTask PracticeButton()
        {
          // The scene reload waits until the practice command has finished.
          await practiceLaunchFactory.Create(m_config.ExerciseId).ExecuteAndWait();
          await sceneLoader.LoadSceneAsync("GamesPerBuilding");
        }
        public override Vector3 GetFruitTargetPosition(int index = 0)
        {
            return fruitGameobjects[index].transform.position;
        }

        /// <summary>
        /// Left empty so locking never changes the feedback scale multiplier on this button.
        /// </summary>
        protected override void SetScaleMultiplier(bool locked)
        {
        }
    }
}
