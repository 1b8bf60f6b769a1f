/*
 * Animates a pile of reward cards between an offset diagonal stack and a spread-out screen layout.
 * CardRewardStack owns the ordered Cards list and places each card by index. Each CardBase records
 * the stack position and scale that Close and AddCardToStack tween back to, while Open tweens to
 * positionAtScreen and sizeAtScreen, which must be set on each card beforehand. SetCards must run
 * before the other calls, and DOTween blendable moves let a hop ride on top of each main move.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    /// <summary>
    /// Holds a card's reward data and the cached poses the stack animates between. Tapped and
    /// Opened are virtual no-ops that subclasses can override.
    /// </summary>
    public class CardBase : MonoBehaviour
    {
        public CardRewardData data;
        [HideInInspector] public Vector3 positionAtStack;
        [HideInInspector] public Vector3 scaleAtStack;
        [HideInInspector] public Vector3 positionAtScreen;
        [HideInInspector] public Vector3 sizeAtScreen;

        Button _button;
        public Button Button
        {
            get => _button;
            private set => _button = value;
        }

        void Start()
        {
            _button = GetComponent<Button>();
        }

        public virtual void SetData(CardRewardData data)
        {
            this.data = data;
        }

        public virtual async UniTask Tapped()
        {
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Records the current world position as the stack position, and a uniform scale of stack
        /// width over card width. The stack's lossyScale.x appears on both sides of the fraction
        /// and cancels, so a 200-wide stack and a 400-wide card give 0.5. Call it once the card
        /// sits in its stack slot.
        /// </summary>
        public void AlightWithStackTransform(Transform transform)
        {
            RectTransform refRT = GetComponent<RectTransform>();
            RectTransform stackRT = transform.GetComponent<RectTransform>();
            positionAtStack = this.transform.position;
            scaleAtStack = Vector3.one * (stackRT.sizeDelta.x * transform.lossyScale.x) / (refRT.sizeDelta.x * transform.lossyScale.x);
            this.transform.position = positionAtStack;
            this.transform.localScale = scaleAtStack;
        }

        public virtual void Opened()
        {
        }
    }


    public class CardRewardStack : MonoBehaviour
    {
        /// <summary>
        /// The property starts with a null list, so Cards is null until SetCards runs. Assigning
        /// Cards notifies CardsRX subscribers, but AddCard changes the list in place, so only
        /// OnCardsChanged fires.
        /// </summary>
        private IReactiveProperty<List<CardBase>> cardsRX = new ReactiveProperty<List<CardBase>>();
        public IReactiveProperty<List<CardBase>> CardsRX
        {
            get => cardsRX;
            set => cardsRX = value;
        }
        
        ISubject<List<CardBase>> onCardsChanged = new Subject<List<CardBase>>();
        public ISubject<List<CardBase>> OnCardsChanged
        {
            get => onCardsChanged;
        }

        public IDisposable OnCardsChangedDispose;

        public int DefaultOffset { get; private set; } = 12;

        Button _button;

        public Button Button
        {
            get => _button;
            private set => _button = value;
        }

        public List<CardBase> Cards
        {
            get => CardsRX.Value;
            private set => CardsRX.Value = value;
        }

        public void Init()
        {
            this._button = GetComponent<Button>();
            this.gameObject.SetActive(true);
            this.transform.localScale = Vector3.one;
        }

        #region Open
        /// <summary>
        /// Spreads the cards to their screen slots one after another, 0.08 s apart. With n cards
        /// the call takes about 0.08·(n−1)+0.45 s, and the ButtonFeedback start scale is captured
        /// only after that final wait, at the enlarged size.
        /// </summary>
        public async UniTask Open()
        {
            float openTime = 0.25f;
            foreach (CardBase card in Cards)
            {
                DOTween.Kill(card.transform);
            }
            for (int i = 0; i < Cards.Count; i++)
            {
                if (i > 0)
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(0.08f));
                }
                CardBase card = Cards[i];
                var rectTrans = card.transform.GetComponent<RectTransform>();
                Vector3 posAtScreen = card.positionAtScreen;
                Vector3 sizeAtScreen = card.sizeAtScreen;
                // Fits the card's width into the smaller side of its screen slot. A 300×400 slot
                // with a 150-wide card gives scale 2, briefly overshot by 0.1.
                Vector3 scaleTarget = Vector3.one * (Mathf.Min(sizeAtScreen.x, sizeAtScreen.y)) / (rectTrans.sizeDelta.x);
                Vector3 moveTarget = (posAtScreen - card.transform.position);
                card.transform.DOBlendableMoveBy(moveTarget, openTime);
                // Blendable moves add together, so this 90-unit hop up and back (two yoyo loops of
                // half openTime) rides on the main move and ends with a small downward punch.
                card.transform.DOBlendableMoveBy(Vector3.up * 90, openTime*0.5f).SetLoops(2,LoopType.Yoyo).SetEase(Ease.OutQuad).OnComplete(() => {
                    card.transform.DOPunchPosition(Vector3.down * 8, 0.25f, 3, 1);
                });
                card.transform.DOScale(scaleTarget + Vector3.one * 0.1f, openTime*0.5f).SetEase(Ease.OutExpo).OnComplete(() => {
                    card.transform.DOScale(scaleTarget, openTime*0.5f).SetEase(Ease.OutBack);
                });
            }
            await UniTask.Delay(TimeSpan.FromSeconds(openTime+0.2f));
            foreach (CardBase card in Cards)
            {
                card.GetComponent<ButtonFeedback>().SetStartScaleAtCurrent();
            }
        }
        #endregion

        #region Close
        /// <summary>
        /// Returns cards to their recorded stack poses, last card first and 0.08 s apart, with a
        /// downward dip, a slight scale undershoot and rotation reset. It waits 0.63 s after the
        /// final card starts.
        /// </summary>
        public async UniTask Close()
        {
            float openTime = 0.23f;
            for (int i = Cards.Count - 1; i >= 0; i--)
            {
                if (i < Cards.Count - 1)
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(0.08f));
                }
                CardBase card = Cards[i];
                DOTween.Kill(card.transform); 
                card.transform.DORotate(Vector3.zero, 0.2f);
                Vector3 positionAtstack = card.positionAtStack;
                Vector3 scaleTarget = card.scaleAtStack;
                Vector3 moveTarget = (positionAtstack - card.transform.position);
                card.transform.DOBlendableMoveBy(moveTarget, openTime);
                card.transform.DOBlendableMoveBy(Vector3.up * -55, openTime*0.5f).SetLoops(2,LoopType.Yoyo).SetEase(Ease.OutQuad).OnComplete(() => {
                    card.transform.DOPunchPosition(new Vector3(1,1,0)*5, 0.3f, 3, 1);
                });
                card.transform.DOScale(scaleTarget + Vector3.one * -0.1f, openTime*0.5f).SetEase(Ease.OutExpo).OnComplete(() => {
                    card.transform.DOScale(scaleTarget, openTime*0.5f).SetEase(Ease.OutBack);
                });
            }
            await UniTask.Delay(TimeSpan.FromSeconds(openTime+0.4f));
        }
        #endregion

        /// <summary>
        /// Puts a card on the stack and tweens it in over t seconds from wherever it is; t is 0.33
        /// when left at -1. The call returns t + 0.31 s later, and AddCard runs first so AlignCards
        /// computes slots with the new count.
        /// </summary>
        public async UniTask AddCardToStack(CardBase card, float t = -1)
        {
            if (t == -1)
            {
                t = 0.33f;
            }
            AddCard(card);
            card.transform.SetParent(this.transform, true);
            card.transform.SetSiblingIndex(Cards.Count - 1);
            // AlignCards snaps every card, this one included, into its slot to record
            // positionAtStack and scaleAtStack. Restoring the saved local pose afterwards puts the
            // new card back where it started, so only the tween moves it.
            Vector3 localPosPrev = card.transform.localPosition;
            Vector3 localScalePrev = card.transform.localScale;
            AlignCards();
            card.transform.localPosition = localPosPrev;
            card.transform.localScale = localScalePrev;
            DOTween.Kill(card.transform);
            Vector3 positionAtstack = card.positionAtStack;
            Vector3 scaleTarget = card.scaleAtStack;
            Vector3 moveTarget = (positionAtstack - card.transform.position);
            card.transform.DOBlendableMoveBy(moveTarget, t);
            card.transform.DOBlendableMoveBy(Vector3.up * -45, t*0.5f).SetLoops(2,LoopType.Yoyo).SetEase(Ease.OutQuad).OnComplete(() => {
                card.transform.DOPunchPosition(new Vector3(1,1,0)*5, 0.3f, 3, 1);
            });
            card.transform.DOScale(scaleTarget + Vector3.one * -0.1f, t*0.5f).SetEase(Ease.OutExpo).OnComplete(() => {
                card.transform.DOScale(scaleTarget, t*0.5f).SetEase(Ease.OutBack);
            });
            await UniTask.Delay(TimeSpan.FromSeconds(t + 0.31f));
        }

        public void SetCards(List<CardBase> Cards)
        {
            this.Cards = Cards;
            onCardsChanged.OnNext(Cards);
        }

        public void AddCard(CardBase card)
        {
            Cards.Insert(0, card);
            onCardsChanged.OnNext(Cards);
        }

        public bool ContainsCard(string minorUpgradeId)
        {
            foreach (CardBase card in Cards)
            {
                if (card.data.name == minorUpgradeId)
                {
                    return true;
                }
            }
            return false;
        }

        public void AlignCards()
        {
            PositionCards(Cards);
            foreach (CardBase card in Cards)
            {
                card.AlightWithStackTransform(this.transform);
            }
        }

        public void PositionCards(List<CardBase> Cards)
        {
            List<Vector3> offsetedCardPositions = GetOffsetedCardPositions(DefaultOffset);
            for (int i = 0; i < Cards.Count; i++)
            {
                CardBase card = Cards[i];
                card.transform.localPosition = offsetedCardPositions[i];
            }
        }

        /// <summary>
        /// Card i sits (Count−i) steps down and left, with z raised by the same amount. For 3 cards
        /// at 12 px, indices 0, 1 and 2 land at (−36,−36,36), (−24,−24,24) and (−12,−12,12), so the
        /// card AddCard inserts at 0 lies farthest out.
        /// </summary>
        public List<Vector3> GetOffsetedCardPositions(int offsetPixels)
        {
            List<Vector3> positions = new List<Vector3>();
            for (int i = 0; i < Cards.Count; i++)
            {
                Vector3 pos = -GetOffsetedCardPosition(i, offsetPixels);
                positions.Add(pos);
            }
            return positions;
        }

        public Vector3 GetOffsetedCardPosition (int carNum, int offsetPixels){
            return -(new Vector3(-1,-1,1) * (Cards.Count - carNum) * offsetPixels);
        }

        /// <summary>
        /// Tweens the cards over 0.2 s to the diagonal layout using the given pixel step instead of
        /// DefaultOffset. A lone card is left where it is.
        /// </summary>
        internal void PushIn(int pixels)
        {
            if (Cards.Count == 1)
            {
                return;
            }
            List<Vector3> offsetedCardPositions = GetOffsetedCardPositions(pixels);
            for (int i = 0; i < Cards.Count; i++)
            {
                CardBase card = Cards[i];
                DOTween.Kill(card.transform);
                card.transform.DOLocalMove(offsetedCardPositions[i], 0.2f);
            }
        }

        /// <summary>
        /// Keeps world positions. Because each card moves to sibling 0 in turn, the cards end up in
        /// reverse list order at the front of the new parent, with Cards[0] drawn last among them.
        /// </summary>
        public void ReparentCardsTo (Transform parent){
            foreach (CardBase card in Cards)
            {
                card.transform.SetParent(parent, true);
                card.transform.SetSiblingIndex(0);
            }
        }
    }
}
