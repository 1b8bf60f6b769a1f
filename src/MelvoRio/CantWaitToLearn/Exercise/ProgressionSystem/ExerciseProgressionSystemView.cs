/*
 * Draws the exercise progress bar, whose head follows the bar, and a row of fruit images cloned
 * from one template, one per reward. SetReward keeps the RewardData list in reward and the clones
 * in Rewards, indexed together, and SetRewardImage swaps a clone's sprite by state. The bar's
 * local X is a linear map of a percentage from startX to endX, set at once or tweened.
 * RemoveOneFruit flings the last fruit away with a hand-made gravity fall and then destroys it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Rewards;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Exercise.ProgressionSystem
{
    public class ExerciseProgressionSystemView : MonoBehaviour
    {
        public Subject<GameObject> OnRewardGet { get; private set; } = new Subject<GameObject>();
        public enum RewardState
        {
            Default,
            Uncollected,
            Collected
        }

        [SerializeField] GameObject head;
        [SerializeField] GameObject progressBar;
        [SerializeField] Image fruitReward;
        [SerializeField] RectTransform fruitsContainer;
        [SerializeField] ParticleSystem MoveParticleSystem;

        /// <summary>
        /// Local X of the bar at 0 and at 1. The span between them is 521.8.
        /// </summary>
        private float startX = -270.9f;
        private float endX = 250.9f;
        /// <summary>
        /// Same list object the controller passes to SetReward, so a removal here changes the
        /// controller's list too. It is null until SetReward runs, so SetRewardImage fails before
        /// then.
        /// </summary>
        private List<RewardData> reward;
        /// <summary>
        /// Spawned fruit clones. Rewards[i] shows reward[i].
        /// </summary>
        public List<GameObject> Rewards = new List<GameObject>();
        /// <summary>
        /// Template's anchored position captured in Awake, so Reset can put it back.
        /// </summary>
        private Vector3 startPosition;

        [Inject]
        private RewardShowcaseView _rewardShowcaseView;
        [Inject]
        private RewardsCollectionsSystemView _rewardsCollectionsSystemView;

        private void Awake()
        {
            startPosition = fruitReward.rectTransform.anchoredPosition;

            // Puts the bar 10 percent of the span before the start: -270.9 + (-0.1 × 521.8) =
            // -323.08.
            SetPercentage(-0.1f);

            // The head stays invisible until Reset scales it up.
            head.transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Both reward and Rewards must contain the index. Any other state leaves the sprite null.
        /// </summary>
        public void SetRewardImage(RewardState rewardState, int index = 0)
        {
            Sprite RewardSprite = null;
            switch (rewardState)
            {
                case RewardState.Default:
                    RewardSprite = reward[index].rewardImage;
                    break;
                case RewardState.Collected:
                    RewardSprite = reward[index].rewardImageCollected;
                    break;
                case RewardState.Uncollected:

                    RewardSprite = reward[index].rewardImageUncollected;
                    break;
            }

            Rewards[index].GetComponent<Image>().sprite = RewardSprite;
        }

        /// <summary>
        /// Clones the template once per reward, but only while the template has a sprite. A missing
        /// sprite only logs, which leaves Rewards shorter than the list.
        /// </summary>
        public void SetReward(List<RewardData> rewards)
        {
            reward = rewards;
            for (int i = 0; i < rewards.Count; i++)
            {
                if (fruitReward == null)
                {
                    Debug.Log("No image???");
                }
                else if (fruitReward.sprite != null)
                {
                    var spawnedFruit = Instantiate(fruitReward, fruitsContainer);
                    // Sibling order follows the list order, so the fruits line up with their
                    // indices.
                    spawnedFruit.transform.SetSiblingIndex(i);
                    Rewards.Add(spawnedFruit.gameObject);
                    // Assumes Rewards was empty before this call, so the clone just added sits at
                    // index i.
                    SetRewardImage(RewardState.Uncollected, i);
                }
                else
                {
                    Debug.Log("No sprite???");
                }
            }
            // The template itself is hidden, and only its clones stay visible.
            fruitReward.gameObject.SetActive(false);
        }

        #region animating progress

        public async UniTask SetPercentageAnimated(float perc, bool bobHead = true)
        {
            if (bobHead)
            {
                // Kills earlier head tweens so that repeated bobs don't stack.
                head.transform.DOKill();

                head.transform.localScale = Vector3.one * .99f;
                // The scale change is tiny, but the huge overshoot on InOutBack turns it into a
                // visible jolt.
                head.transform.DOScale(1, .5f).SetEase(Ease.InOutBack).easeOvershootOrAmplitude = 750f;
                head.transform.DOPunchRotation(new Vector3(0, 0, 20), .7f, 3, .2f);
            }

            // For example, 0.5 gives -270.9 + 260.9 = -10.
            var x = GetPositionXAtPercentage(perc);

            // OnUpdate moves the head onto the bar every frame of the 0.6 second move. The await
            // finishes when the move ends.
            await progressBar.transform.DOLocalMoveX(x, 0.6f).SetEase(Ease.InOutSine).OnUpdate(UpdateHeadPosition);
        }
        public async Task RemoveOneFruit()
        {
            // Does nothing when there are no fruits left.
            if (Rewards.Count <= 0)
                return;

            var tempRewardToYeet = Rewards[Rewards.Count - 1];
            Rewards.Remove(tempRewardToYeet);
            reward.RemoveAt(reward.Count - 1);
            // Reparents with world position kept, so the fruit leaves the container's layout
            // without jumping.
            tempRewardToYeet.transform.SetParent(transform, true);

            var index = 1;
            #region yeeting fruit to text
            tempRewardToYeet.transform.DOScale(1.9f, 0.6f).SetEase(Ease.OutSine, 1.3f);
            // A relative rightward throw of a random 60 to 100 units. index stays 1, so it only
            // scales by one.
            tempRewardToYeet.transform.DOMoveX(Random.Range(60, 100) * index, 1f).SetRelative().SetEase(Ease.OutQuad);
            tempRewardToYeet.transform.DORotate(new Vector3(0f, 0f, 1f) * Random.Range(-30, -55), 1f);

            //Game feel tweaks

            // We make our own fall gravity
            float gravity = 0.32f;
            float speedY = 3.8f; // For first applied force
            float newY = tempRewardToYeet.transform.position.y;

            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(1.1f);
            // Runs every frame of the 1.1 second interval. At 60 fps deltaTime × 60 is 1, so
            // speedY goes 3.48, 3.16, … and turns negative after about 12 frames, so the fruit
            // rises and then falls.
            sequence.OnUpdate(() =>
            {
                // Apply the other forces acting upon our rigidbody
                speedY -= gravity * (Time.deltaTime * 60f);

                // Y is written directly, but X is read fresh each frame, so the DOMoveX tween
                // still moves the fruit sideways.
                newY += speedY;

                // Change position
                tempRewardToYeet.transform.position = new Vector3(tempRewardToYeet.transform.position.x, newY, tempRewardToYeet.transform.position.z);
            });

            await sequence.Play();

            // Every tween on the fruit lasts at most 1 second, so all have ended by the 1.1 second
            // mark when it is destroyed.
            Destroy(tempRewardToYeet);
            #endregion
        }

        /// <summary>
        /// Same mapping as SetPercentageAnimated but instant, with no head bob.
        /// </summary>
        public void SetPercentage(float perc)
        {
            var x = GetPositionXAtPercentage(perc);
            progressBar.transform.localPosition = new Vector3(x, progressBar.transform.localPosition.y, progressBar.transform.localPosition.z);

            UpdateHeadPosition();
        }

        /// <summary>
        /// Linear: 0 maps to startX and 1 to endX, and values outside that range extrapolate, as
        /// Awake's -0.1 does.
        /// </summary>
        private float GetPositionXAtPercentage(float perc)
        {
            var totalWidth = endX - startX;

            var progressWidth = perc * totalWidth;

            return startX + progressWidth;
        }

        private void UpdateHeadPosition()
        {
            head.transform.position = progressBar.transform.position;
        }
        #endregion

        public void Reset(bool activeFruit = true)
        {
            gameObject.SetActive(true);

            // Forget makes the rewind to 0 fire and forget, so Reset returns without waiting.
            // bobHead is false, so head tweens are not killed.
            SetPercentageAnimated(0, false).Forget();

            // Scales the head up from the zero scale set in Awake, after a 0.1 second delay.
            var getFruitTween = head.transform.DOScale(1, .5f).SetEase(Ease.OutBack).SetDelay(.1f);
            getFruitTween.easeOvershootOrAmplitude = .5f;

            // The template returns to the container at its captured position and scale 1, and is
            // visible only if activeFruit is true.
            fruitReward.gameObject.SetActive(activeFruit);
            fruitReward.transform.SetParent(fruitsContainer);
            fruitReward.rectTransform.anchoredPosition = startPosition;
            fruitReward.transform.localScale = Vector3.one;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Needs at least one fruit in Rewards. It lays out 1 + extraFruits copies of the first
        /// fruit in a row under the showcase. After 2 seconds the copies slide to the centre over
        /// 0.6 seconds. They are then hidden while the original fruit gets a scale punch, and 1
        /// second later the showcase hides and the fruit is added to the collection with an empty
        /// RewardData.
        /// </summary>
        public void TestBonusUpgrade(int extraFruits = 0)
        {
            GameObject go = new GameObject("fruitsHolder");
            go.transform.SetParent(_rewardShowcaseView.transform);
            go.transform.localPosition = Vector3.zero;

            HorizontalLayoutGroup lay = go.AddComponent<HorizontalLayoutGroup>();
            // Adding a layout group gives the object a RectTransform, which is sized here to 200
            // by 60.
            lay.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 60);
            lay.spacing = 10;
            lay.childAlignment = TextAnchor.MiddleCenter;
            lay.childForceExpandWidth = false;
            lay.childForceExpandHeight = false;

            List<GameObject> fruits = new List<GameObject>();

            fruits.Add(Instantiate(Rewards[0], go.transform));
            for (int i = 0; i < extraFruits; i++)
            {
                fruits.Add(Instantiate(Rewards[0], go.transform));
            }

            // Rebuilds at once, so the copies have their laid-out positions before they are shown.
            LayoutRebuilder.ForceRebuildLayoutImmediate(go.GetComponent<RectTransform>());

            _rewardShowcaseView.ShowStretched(go, 4);

            Sequence tweenSequence = DOTween.Sequence();
            tweenSequence.AppendInterval(2);
            tweenSequence.AppendCallback(() =>
            {
                // The layout is turned off first, or it would keep overriding the positions the
                // tweens set.
                lay.enabled = false;

                foreach (var item in fruits)
                {
                    item.transform.DOLocalMove(Vector3.zero, 0.6f).SetEase(Ease.InBack).easeOvershootOrAmplitude = 3;
                }
            });

            tweenSequence.AppendInterval(0.6f);
            tweenSequence.AppendCallback(() =>
            {
                foreach (var item in fruits)
                {
                    item.SetActive(false);
                }

                Rewards[0].SetActive(true);
                Rewards[0].transform.DOPunchScale(Vector3.one * 1.3f, 1f, 2, 0.3f);
            });

            tweenSequence.AppendInterval(1);
            tweenSequence.AppendCallback(() =>
            {
                _rewardShowcaseView.Hide();
                _rewardsCollectionsSystemView.AddReward(new RewardData(), Rewards[0]);
            });
        }
    }
}
