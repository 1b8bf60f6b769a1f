/*
 * Turns pointer and touch input into dragging of a UI element under a Canvas. A pointer down on
 * the object's Image starts holding and emits OnBegin. While the element is held and enabled, each
 * frame either moves it by the finger's world-space delta or, once the finger lifts, ends the
 * drag. Ending records the last world point as LastDropPosition and emits OnEnd, which
 * DragAndDropAnswer and the controller listen to.
 */
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.DragAndDrop
{
    public class DraggableComponent : MonoBehaviour
    {
        private Canvas canvas;
        private UnityEngine.UI.Image dragTrigger;
        private bool isHolding;
        /// <summary>
        /// Last world-space drag point; zero also marks that the drag has not started moving yet.
        /// </summary>
        private UnityEngine.Vector2 previousDragPos = UnityEngine.Vector2.zero;
        /// <summary>
        /// The finger being followed; 0 when there are no touches, as with a mouse.
        /// </summary>
        private int fingerId = 0;
        /// <summary>
        /// Cleared by Disable. It gates the per-frame drag and the pointer-up handling, but not
        /// OnPointerDown.
        /// </summary>
        private bool isEnabled = true;
        public ISubject<DragEventType> OnDragEventRX { get; } = new Subject<DragEventType>();
        public UnityEngine.Vector2 LastDropPosition { get; private set; }
        private CompositeDisposable disposables = new CompositeDisposable();

        private void Start()
        {
            dragTrigger = GetComponent<UnityEngine.UI.Image>();
            canvas = this.transform.GetComponentInParent<Canvas>();
            Subscribe();
        }

        /// <summary>
        /// Completing the subject ends every subscriber's stream. The per-frame subscription is
        /// tied to the GameObject instead of these disposables.
        /// </summary>
        private void OnDestroy()
        {
            OnDragEventRX.OnCompleted();
            disposables.Dispose();
        }

        public void Disable()
        {
            isEnabled = false;
        }
        public void Enable()
        {
            isEnabled = true;
        }

        public void OnPointerDown()
        {
            LastDropPosition = Vector2.zero;
            // Takes the newest touch as the one to follow.
            fingerId = Input.touchCount == 0 ? 0 : Input.GetTouch(Input.touchCount - 1).fingerId;
            // As last sibling the element draws on top of its siblings while dragged. DOKill stops
            // any tween that would fight the drag.
            transform.SetAsLastSibling();
            isHolding = true;
            transform.DOKill();
            OnDragEventRX.OnNext(DragEventType.OnBegin);
        }

        public void SetColor(Color color)
        {
            if (dragTrigger == null)
                dragTrigger = GetComponent<Image>();

            dragTrigger.color = color;
        }

        private void Subscribe()
        {
            dragTrigger.OnPointerDownAsObservable()
                .Subscribe(x => { OnPointerDown(); }).AddTo(disposables);

            Observable.EveryUpdate()
                .Where(x => isHolding == true && isEnabled == true)
                .Subscribe(x =>
                {
                    if (Syvovo.InputUtils.TouchInputHelper.IsDownTouch(fingerId))
                    {
                        // The first held frame only records the start point; later frames move by
                        // the change since the previous frame.
                        if (previousDragPos == Vector2.zero)
                        {
                            OnBeginDrag(Syvovo.InputUtils.TouchInputHelper.GetTouchPosition(fingerId));
                        }
                        else
                        {
                            OnDrag(Syvovo.InputUtils.TouchInputHelper.GetTouchPosition(fingerId));
                        }
                    }
                    else
                    {
                        OnDragEnd();
                    }
                }).AddTo(this);

            // Pointer-up also ends the drag. If the per-frame check has ended it first, isHolding
            // is already false and this event is filtered out.
            dragTrigger.OnPointerUpAsObservable().Where((x) => isHolding == true && isEnabled == true)
                .Subscribe(x =>
                {
                    OnDragEnd();
                }).AddTo(disposables);
        }

        private void OnBeginDrag(UnityEngine.Vector2 position)
        {
            // The screen point is mapped into the canvas rect and then into world space, so deltas
            // share the space of transform.position.
            UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform,
                position, canvas.worldCamera, out previousDragPos);
            previousDragPos = canvas.transform.TransformPoint(previousDragPos);
        }

        private void OnDrag(UnityEngine.Vector2 position)
        {
            UnityEngine.Vector2 thisPositionInCanvas;
            UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform,
                position, canvas.worldCamera, out thisPositionInCanvas);

            thisPositionInCanvas = canvas.transform.TransformPoint(thisPositionInCanvas);

            UnityEngine.Vector2 delta = thisPositionInCanvas - previousDragPos;
            previousDragPos = thisPositionInCanvas;

            // The tracked point is updated first, and movement is skipped once holding has
            // stopped.
            if (!isHolding)
                return;

            dragTrigger.transform.position += (UnityEngine.Vector3)delta;
            OnDragEventRX.OnNext(DragEventType.OnDrag);
        }

        /// <summary>
        /// LastDropPosition stays zero if no drag update ran after pointer down, because
        /// OnPointerDown reset it and previousDragPos still holds zero.
        /// </summary>
        private void OnDragEnd()
        {
            isHolding = false;
            LastDropPosition = previousDragPos;
            previousDragPos = Vector2.zero;
            OnDragEventRX.OnNext(DragEventType.OnEnd);
        }
    }
}
