/*
 * Shows the collected rewards in a grid and animates rewards flying into and out of it. Initialize
 * fills the grid from the rewards in the queued minigame progression, plus presents for available
 * upgrades. AddReward flies a reward object to the grid and adds a grid entry once per id, and
 * SentRewardToLessonView flies a grid entry to a target and hides it. All three share
 * activeRewards, which maps a reward id to its grid object and is the only record of what is
 * shown.
 */
using System.Collections.Generic;
using DG.Tweening;
using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Score;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.User.Services;

namespace MelvoRio.CantWaitToLearn.Rewards
{
    public class RewardsCollectionsSystemView : MonoBehaviour, IRewardsCollectionsSystemView, IInitializable
    {
        [SerializeField] private GameObject Grid;
        [SerializeField] private GameObject rewardPrefab;

        [Inject] IUserService userService = null;
        [Inject] IScoreService scoreService = null;
        [Inject] RewardProvider rewardProvider = null;
        [Inject] AudioController audioController = null;

        private RewardData currentReward;

        /// <summary>
        /// True when a grid entry is keyed "present". HasPresent makes the same check by walking
        /// the keys.
        /// </summary>
        public bool PresentActive {
            get {
                return activeRewards.ContainsKey("present");
            }
        }
       
        void Start()
        {
            // Hides the template object so only its clones are visible in the grid.
            rewardPrefab.SetActive(false);
        }

        // Create rewards object
        public GameObject CreateReward(RewardData rewardData, Transform parent = null)
        {
            Transform parentTr = parent;
            if (parentTr == null) parentTr = Grid.transform;

            var reward = Instantiate(rewardPrefab, parentTr);
            reward.SetActive(true);

            var rewardSprite = reward.GetComponent<Image>();
            rewardSprite.sprite = rewardData.rewardImage;

            // Keeps the template's height and fits the width to the sprite's aspect. For example,
            // a height of 100 with a 200x400 sprite gives a multiplier of 0.25 and a size of
            // 50x100.
            var scaleMultiplier = reward.GetComponent<RectTransform>().sizeDelta.y / rewardSprite.sprite.rect.height;
            reward.GetComponent<RectTransform>().sizeDelta = new Vector2 (rewardSprite.sprite.rect.width, rewardSprite.sprite.rect.height) * scaleMultiplier;

            return reward;
        }

        // use this if you use the reward in minigame 
        public async UniTask AddReward(RewardData rewardData, GameObject rewardGO)
        {
            currentReward = rewardData;

            // Create theo reward in center
            var rewardUi = rewardPrefab;
            rewardUi.SetActive(true);
            rewardUi.GetComponent<CanvasRenderer>().SetAlpha(0);

            // Create grid layout
            LayoutRebuilder.ForceRebuildLayoutImmediate(Grid.GetComponent<RectTransform>());
            var gridPosition = rewardUi.transform.position;
            var gridSiblingIndex = rewardUi.transform.GetSiblingIndex();

            var scaleDuration = 0.74f;
            var scaleOvershoot = 50f;



            rewardGO.transform.SetParent(transform);
            // Set scale of temp reward to the same size as the one which is flyin from egg
            float ratio = rewardUi.GetComponent<RectTransform>().rect.width / rewardGO.GetComponent<RectTransform>().rect.width;

            // The sequence has two halves of scaleDuration. The first tweens to the current scale,
            // which holds the size, and the second tweens to ratio so the width matches the
            // template. It runs alongside the awaited move, so both finish together after 0.74 s.
            var sequence = DOTween.Sequence();
            sequence.Append(rewardGO.transform.DOScale(rewardGO.transform.localScale.x * 1f, scaleDuration * 0.5f).SetEase(Ease.OutQuad));
            sequence.Append(rewardGO.transform.DOScale(ratio, scaleDuration * 0.5f).SetEase(Ease.InQuad));
            sequence.Play();
            await rewardGO.transform.DOMove(gridPosition, scaleDuration).SetEase(Ease.InQuad);
            audioController.PlayOneShot(AudioIds.Pop3);

            rewardUi.SetActive(false);

            // add reward to grid only if reward not already in grid
            if (!activeRewards.ContainsKey(rewardData.InternalId))
            {
                var newRewardGO = CreateReward(currentReward);
                newRewardGO.gameObject.SetActive(true);
                newRewardGO.transform.SetSiblingIndex(gridSiblingIndex);
                // The entry starts at 0.99 and pops to 1 with an OutBack overshoot of 50 over 0.5
                // s.
                newRewardGO.transform.localScale = Vector3.one * 0.99f;
                newRewardGO.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack).easeOvershootOrAmplitude = scaleOvershoot;
                activeRewards.Add(rewardData.InternalId, newRewardGO);
            }
            rewardGO.SetActive(false);
        }

        public async UniTask SentRewardToLessonView(string rewardId, Vector3 target)
        {
            // Throws KeyNotFoundException if the id has no grid entry.
            var rewardGOTemp = activeRewards[rewardId];
            float scalingSpeed = 1f;

            // Two yoyo loops of 0.5 s scale the entry up to 4 and back, matching the 1 s move that
            // is awaited before it is hidden.
            rewardGOTemp.transform.DOScale(4f, scalingSpeed * 0.5f).SetEase(Ease.OutExpo).SetLoops(2, LoopType.Yoyo);
            await rewardGOTemp.transform.DOMove(target, scalingSpeed).SetEase(Ease.OutQuad).ToUniTask();
            rewardGOTemp.gameObject.SetActive(false);

            audioController?.PlayOneShot(AudioIds.Click);
        }

        Dictionary<string, GameObject> activeRewards = new Dictionary<string, GameObject>();

        public async void Initialize() {
            int num = 0;
            // Each reward data fetch is awaited in turn, so entries are added in progression
            // order.
            foreach (ExerciseScoreData scoreData in scoreService.QueuedMinigameProgression)
            {
                foreach (string rewardId in scoreData.RewardId) {
                    if (activeRewards.ContainsKey(rewardId)) continue;
                    RewardData data = await rewardProvider.GetRewardData(rewardId);
                    var rewardGO = CreateReward(data);
                    // A reward id appearing more than once in the queued progression is shown
                    // only once in the grid.
                    activeRewards.Add(rewardId, rewardGO);
                    num += 1;
                }
            }

            // Add present for first upgrade
            if (userService.UpgradeMinorAvailable) {
                RewardData presentData = await UpgradeMinorPresent();
                var presentGO = CreateReward(presentData);
                activeRewards.Add(presentData.rewardId, presentGO);
            }

            // Add present for second upgrade
            if (userService.UpgradeMajorAvailable) {
                RewardData majorPresentData = await UpgradeMajorPresent();
                var majorPresentGO = CreateReward(majorPresentData);
                activeRewards.Add(majorPresentData.rewardId, majorPresentGO);
            }
        }

        public async UniTask<RewardData> UpgradeMinorPresent()
        {
             return await rewardProvider.GetPresentData();
        }

        public async UniTask<RewardData> UpgradeMajorPresent()
        {
            return await rewardProvider.GetMajorPresentData();
        }

        public bool HasPresent()
        {
            foreach (var item in activeRewards.Keys)
            {
                if (item == "present")
                    return true;
            }

           return false;
        }
    }
}
