/*
 * Shows up to three reward card stacks built from a pooled set of stack and card objects. The
 * stacks are filled from a parsed config for the current gameworld view and slid on and off screen
 * with staggered tweens. Init must run first: it fills the pools, lays out the slot rects and
 * builds the first stacks. Each later change goes through RefreshStacks, which hides all pooled
 * objects, drops the stack subscriptions and rebuilds from currentCardRewardConfig. The config,
 * not the scene objects, holds what each stack contains, and AddCardToStack writes to it before
 * rebuilding.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.User.Services;
using MelvoRio.CantWaitToLearn.Gameworld;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class CardRewardView : MonoBehaviour
    {

        #region Fields

        /// <summary>
        /// Layout containers for the stack slots and the card slots; both are rebuilt before any
        /// positions are read from them.
        /// </summary>
        [SerializeField] private RectTransform StackPositionsRectTransform;
        [SerializeField] private RectTransform CardPositionsRectTransform;
        /// <summary>
        /// Slot transforms indexed in step with the stack pool; the first slot's x is also the
        /// on-screen x that every stack slides to.
        /// </summary>
        [SerializeField] private List<Transform> stackPositions;

        [Space(10), SerializeField] private CardBase cardRewardPrefab;
        [SerializeField] private CardRewardStack cardRewardStackPrefab;
        [SerializeField] public Transform stacks;
        [SerializeField] public Transform cards;

        [Space(10), SerializeField] private Button cancelCardsButton;

        public List<CardBase> CardRewardsPool => cardRewardsPool;
        public List<CardRewardStack> CardRewardStacksPool => cardRewardStacksPool;
        public List<CardRewardStack> Stacks { get; private set; } = new List<CardRewardStack>();
        private List<CardRewardStack> cardRewardStacksPool = new List<CardRewardStack>();
        private List<CardBase> cardRewardsPool = new List<CardBase>();
        private float stackOffscreenX;
        /// <summary>
        /// Set in OnDestroy so an animated refresh that resumes after destruction stops instead of
        /// rebuilding.
        /// </summary>
        private bool destroyed;
        public Button CancelCardsButton => cancelCardsButton;
        /// <summary>
        /// Interval sequence awaited by the stagger animation; killed when a new animated refresh
        /// starts.
        /// </summary>
        private Sequence tweenSequence;
        /// <summary>
        /// Holds what each stack contains; null when the provider parses no config, in which case
        /// no stacks are built.
        /// </summary>
        private CardRewardConfig currentCardRewardConfig;

        [Inject] private IUserService userService;
        [Inject] private GameworldData gameworldData;
        [Inject] private DiContainer container;
        #endregion

        #region MonoBehavior

        public void Init()
        {

            // These pool sizes set the limits: InitStacks indexes the pools directly, so a config
            // may hold at most three stacks and fifteen cards in total.
            for (int i = 0; i < 3; i++) {
	            CardRewardStack cardRewardStack = Instantiate(cardRewardStackPrefab, stacks);
				cardRewardStacksPool.Add(cardRewardStack);
				cardRewardStack.Init();
				cardRewardStack.gameObject.SetActive(false);

				for (int j = 0; j < 5; j++)
				{
                    // Cards go through the DI container so their injected fields are filled, while
                    // stacks use plain Instantiate.
                    CardBase cardReward = container.InstantiatePrefab(cardRewardPrefab, cardRewardStack.transform).GetComponent<CardBase>();
                    cardRewardsPool.Add(cardReward);
                    cardReward.gameObject.SetActive(false);
                }
			}

            // Rebuilt now so the layout-driven slot positions are current before InitStacks copies
            // them.
            ForceRebuildLayoutImmediate();

			InitStacksForId(gameworldData.CurrentViewId);

            // Parks the stacks 140 px past the right screen edge; InitStacks places them at their
            // slots, so they are moved out here.
            stackOffscreenX = Screen.width + 140;
            SetStackPositionsX(stackOffscreenX);

            CancelCardsButton.gameObject.SetActive(false);

        }
        private void ForceRebuildLayoutImmediate()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(StackPositionsRectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(CardPositionsRectTransform);
        }
        public async UniTask AddCardToStack(CardRewardStack cardRewardStack, CardBase cardReward, float t = -1)
        {
            // The stack must be in Stacks and a config must be loaded: IndexOf gives -1 otherwise,
            // and the config list index below throws.
            int index = Stacks.IndexOf(cardRewardStack);

            CardRewardData cardRewardData = new CardRewardData();
            cardRewardData.name = cardReward.name;

			// Inserted at the front to match the drawing order InitStacks builds, where the first
			// data entry is drawn on top.
			currentCardRewardConfig.cardRewardStacks[index].cardRewardData.Insert(0, cardRewardData);

            await cardRewardStack.AddCardToStack(cardReward, t);

            // Rebuilds every stack from the updated config so the shown cards come from the data,
            // not from the state left by the add animation.
            RefreshStacks();
		}
		private void InitStacks(CardRewardConfig cardRewardConfig)
        {
            // i walks the stack pool and slots together; j walks the shared card pool across all
            // stacks, so each stack takes the cards after the previous stack's.
            int i = 0;
            int j = 0;
            foreach (var cardRewardStackConfig in cardRewardConfig.cardRewardStacks)
            {
                List<CardBase> cards = new List<CardBase>();

                CardRewardStack cardRewardStack = cardRewardStacksPool[i];
                cardRewardStack.gameObject.SetActive(true);
                cardRewardStack.transform.position = stackPositions[i].position;
                Stacks.Add(cardRewardStack);

                int k = 0;
                foreach (var cardRewardData in cardRewardStackConfig.cardRewardData)
                {

                    CardBase cardReward = cardRewardsPool[j];
                    cardReward.gameObject.SetActive(true);
                    cardReward.transform.SetParent(cardRewardStack.transform);
                    // Each card moves to sibling 0, pushing earlier ones down, so the first data
                    // entry ends up last among the cards and is drawn on top.
                    cardReward.transform.SetSiblingIndex(0);
                    cardReward.transform.localPosition = Vector3.zero;
                    cardReward.transform.localScale = Vector3.one;
                    cardReward.SetData(cardRewardData);

                    cards.Add(cardReward);

                    k++;
                    j++;
                }

				// On each change to the stack's cards, the slot layout is recomputed for that
				// count and target screen positions and sizes are written onto the cards. The
				// handle is kept so ClearStacks can dispose it on rebuild, and AddTo also ends it
				// with this component. It is subscribed before SetCards so the handler is already
				// in place when the cards are set.
				cardRewardStack.OnCardsChangedDispose = cardRewardStack.OnCardsChanged.Subscribe(
                    changedCards =>
                    {
                        List<CardPosAndSizeData> data = AutoLayoutHelper.GetCardsPosAndSize(CardPositionsRectTransform, changedCards.Count);
                        for (var cardIndex = 0; cardIndex < changedCards.Count; cardIndex++)
                        {
                            CardBase card = changedCards[cardIndex];
                            card.positionAtScreen = data[cardIndex].position;
                            card.sizeAtScreen = data[cardIndex].size;
                        }
                    }
			    ).AddTo(this);

				cardRewardStack.SetCards(cards);
                cardRewardStack.AlignCards();

                i++;
            }
        }

        /// <summary>
        /// Kill stops a wait still running from an earlier animation. The total time is 0.75 s,
        /// split into 0.375 s out and 0.375 s in.
        /// </summary>
        public async void RefreshStacksWithAnimation()
        {
            DG.Tweening.Sequence tween = tweenSequence;
            if (tween != null)
                tween.Kill();

            float t = .75f;
            // Move out
            if (Stacks.Count > 0)
            {
                await AnimtateStacksStaggeredOut(t * .5f);
                // The await can outlast the component, so it returns before touching destroyed
                // objects.
                if (destroyed)
                    return;
            }

            // Refresh
            RefreshStacks();

            // The rebuilt stacks sit at their slots, so they jump offscreen first and then slide
            // in. They stay there when the view is coming-soon or has no stacks.
            SetStackPositionsX(stackOffscreenX);

            // Move in
            if (gameworldData.CurrentViewId != "coming-soon" && Stacks.Count > 0)
                AnimtateStacksStaggeredIn(t * .5f).Forget();
        }

		private void SetStackPositionsX(float targetX)
        {
            foreach (CardRewardStack cardRewardStack in Stacks)
            {
                cardRewardStack.transform.position = new Vector3(targetX, cardRewardStack.transform.position.y, cardRewardStack.transform.position.z);
            }
        }

        public async UniTask AnimtateStacksStaggeredIn(float t = 0.4f, float delay = 0)
        {
            await AnimtateStacksStaggeredToX(stackPositions[0].position.x, t: t, delay: delay, Ease.OutBack);
        }
        public async UniTask AnimtateStacksStaggeredOut(float t = 0.4f, float delay = 0)
        {
            await AnimtateStacksStaggeredToX(stackOffscreenX, t: t, delay: delay, Ease.OutQuint);
        }

        public async UniTask AnimtateStacksStaggeredToX(float targetX, float t, float delay = 0, Ease ease = Ease.OutQuad)
        {
            const float staggerStep = 0.1f;

            for (int i = 0; i < Stacks.Count; i++)
            {
                CardRewardStack stack = Stacks[i];
                // Stack i starts 0.1 s after stack i-1. DOKill drops any tween still moving the
                // stack so two tweens never fight over x, and SetLink kills the tween along with
                // this object.
                float currentDelay = delay + (i * staggerStep);
                stack.transform.DOKill();

                stack.transform.DOMoveX(targetX, t)
                    .SetDelay(currentDelay)
                    .SetEase(ease)
                    .SetLink(this.gameObject)
                    .ToUniTask()
                    .Forget();
            }

            // The wait lasts until the last stack finishes. For example, with 3 stacks, t 0.375
            // and delay 0, it is 0.375 + 0.2 = 0.575 s. The per-stack tweens are not awaited; only
            // this interval is.
            float totalDelay = delay + ((Stacks.Count - 1) * staggerStep);
            float animEndTime = t + totalDelay;

            tweenSequence = null;
            tweenSequence = DOTween.Sequence();
            await tweenSequence.AppendInterval(animEndTime);
        }

		public void RefreshStacks()
        {
			// Order matters here: pools are hidden and subscriptions disposed before InitStacks
			// adds to Stacks again, which would otherwise hold duplicates.
			ResetPools();
            ClearStacks();
            InitStacksForId(gameworldData.CurrentViewId);
		}
        private void InitStacksForId(string buildingOrStoryId)
		{
			// CardRewardConfigProvider must be set before Init or RefreshStacks runs.
			currentCardRewardConfig = CardRewardConfigProvider.ParseConfig(buildingOrStoryId);
			if (currentCardRewardConfig != null)
                InitStacks(currentCardRewardConfig);

        }
        /// <summary>
        /// Returns the first stack in slot order with no cards, or null when every stack has cards
        /// or none exist.
        /// </summary>
        public CardRewardStack GetFirstEmptyStack()
        {
            foreach (CardRewardStack cardRewardStack in Stacks)
            {
                if (cardRewardStack.Cards.Count == 0)
                    return cardRewardStack;
            }

            return null;
        }
        private void ClearStacks()
        {
            foreach (CardRewardStack cardRewardStack in Stacks)
            {
                cardRewardStack.OnCardsChangedDispose?.Dispose();
                cardRewardStack.OnCardsChangedDispose = null;
            }

            Stacks.Clear();
        }
        private void ResetPools()
        {
            foreach (CardRewardStack cardRewardStack in cardRewardStacksPool)
            {
                cardRewardStack.gameObject.SetActive(false);
            }

            foreach (CardBase cardReward in cardRewardsPool)
            {
                // Destroyed Unity objects compare equal to null, so cards destroyed elsewhere are
                // skipped here.
                if (cardReward != null)
                    cardReward.gameObject.SetActive(false);
			}
		}

        private void OnDestroy()
        {
	        destroyed = true;
        }

        #endregion

        public CardConfigProviderBase CardRewardConfigProvider { get; set; }
    }
}
