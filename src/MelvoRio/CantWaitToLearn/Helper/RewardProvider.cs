/*
 * Hands out reward entries with their sprites loaded, using image loading inherited from
 * ImageProvider. The entry list is read lazily from a JSON collection the first time
 * RewardEntryCollection is read. Random picks avoid recently given entries by tracking them in
 * activeRewards until every entry has been used once. Each handed-out reward is stored under a
 * generated internal id so GetRewardData can find it later. Two fixed present rewards are built on
 * demand and kept until Reset or ClearUnmanagedAssessmentTextures runs; Reset also drops the
 * loaded list and the stored rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.ProgressionSystem;
using MelvoRio.CantWaitToLearn.Programme.Provider;

namespace MelvoRio.CantWaitToLearn.Helper
{
    public class RewardProvider : ImageProvider, IProgrammeResettableProvider
    {
        /// <summary>
        /// Null until loaded; reading RewardEntryCollection loads it on demand.
        /// </summary>
        protected List<RewardEntry> rewardEntryCollection;

        /// <summary>
        /// Rewards handed out so far, keyed by InternalId; its Count is also used to build the next
        /// InternalId.
        /// </summary>
        private Dictionary<string, RewardData> rewardCollection = new Dictionary<string, RewardData>();

        /// <summary>
        /// Entries picked since the list was last emptied; the next random pick excludes them.
        /// </summary>
        protected List<RewardEntry> activeRewards = new List<RewardEntry>();
        private List<Texture2D> unmanagedAssessmentButtonTextures = new List<Texture2D>();

        /// <summary>
        /// Present rewards built by GetPresentData and GetMajorPresentData; null means the next
        /// call builds them again.
        /// </summary>
        private RewardData UpgradeMinorAvailable;
        private RewardData UpgradeMajorAvailable;

        protected string Path => "imagecollection/rewardscollection.json";

        public List<RewardEntry> RewardEntryCollection
        {
            get
            {
                if (rewardEntryCollection == null)
                {
                    LoadEntryCollection();
                }
                return rewardEntryCollection;
            }
            protected set => rewardEntryCollection = value;
        }
        public UniTask Reset()
        {
            rewardCollection.Clear();
            activeRewards.Clear();
            UpgradeMinorAvailable = null;
            UpgradeMajorAvailable = null;

            // Dropping the loaded collection makes the next read of the property load it again.
            if (rewardEntryCollection != null)
            {
                rewardEntryCollection.Clear();
                rewardEntryCollection = null;
            }

            ClearUnmanagedTextures();

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Builds the minor present once from fixed image hashes. Later calls reuse it but still
        /// pass it through EnsureImagesAvailable, which assigns its sprites again.
        /// </summary>
        public async UniTask<RewardData> GetPresentData()
        {
            if (UpgradeMinorAvailable == null)
            {
                var img = new ImageReference() { hash = "present", ext = ".png" };
                var imgCollected = new ImageReference() { hash = "present-collected", ext = ".png" };

                var entry = new RewardEntry
                {
                    RewardId = "present",
                    ImageReference = img,
                    ImageReferenceCollected = imgCollected
                };

                UpgradeMinorAvailable = new RewardData() { rewardEntry = entry, rewardId = entry.RewardId, InternalId = string.Format("present") };
            }

            return await EnsureImagesAvailable(UpgradeMinorAvailable);
        }

        public async UniTask<RewardData> GetMajorPresentData()
        {
            if (UpgradeMajorAvailable == null)
            {
                var img = new ImageReference() { hash = "presentMajor", ext = ".png" };
                var imgCollected = new ImageReference() { hash = "presentMajor-collected", ext = ".png" };

                var entry = new RewardEntry
                {
                    RewardId = "present",
                    ImageReference = img,
                    ImageReferenceCollected = imgCollected
                };

                UpgradeMajorAvailable = new RewardData() { rewardEntry = entry, rewardId = "presentMajor", InternalId = "presentMajor" };
            }

            return await EnsureImagesAvailable(UpgradeMajorAvailable);
        }
        /// <summary>
        /// Virtual, so a subclass can fill the list another way; replaces any list already held.
        /// </summary>
        public virtual void LoadEntryCollection()
        {
            rewardEntryCollection = contentService.LoadJson<List<RewardEntry>>("content", Path);
        }

        /// <summary>
        /// Looks the entry up by RewardId instead of picking at random, but records it the same way
        /// as the overload below.
        /// </summary>
        public async UniTask<RewardData> GetRandomEntry(string RewardId)
        {
            RewardEntry entry = GetRandomFruit(RewardId);

            // InternalId appends the number of rewards handed out so far; for example, RewardId
            // "apple" with two earlier rewards gives "apple2".
            RewardData newData = new RewardData() { rewardEntry = entry, rewardId = entry.RewardId, InternalId = string.Format("{0}{1}", entry.RewardId, rewardCollection.Count) };
            rewardCollection.Add(newData.InternalId, newData);

            // Cache it so same fruit is not shown again directly in other exercise
            activeRewards.Add(entry);

            // Reset the list if all are shown
            if (activeRewards.Count >= rewardEntryCollection.Count)
            {
                // With 4 entries in the collection, the fourth pick brings the count to 4 and
                // empties the list, so every entry is available again.
                activeRewards.Clear();
            }

            // Reads the stored RewardData back, so the sprites are set on the same object kept in
            // rewardCollection.
            return await EnsureImagesAvailable(rewardCollection[newData.InternalId]);
        }

        public async UniTask<RewardData> GetRandomEntry()
        {
            RewardEntry entry = GetRandomFruit();

            RewardData newData = new RewardData() { rewardEntry = entry, rewardId = entry.RewardId, InternalId = string.Format("{0}{1}", entry.RewardId, rewardCollection.Count) };
            rewardCollection.Add(newData.InternalId, newData);

            // Cache it so same fruit is not shown again directly in other exercise
            activeRewards.Add(entry);

            // Reset the list if all are shown
            if (activeRewards.Count >= rewardEntryCollection.Count)
            {
                activeRewards.Clear();
            }

            return await EnsureImagesAvailable(rewardCollection[newData.InternalId]);
        }

        public RewardEntry GetRandomFruit(bool excludeActiveRewards = true)
        {
            // Pick a fruit randomly excluding as much results as posiible from already active choises
            List<RewardEntry> availableFruits = excludeActiveRewards ? RewardEntryCollection.Except(activeRewards).ToList() : RewardEntryCollection.ToList();
            // Random.Range with int bounds excludes the maximum, so the index runs from 0 to Count
            // - 1. For example, 4 entries with 1 active leave 3 candidates, at indexes 0 to 2.
            return availableFruits[UnityEngine.Random.Range(0, availableFruits.Count)];
        }

        /// <summary>
        /// Returns the first entry whose RewardId matches, or null when none does.
        /// </summary>
        public RewardEntry GetRandomFruit(string rewardId)
        {
            return RewardEntryCollection.FirstOrDefault(x => x.RewardId == rewardId);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an id not handed out since the
        /// last Reset.
        /// </summary>
        public UniTask<RewardData> GetRewardData(string internalId)
        {
            return UniTask.FromResult(rewardCollection[internalId]);
        }

        public async UniTask<Sprite> GetRewardImage(string internalId, ExerciseProgressionSystemView.RewardState rewardType)
        {
            // Matches the given id against entry RewardId values and returns null when no entry
            // matches.
            RewardEntry entryData = RewardEntryCollection.Find((i) => i.RewardId == internalId);

            if (entryData == null)
            {
                return null;
            }

            ImageReference RewardAssetReference = GetImageReference(entryData, rewardType);
            return await GetSprite(RewardAssetReference);
        }

        /// <summary>
        /// Picks the image for the requested state; any other state gives null.
        /// </summary>
        private ImageReference GetImageReference(RewardEntry rewardEntry, ExerciseProgressionSystemView.RewardState rewardType)
        {
            var Reward = rewardType switch
            {
                ExerciseProgressionSystemView.RewardState.Default => rewardEntry.ImageReference,
                ExerciseProgressionSystemView.RewardState.Collected => rewardEntry.ImageReferenceCollected,
                ExerciseProgressionSystemView.RewardState.Uncollected => rewardEntry.ImageReferenceUncollected,
                _ => null
            };

            return Reward;
        }

        /// <summary>
        /// Destroys each texture in the list and empties it, then clears both present rewards so
        /// they are rebuilt on next use.
        /// </summary>
        public void ClearUnmanagedAssessmentTextures()
        {
            foreach (Texture2D texture in unmanagedAssessmentButtonTextures)
            {
                Debug.Log("[" + GetType().Name + "] Destroying ASSESSMENT texture:" + texture.name);
                UnityEngine.Object.Destroy(texture); // Unload the texture manually.
            }

            unmanagedAssessmentButtonTextures.Clear();

            UpgradeMinorAvailable = null;
            UpgradeMajorAvailable = null;
        }

        /// <summary>
        /// Loads a sprite for each image reference that is set, passing its hash along, and writes
        /// the sprite onto the given RewardData, then returns that same object.
        /// </summary>
        private async UniTask<RewardData> EnsureImagesAvailable(RewardData rewardData)
        {
            RewardEntry rewardEntry = rewardData.rewardEntry;

            if (rewardEntry.ImageReference != null)
            {
                rewardData.rewardImage = await GetSprite(rewardEntry.ImageReference,rewardEntry.ImageReference.hash);
            }

            if (rewardEntry.ImageReferenceUncollected != null)
            {
                rewardData.rewardImageUncollected = await GetSprite(rewardEntry.ImageReferenceUncollected, rewardEntry.ImageReferenceUncollected.hash);
            }

            if (rewardEntry.ImageReferenceCollected != null)
            {
                rewardData.rewardImageCollected = await GetSprite(rewardEntry.ImageReferenceCollected, rewardEntry.ImageReferenceCollected.hash);
            }

            return rewardData;
        }
    }
}
