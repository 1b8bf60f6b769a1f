using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    // Animation for animating out phase one. Phase one has objects being dragged into slots.
    // This class animates them out and prepares them for phase two, when this view is done._
    public class AnimatedPhaseOneSubview : BaseAnimatedSubview
    {
        [SerializeField] private Image backgroundImage;

        [SerializeField] private Transform destinationSlot;
        [SerializeField] private Transform sourceSlot;
        [SerializeField] private RectTransform submitButton;

        private RectTransform backgroundImageRt;
        private Transform destinationSlotCharacter;
        private Transform sourceSlotCharacter;

        private bool isSubtractionVariant;

        /// <summary>
        /// The character is expected at child index 1 of each slot, and the background at index 0.
        /// </summary>
        private void Awake()
        {
            backgroundImageRt = backgroundImage.GetComponent<RectTransform>();
            destinationSlotCharacter = destinationSlot.GetChild(1).GetComponent<RectTransform>();
            sourceSlotCharacter = sourceSlot.GetChild(1).GetComponent<RectTransform>();
        }


        public void InitSubtractionVariant()
        {
            // Read by AnimateOut, so this must run before it.
            isSubtractionVariant = true;

            // Move destination slot because the scissors layout is longer than the layout for the plus symbol
            destinationSlot.localPosition = new(275, destinationSlot.localPosition.y);

            #region Destination slot
            // Move destination character to the right position
            destinationSlotCharacter.localPosition = new(345, destinationSlotCharacter.localPosition.y);
            destinationSlotCharacter.localScale = new(1, 1);

            // Mirror destination slot on x axis
            var destinationSlotBackground = destinationSlot.transform.GetChild(0).GetComponent<RectTransform>();
            // Flipping the scale mirrors the background, so its x offset is negated to keep it on
            // the same side.
            destinationSlotBackground.localScale = new(-1, 1);
            destinationSlotBackground.localPosition = new(destinationSlotBackground.localPosition.x * -1, destinationSlotBackground.localPosition.y);
            destinationSlotBackground.GetComponentInChildren<TMP_Text>().transform.localScale = new(-1, 1); // Invert parent mirroring for icon, so it's in the right position
            #endregion

            #region Source slot
            // Move source slot
            sourceSlot.localPosition = new(-260, sourceSlot.localPosition.y);

            // Move source character to now free space
            sourceSlotCharacter.localPosition = new(-370, sourceSlotCharacter.localPosition.y);

            // Mirror source character
            sourceSlotCharacter.localScale = new(-1, 1);

            // Mirror source slot on x axis
            var sourceSlotBackground = sourceSlot.GetChild(0).GetComponent<RectTransform>();
            sourceSlotBackground.localScale = new(-1, 1);
            sourceSlotBackground.localPosition = new(sourceSlotBackground.localPosition.x * -1, sourceSlotBackground.localPosition.y);
            sourceSlotBackground.GetComponentInChildren<TMP_Text>().transform.localScale = new(-1, 1); // Invert parent mirroring for icon, so it's in the right position
            #endregion
        }

        public override UniTask AnimateOut()
        {
            // Every tween is killed first so an unfinished pop-in cannot override the exit scale.
            backgroundImage.DOFade(1, .5f);

            destinationSlotCharacter.DOKill();
            destinationSlotCharacter.DOScale(0, .4f).SetEase(Ease.InOutQuad);

            sourceSlotCharacter.DOKill();
            sourceSlotCharacter.DOScale(0, .4f).SetEase(Ease.InOutQuad);

            destinationSlot.DOKill();
            destinationSlot.DOScale(.7f, .6f).SetEase(Ease.InOutQuad);

            sourceSlot.DOKill();
            sourceSlot.DOScale(.7f, .6f).SetEase(Ease.InOutQuad);

            // The slot targets swap in the subtraction layout, so the slot on the left stays on
            // the left.
            destinationSlot.DOLocalMove(isSubtractionVariant ? new Vector2(-230, 55) : new Vector2(-640, 55), .9f).SetEase(Ease.InOutQuad);
            sourceSlot.DOLocalMove(isSubtractionVariant ? new Vector2(-640, 55) : new Vector2(-230, 55), .9f).SetEase(Ease.InOutQuad);

            submitButton.DOKill();
            submitButton.DOScale(0, .3f).SetEase(Ease.InOutQuad);

            // Only the background move is awaited; at 0.9 s it is as long as the longest other
            // tween.
            return backgroundImageRt.DOMoveX(0, .9f).SetEase(Ease.OutQuad).ToUniTask();
        }
    }
}
