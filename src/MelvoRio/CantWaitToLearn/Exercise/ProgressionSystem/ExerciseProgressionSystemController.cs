/*
 * Runs the fruit rewards and progress bar of one exercise through the injected progression view,
 * showcase view and rewards collection. Initialize stores the reward ids and the completed and
 * assessment flags, then calls ResetProgression, which draws rewards from the RewardProvider and
 * passes the list to the view. UpdateProgression moves the bar, LoseLife takes one fruit away, and
 * ShowFruitReward moves the remaining fruits into the collection. rewardsList and the view's
 * Rewards are read by the same index, so they must match in order and length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Rewards;
using MelvoRio.CantWaitToLearn.Score;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Exercise.ProgressionSystem
{
    public class ExerciseProgressionSystemController
    {
        /// <summary>
        /// Returns the live list, not a copy. ResetProgression swaps in a new list, so a reference
        /// taken earlier keeps the old rewards.
        /// </summary>
        public List<RewardData> CurrentReward
        {
            get { return rewardsList; }
        }
        public string[] CurrentRewardArray => rewardsList.Select(r => r.InternalId).ToArray();

        private ExerciseType Type { get; set; }
        public bool IsExerciseCompleted { get; set; }
        public bool IsAssessment { get; private set; }


        private List<RewardData> rewardsList = new List<RewardData>();

        [Inject]
        private ExerciseProgressionSystemView _exerciseProgressionView;
        [Inject]
        private RewardProvider rewardProvider;
        [Inject]
        private RewardShowcaseView _rewardShowcaseView;
        [Inject]
        private RewardsCollectionsSystemView _rewardsCollectionsSystemView;
        [Inject]
        private IScoreService scoreService;
        [Inject]
        private IUserService userService;
        /// <summary>
        /// Reward ids from Initialize. When this is null, ResetProgression draws a single random
        /// reward instead.
        /// </summary>
        private string[] initialRewards;

        public async UniTask UpdateProgression(int currentMinigame, int totalMinigames)
        {
            // The ratio is capped at 1 but has no lower clamp. For example, 3 of 4 gives 0.75 and
            // 5 of 4 gives 1.
            float perc = Mathf.Min(1f, (float)currentMinigame / totalMinigames);
            // Progress percentage based on current minigame cleared

            await _exerciseProgressionView.SetPercentageAnimated(perc);
        }

        /// <summary>
        /// Walks the fruits from last to first, so RemoveAt(i) never shifts an index still to be
        /// visited. Each fruit is shown, held for 1.5 seconds, hidden, and added to the collection
        /// with its matching RewardData.
        /// </summary>
        public async UniTask ShowFruitReward()
        {
            // Nothing is shown once mistakes have taken every fruit.
            if (IsExerciseCompleted || _exerciseProgressionView.Rewards.Count == 0)
            {
                return;
            }

            // The index is left at its default, so only fruit 0 gets its default sprite here.
            _exerciseProgressionView.SetRewardImage(ExerciseProgressionSystemView.RewardState.Default);
            for (var i = _exerciseProgressionView.Rewards.Count - 1; i >= 0; i--)
            {
                await _rewardShowcaseView.Show(_exerciseProgressionView.Rewards[i], 0.76f);
                await Task.Delay(1500);
                _rewardShowcaseView.Hide();
                // The view's reward list is this same rewardsList object, because SetReward stores
                // the reference. RemoveOneFruit therefore trims both lists together and keeps
                // index i aligned.
                await _rewardsCollectionsSystemView.AddReward(rewardsList[i], _exerciseProgressionView.Rewards[i]);
                _exerciseProgressionView.Rewards.RemoveAt(i);
            }
        }

        /// <summary>
        /// Texture cleanup runs before the early return, so it happens even when no reward is
        /// given. For example, three initial ids and one mistake give two rewards, drawn from the
        /// first two ids. If there are more mistakes than ids, the count goes negative, the loop is
        /// skipped and the list is empty.
        /// </summary>
        public async UniTask ResetProgression(int mistakesMade = 0, bool willRewardPlayer = true)
        {
            rewardProvider.ClearUnmanagedTextures();
            // If no reward requested, return early
            if (!willRewardPlayer)
            {
                return;
            }
            // The fruit template is shown only when rewards will be given below.
            _exerciseProgressionView.Reset(!IsExerciseCompleted || IsAssessment);

            // if the game has been completed before, no rewards are given
            if (!IsExerciseCompleted || IsAssessment)
            {
                int rewardsToGive = initialRewards != null
                    ? initialRewards.Length - mistakesMade
                    : 1;

                // A fresh list each time. The view keeps whatever list it was handed last.
                rewardsList = new List<RewardData>();
                for (int i = 0; i < rewardsToGive; i++)
                {
                    RewardData currentReward;
                    if (initialRewards != null)
                    {
                        currentReward = await rewardProvider.GetRandomEntry(initialRewards[i]);
                    }
                    else
                    {
                        currentReward = await rewardProvider.GetRandomEntry();
                    }

                    // * Loop till there is no reward or it is not done in this game
                    while (scoreService.QueuedMinigameProgression.Count <
                           rewardProvider.RewardEntryCollection.Count &&
                           !scoreService.QueuedMinigameProgression.TrueForAll(s =>
                                   Array.IndexOf(s.RewardId, currentReward.rewardId) > -1) &&
                           !rewardsList.TrueForAll(s => s.rewardId != currentReward.rewardId))
                    {
                        // Draws again while all three conditions hold: fewer queued progressions
                        // than reward entries, some queued progression lacking this id, and the id
                        // already in rewardsList. With no queued progressions the first test fails
                        // at once, so duplicates are kept. A new draw takes no id, so it may not
                        // come from initialRewards[i].
                        currentReward = await rewardProvider.GetRandomEntry();
                    }

                    // Null draws are dropped, so the list can end up shorter than rewardsToGive.
                    if (currentReward != null)
                    {
                        rewardsList.Add(currentReward);
                    }
                }

                // Passes the list by reference, which is what lets the view's removals show up in
                // rewardsList.
                _exerciseProgressionView.SetReward(rewardsList);
            }
        }

        public void HideProgress()
        {
            _exerciseProgressionView.Hide();
        }

        /// <summary>
        /// Sets the flags and ids that ResetProgression reads, so it must run before the other
        /// methods for this exercise.
        /// </summary>
        public async UniTask Initialize(bool isCompleted, bool isAssessment, string[] initialRewards = null, int mistakesMade = 0, bool willRewardPlayer = true)
        {
            this.initialRewards = initialRewards;
            IsExerciseCompleted = isCompleted;
            IsAssessment = isAssessment;
            await ResetProgression(mistakesMade, willRewardPlayer);
        }

        /// <summary>
        /// Because the view shares rewardsList, this removes the last RewardData as well as the
        /// last fruit image.
        /// </summary>
        public async Task LoseLife()
        {
            await _exerciseProgressionView.RemoveOneFruit();
        }
    }
}
