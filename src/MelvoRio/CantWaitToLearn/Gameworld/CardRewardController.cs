/*
 * Runs the card reward screen at two levels: the player taps a reward stack to open it and see its
 * cards, then taps cancel to close it. Init wires pointer and click streams once on every pooled
 * stack and card, the cancel button and the page swiper. The private state field gates each
 * stream, so stack input counts only while stacks are shown, and card or cancel input counts only
 * while a stack is open. TappedStack and TappedCancel switch between the two states, block input
 * and the swiper around the animations, and raise OnOpenedStack or OnClosedStack.
 */
using System;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Shared;
using Zenject;
using UniRx;
using UniRx.Triggers;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class CardRewardController : MonoBehaviour
    {
        /// <summary>
        /// Selects which input streams are live; the field starts as Stacks, the first value.
        /// </summary>
        private enum State
        {
            Stacks,
            Cards,
        }

        [Inject] private readonly CardRewardView view = default;
        [Inject] private readonly IPageSwiper swiper = default;
        [Inject] private readonly ExerciseInteractionBlockView interactionBlocker = default;

        private State state;
        private CardRewardStack currentStack;

        /// <summary>
        /// Both subjects always emit 1, so subscribers learn only that a stack opened or closed,
        /// not which one.
        /// </summary>
        public Subject<int> OnOpenedStack { get; private set; } = new Subject<int>();
        public Subject<int> OnClosedStack { get; private set; } = new Subject<int>();

        public Transform[] stackPositions;

        /// <summary>
        /// Each call adds another full set of subscriptions on top of earlier ones.
        /// </summary>
        public void Init()
        {
            view.Init();
            Subscribe();
        }

        private void Subscribe()
        {
            // Every pooled stack is wired once: Stacks is refilled from the pool on each page change.
            foreach (var stack in view.CardRewardStacksPool)
            {
                // Per-stack flags shared by the three lambdas below: leftButton is armed by a
                // press, and activated marks that the press ended in a click that opened the
                // stack.
                var leftButton = false;
                var activated = false;

                stack.Button.OnPointerExitAsObservable()
                    .Where(_ => state == State.Stacks)
                    .Subscribe(x =>
                    {
                        if (!leftButton || activated) return;

                        // if left button while quickly tapping, reset out
                        leftButton = false;
                        stack.PushIn(stack.DefaultOffset);
                    })
                    .AddTo(this);

                stack.Button.OnPointerDownAsObservable()
                    .Where(_ => state == State.Stacks)
                    .Subscribe(x =>
                    {
                        // While held, the stack is pushed in to 70% of its resting offset, rounded
                        // down; an offset of 20 gives 14.
                        stack.PushIn(Mathf.FloorToInt(stack.DefaultOffset * 0.7f));
                        leftButton = true;
                        activated = false;
                    })
                    .AddTo(this);

                // Clicks on an empty stack are dropped, so a stack with no cards can never be
                // opened.
                stack.GetComponent<UnityEngine.UI.Button>().OnPointerClickAsObservable()
                    .Where(_ => stack.Cards.Count > 0)
                    .Where(_ => state == State.Stacks)
                    .Subscribe(x =>
                    {
                        TappedStack(stack);
                        // This is set after TappedStack has run up to its first await, so a
                        // pointer exit after the click no longer resets the offset.
                        activated = true;
                    })
                    .AddTo(this);
            }

            foreach (var card in view.CardRewardsPool)
            {
                card.GetComponent<UnityEngine.UI.Button>().OnPointerUpAsObservable()
                    .Where(_ => state == State.Cards)
                    .Subscribe(_ =>
                    {
                        card.Tapped().Forget();
                    })
                    .AddTo(this);
            }

            view.CancelCardsButton.OnClickAsObservable()
                .Where(_ => state == State.Cards)
                .Subscribe(x =>
                {
                    TappedCancel();
                })
                .AddTo(this);

            swiper.OnSwipeRX.Subscribe(pageInt =>
            {
                view.RefreshStacksWithAnimation();
            });
        }

        public void SetCardRewardConfigProvider(CardConfigProviderBase cardPolaroidConfigProvider)
        {
            view.CardRewardConfigProvider = cardPolaroidConfigProvider;
        }

        private async void TappedStack(CardRewardStack stack)
        {
            OnOpenedStack.OnNext(1);

            currentStack = stack;
            swiper.SetInteractivity(false);
            interactionBlocker.Activate();

            // Animations
            view.AnimtateStacksStaggeredOut(.5f, .12f).Forget();
            stack.ReparentCardsTo(view.cards);
            // The stagger-out is not awaited, so it runs alongside the stack's open animation, and
            // input stays blocked until Open finishes.
            await stack.Open();

            interactionBlocker.Deactivate();

            foreach (var card in stack.Cards)
            {
                card.Opened();
            }

            view.CancelCardsButton.gameObject.SetActive(true);
            // The state changes last, so card taps and cancel clicks are ignored until the cards
            // are open and Opened has run on each.
            state = State.Cards;
        }

        private async void TappedCancel()
        {
            if (state == State.Cards)
            {
                OnClosedStack.OnNext(1);

                // The swiper is enabled again before the close animation starts, but the blocker
                // still covers input until Close completes.
                swiper.SetInteractivity(true);
                view.AnimtateStacksStaggeredIn(.4f, 0).Forget();

                interactionBlocker.Activate();

                await currentStack.Close();

                interactionBlocker.Deactivate();

                // Cards go back under their own stack only after the close animation, which undoes
                // the move into view.cards made on opening.
                currentStack.ReparentCardsTo(currentStack.transform);

                view.CancelCardsButton.gameObject.SetActive(false);
                state = State.Stacks;
            }
        }

        public async UniTask AddCardToStack(CardRewardStack cardRewardStack, CardBase cardReward, float t = -1)
        {
            // Each card added here gets its own pointer-up subscription, disposed along with this
            // component, that taps the card only while a stack is open.
            await view.AddCardToStack(cardRewardStack, cardReward, t);

            // Add to tapping list
            cardReward.Button.OnPointerUpAsObservable()
                .Where(_ => state == State.Cards)
                .Subscribe(_ =>
                {
                    cardReward.Tapped().Forget();
                })
                .AddTo(this);
        }
    }
}
