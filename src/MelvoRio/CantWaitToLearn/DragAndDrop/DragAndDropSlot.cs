/*
 * A drop target. Init places and sizes the slot from slot data and loads its image. AddedAnswersRx
 * counts the answers placed in it, which the controller reads to decide whether the slot is
 * occupied, and Index links the slot back to its entry in the exercise data.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public class DragAndDropSlot : MonoBehaviour
    {
        [Inject] protected ExerciseConfigProvider exerciseConfigProvider;
        /// <summary>
        /// Reactive so that changes can be observed; the controller treats any value above zero as
        /// full.
        /// </summary>
        public IReactiveProperty<int> AddedAnswersRx = new ReactiveProperty<int>(0);
        public int Index { get; protected set; }
        protected RectTransform rectTransform;
        public RectTransform RectTransform => rectTransform;
        protected Image image;
        protected ButtonPosNegFeedback posNegFeedback;
        protected DragAndDropSlotData slotData;

        /// <summary>
        /// Must run before the slot is used, because RectTransform and the feedback component are
        /// fetched here. index defaults to 0, so callers with several slots need to pass it.
        /// </summary>
        public void Init(DragAndDropSlotData slot, int index = 0)
        {
            Index = index;
            rectTransform = GetComponent<RectTransform>();
            image = GetComponent<Image>();

            if (slot.SlotImage != null)
                ImageLoadUtils.GetLoadImage(exerciseConfigProvider.GetInteractionImageFullPath(slot.SlotImage), image)
                    .start();

            rectTransform.sizeDelta = slot.SlotSize;
            rectTransform.localPosition = slot.SlotPosition;

            posNegFeedback = GetComponent<ButtonPosNegFeedback>();
            slotData = slot;
        }

        public void AddAnswerToSlot()
        {
            // The count only rises while it is 0 or 1, so it tops out at 2.
            if (AddedAnswersRx.Value > 1)
                return;

            AddedAnswersRx.Value++;
        }

        public void RemoveAnswerFromSlot()
        {
            // The count never goes below zero.
            if (AddedAnswersRx.Value <= 0)
                return;

            AddedAnswersRx.Value--;
        }

        public DragAndDropSlotData GetSlotData()
        {
            return slotData;
        }

        public void PlayFeedbackAnimation(bool isCorrect)
        {
            posNegFeedback.ShowFeedback(isCorrect, true, 1.5f);
        }

        public void PlayBounceAnimation()
        {
            transform.DOKill(true);
            transform.DOScale(Vector3.one, 0.3f).From(Vector3.one + Vector3.one * 0.1f).SetEase(Ease.InOutBounce);
        }
    }
}
