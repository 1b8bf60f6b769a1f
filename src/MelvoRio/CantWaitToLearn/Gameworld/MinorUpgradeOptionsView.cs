using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    /// <summary>
    /// Shows the minor upgrade options side by side, popping them in one after another, and
    /// shrinks them away again once one has been picked.
    /// </summary>
    public class MinorUpgradeOptionsView : MonoBehaviour
    {
        [SerializeField] private float showDuration = 0.4f;
        [SerializeField] private float showStagger = 0.15f;
        [SerializeField] private float hideDuration = 0.33f;

        private List<GameObject> shownRewards = new List<GameObject>();

        public async UniTask ShowRewards(List<GameObject> rewardGameObjects)
        {
            shownRewards = new List<GameObject>(rewardGameObjects);
            transform.localScale = Vector3.one;

            Sequence sequence = DOTween.Sequence();
            for (int i = 0; i < shownRewards.Count; i++)
            {
                var reward = shownRewards[i];
                reward.transform.SetParent(transform, false);
                reward.transform.localScale = Vector3.zero;
                reward.SetActive(true);
                sequence.Insert(i * showStagger, reward.transform.DOScale(1f, showDuration).SetEase(Ease.OutBack));
            }
            await sequence.AwaitForComplete();
        }

        public UniTask TweenDown()
        {
            return TweenDown(null);
        }

        /// <summary>
        /// Shrinks every shown option but keptReward, then hides this view. keptReward is moved
        /// under this view's parent first, keeping its world position, so it stays visible.
        /// </summary>
        public async UniTask TweenDown(GameObject keptReward)
        {
            if (keptReward != null)
            {
                keptReward.transform.SetParent(transform.parent, true);
            }

            Sequence sequence = DOTween.Sequence();
            foreach (var reward in shownRewards)
            {
                if (reward != null && reward != keptReward)
                {
                    reward.transform.DOKill();
                    sequence.Join(reward.transform.DOScale(0f, hideDuration).SetEase(Ease.InBack));
                }
            }
            await sequence.AwaitForComplete();

            shownRewards.Clear();
            gameObject.SetActive(false);
        }
    }
}
