/*
 * A draggable answer piece for the drag-and-drop exercise. It wraps a DraggableComponent on the
 * same object, passes on that component's drag events and drop point, and owns the tweens that
 * grow the piece while held, send it home, or fit it into a slot. One of the two Init overloads
 * must run first, because Init fetches the components that every other method uses and records the
 * rest position and parent. IsSnapped is the shared state: snapping sets it and disables dragging,
 * BreakFromSnap clears it, and both the scale-up path and Disable check it.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public class DragAndDropAnswer : MonoBehaviour
    {
        [Inject] protected ExerciseConfigProvider exerciseConfigProvider;
        private DraggableComponent draggable;
        [SerializeField] private Image image;
        private RectTransform rectTransform;
        /// <summary>
        /// Rest position and size, captured one frame after Init. ReturnToOriginalPosition and
        /// BreakFromSnap tween back to them, so calls made before that frame see zero vectors.
        /// </summary>
        private UnityEngine.Vector2 originalPosition;
        private UnityEngine.Vector2 originalSizeDelta;
        /// <summary>
        /// Parent at Init time. ReturnToOriginalParent restores it after a snap has moved the
        /// answer under another object.
        /// </summary>
        private Transform originalParent;

        /// <summary>
        /// Slot indices in which this answer counts as correct. The controller tests the Index of
        /// the slot it was dropped on against this list.
        /// </summary>
        public List<int> AllowedSlots { get; private set; }

        public bool IsSnapped { get; private set; }

        /// <summary>
        /// Callers may set this; BreakFromSnap clears it to null.
        /// </summary>
        public int? AddedToSlotIndex { get; set; }
        public ISubject<DragEventType> OnDragEventRX
        {
            get
            {
                return draggable.OnDragEventRX;
            }
        }

        public UnityEngine.Vector2 LastDropPosition
        {
            get
            {
                return draggable.LastDropPosition;
            }
        }

        /// <summary>
        /// Data-driven setup. Size and position are applied only when a value is given, and the
        /// image is loaded by path only when hasImage is true and the data names an image.
        /// </summary>
        public void Init(DragAndDropAnswerData answer, UnityEngine.Vector2? size = null, bool hasImage = true)
        {
            AllowedSlots = answer.AllowedSlots.Select(s => s.Index).ToList();

            draggable = GetComponent<DraggableComponent>();

            if (image == null)
                image = GetComponent<Image>();

            rectTransform = GetComponent<RectTransform>();

            if (size is UnityEngine.Vector2 sizeDelta)
                rectTransform.sizeDelta = sizeDelta;

            if (answer.AnswerPosition is UnityEngine.Vector2 pos)
                rectTransform.localPosition = pos;

            originalParent = transform.parent;
            if (hasImage && answer.AnswerImage != null)
                ImageLoadUtils.GetLoadImage(exerciseConfigProvider.GetInteractionImageFullPath(answer.AnswerImage), image)
                 .start();

            // hacky wacky, but as it turns out... the backgroundimage is updated on the next frame
            Observable.TimerFrame(1).Subscribe(x =>
            {
                originalPosition = transform.localPosition;
                originalSizeDelta = rectTransform.sizeDelta;
            }).AddTo(this);

            // Grows the answer when it is picked up, but not once it is snapped. The draggable
            // still emits OnBegin after it has been disabled, so this filter is what blocks the
            // growth.
            draggable.OnDragEventRX.Where(x => !IsSnapped && x == DragEventType.OnBegin)
                .Subscribe(x =>
                {
                    ScaleUp();
                })
                .AddTo(this);
        }

        /// <summary>
        /// Sprite-based setup. It sets no size or position from data and assigns the sprite
        /// directly instead of loading it.
        /// </summary>
        public void Init(Sprite imageSprite, List<int> allowedSlots)
        {
            AllowedSlots = allowedSlots;
            draggable = GetComponent<DraggableComponent>();

            rectTransform = GetComponent<RectTransform>();
            originalParent = transform.parent;

            if (image == null)
                image = GetComponent<Image>();

            image.sprite = imageSprite;

            draggable.OnDragEventRX.Where(x => !IsSnapped && x == DragEventType.OnBegin)
                .Subscribe(x =>
                {
                    ScaleUp();
                })
                .AddTo(this);

            // hacky wacky, but as it turns out... the backgroundimage is updated on the next frame
            Observable.TimerFrame(1).Subscribe(x =>
            {
                originalPosition = transform.localPosition;
                Debug.Log(originalPosition);
                originalSizeDelta = rectTransform.sizeDelta;
            }).AddTo(this);
        }

        /// <summary>
        /// Overrides the rest position, defaulting to where the answer sits now. A Vector3 argument
        /// is narrowed to x and y.
        /// </summary>
        public void UpdateOriginalPosition(UnityEngine.Vector3? localPosition = null)
        {
            originalPosition = localPosition ?? transform.localPosition;
        }

        /// <summary>
        /// Shrinks from the picked-up scale and tweens home over 0.3 s. If newParent is given it is
        /// applied only when the move completes, so the answer stays under its current parent
        /// during the tween.
        /// </summary>
        public void ReturnToOriginalPosition(Transform newParent = null)
        {
            ScaleDown();
            transform.DOLocalMove(originalPosition, 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                if (newParent != null)
                {
                    transform.SetParent(newParent);
                }
            });
        }

        /// <summary>
        /// Locks the answer under a slot object, and repeat calls return early. IsSnapped is set
        /// before Disable so that Disable does not also send the answer home. Tweens are killed
        /// before reparenting so a running return move cannot fight the snap. The pivot is centred
        /// so that a zero local position puts the answer's centre on the slot's pivot.
        /// </summary>
        public void SnapToSlot(DragAndDropSlotData slotData, DragAndDropSlot slot, bool makeLastSibling = false)
        {
            if (IsSnapped)
                return;

            IsSnapped = true;

            Disable();

            transform.DOKill();
            transform.SetParent(slot.transform);

            // Sibling order sets drawing order: as first sibling the answer draws beneath the
            // slot's other children, as last sibling it draws above them.
            if (makeLastSibling)
                transform.SetAsLastSibling();
            else
                transform.SetAsFirstSibling();

            rectTransform.pivot = new UnityEngine.Vector2(0.5f, 0.5f);

            transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.InOutBounce);
            transform.DOLocalMove(Vector3.zero, 0.15f).SetEase(Ease.OutBack);

            rectTransform.DOSizeDelta(slotData.AnswerSizeWhenSnapped, 0.15f).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Works like SnapToSlot, but moves the answer up to its parent's parent and places it at
        /// the slot's configured position there, instead of under the slot object. The controller
        /// uses this to fill in answers once no attempts are left.
        /// </summary>
        public void Snap(DragAndDropSlotData slotData)
        {
            if (IsSnapped)
                return;

            IsSnapped = true;

            Disable();

            transform.DOKill();
            transform.SetParent(transform.parent.parent);
            transform.SetAsFirstSibling();

            rectTransform.pivot = new UnityEngine.Vector2(0.5f, 0.5f);

            transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.InOutBounce);
            transform.DOLocalMove(slotData.SlotPosition, 0.3f).SetEase(Ease.OutBack);

            rectTransform.DOSizeDelta(slotData.AnswerSizeWhenSnapped, 0.3f).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Undoes a snap: it re-enables dragging, tweens the size back to the captured size, and
        /// reparents to originalParent while keeping world position. The position itself is not
        /// tweened here.
        /// </summary>
        public void BreakFromSnap()
        {
            IsSnapped = false;
            AddedToSlotIndex = null;

            transform.DOKill();

            draggable.Enable();
            rectTransform.DOSizeDelta(originalSizeDelta, 0.15f).SetEase(Ease.OutBack);

            ReturnToOriginalParent();
        }

        public void PlayBounceAnimation()
        {
            // DOKill(true) finishes any running tween first, so each scale animation starts from a
            // settled state; the same holds in ScaleUp and ScaleDown. Here the scale pops from 1.1
            // back to 1 over 0.3 s.
            transform.DOKill(true);
            transform.DOScale(Vector3.one, 0.3f).From(Vector3.one + Vector3.one * 0.1f).SetEase(Ease.InOutBounce);
        }

        public void ScaleUp()
        {
            transform.DOKill(true);
            transform.DOScale(Vector3.one * 1.2f, 0.3f).From(Vector3.one).SetEase(Ease.OutBack);
        }

        public void ScaleDown()
        {
            transform.DOKill(true);
            transform.DOScale(Vector3.one, 0.3f).From(Vector3.one * 1.2f).SetEase(Ease.OutBack);
        }
        /// <summary>
        /// Stops dragging. An answer that is not yet snapped is also sent home unless the flag is
        /// false.
        /// </summary>
        public void Disable(bool returnToOriginalPositionWhenNotSnapped = true)
        {
            draggable.Disable();
            if (!IsSnapped & returnToOriginalPositionWhenNotSnapped)
                ReturnToOriginalPosition();
        }

        public void ReturnToOriginalParent()
        {
            if (transform.parent != originalParent)
                transform.SetParent(originalParent, true);
        }
    }
}
