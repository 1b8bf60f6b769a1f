/*
 * Tracks how many draggables sit in a slot and shows that count in a bubble label. The count
 * changes only when an answer's AddedToSlotIndex moves to or away from this slot's Index, so
 * adding the same answer twice does not double it. With animation, an answer flies to the spot a
 * placeholder child takes at the end of the grid. The placeholder is laid out immediately, then
 * the answer is reparented so it lands as the last child.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.DragAndDrop;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    // Specialized version of the drag and drop slot to add the following:
    // - UI in to show amount of answers in the slot
    // - Spacing between answers
    // - Target in layout to return the last answer to when animating from this slot
    public class MultipleDragAndDropSlot : DragAndDropSlot
    {
        /// <summary>
        /// Arranges the answers in the slot; the owning view can disable it to allow free
        /// positioning.
        /// </summary>
        [SerializeField] private GridLayoutGroup gridLayoutGroup;
        /// <summary>
        /// Placeholder that is laid out as if it were the next answer, so its world position can
        /// serve as a flight target.
        /// </summary>
        [SerializeField] private GameObject invisibleSlot;

        [Header("Bubble counter")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text bubbleText;
        /// <summary>
        /// The answer most recently sent flying, kept so its tween can be finished before the next
        /// flight starts.
        /// </summary>
        private Transform lastAnimatedAnswer;

        public GridLayoutGroup GridLayoutGroup => gridLayoutGroup;

        public void Init(int index)
        {
            // Must run before answers are added, since Index drives the counting in both add and
            // remove.
            Index = index;
            rectTransform = GetComponent<RectTransform>();
            image = GetComponent<Image>();
            posNegFeedback = GetComponent<ButtonPosNegFeedback>();
        }

        /// <summary>
        /// Example: an answer with AddedToSlotIndex null or 0 added to slot 1 gets index 1 and the
        /// count goes from 0 to 1; adding it to slot 1 again leaves the count unchanged.
        /// </summary>
        public void AddAnswerToSlot(DragAndDropAnswer answer, bool animate = false)
        {
            if (animate)
            {
                // The previous flight is completed, not just stopped, so that answer lands at its
                // target before the layout is recalculated.
                CancelLastAnswerAnimation();

                Vector2 returnTarget = GetReturnPositionInGridLayout();

                lastAnimatedAnswer = answer.transform;
                lastAnimatedAnswer.DOMove(returnTarget, .3f).SetEase(Ease.OutBack).ToUniTask();

                // Hidden once the target is read, so the placeholder no longer takes a grid cell.
                invisibleSlot.SetActive(false);
            }

            // SetParent appends the answer as the last child, which is the cell the placeholder
            // just measured.
            answer.transform.SetParent(transform);

            if(!answer.AddedToSlotIndex.HasValue || answer.AddedToSlotIndex.Value != Index)
            {
                answer.AddedToSlotIndex = Index;
                AddedAnswersRx.Value++;
            }

            bubbleText.text = AddedAnswersRx.Value.ToString();
        }

        public void RemoveAnswerFromSlot(DragAndDropAnswer answer)
        {
            // Only an answer counted by this slot lowers the count, and the count never drops
            // below zero. The answer is not reparented here.
            if(answer.AddedToSlotIndex.HasValue && answer.AddedToSlotIndex.Value == Index)
            {
                answer.AddedToSlotIndex = null;
                if(AddedAnswersRx.Value > 0)
                {
                    AddedAnswersRx.Value--;
                }
            }

            bubbleText.text = AddedAnswersRx.Value.ToString();
        }

        // Gets the position of the answer that was last added to the slot
        public Vector2 GetReturnPositionInGridLayout()
        {
            // Moving the placeholder to the end makes it take the cell the next answer would get.
            invisibleSlot.transform.SetAsLastSibling();
            invisibleSlot.SetActive(true);

            // Forces the grid to lay out now, so the position read below is current within this
            // frame.
            gridLayoutGroup.CalculateLayoutInputHorizontal();
            gridLayoutGroup.CalculateLayoutInputVertical();
            gridLayoutGroup.SetLayoutHorizontal();
            gridLayoutGroup.SetLayoutVertical();

            return invisibleSlot.transform.position;
        }

        public void HideBubble()
        {
            // Hides the bubble by deactivating the label's parent object.
            bubbleText.transform.parent.gameObject.SetActive(false);
        }

        #region Animations
        public void FadeOutBubble()
        {
            // Fades only the bubble's canvas group over 0.5 s and leaves its interaction settings
            // as they are.
            canvasGroup.DOFade(0, .5f);
        }

        private void CancelLastAnswerAnimation()
        {
            // Does nothing until a first animated add has happened.
            if (lastAnimatedAnswer != null)
                lastAnimatedAnswer.DOKill(true);
        }
        #endregion
    }
}
