/*
 * Makes a UI Image draggable by pointer or touch and reports begin, drag and end through
 * OnDragEventRX. Pointer-down starts a hold and remembers which finger to follow. An every-frame
 * poll then moves the object by that finger's world-space delta while it stays down, and ends the
 * drag when it lifts; pointer-up is a second way to end it. previousDragPos carries the last world
 * point between frames and becomes LastDropPosition on release.
 */
using DG.Tweening;
using Syvovo.InputUtils;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx.Triggers;

namespace MelvoRio.CantWaitToLearn.NumberInput
{
    public class NumberInputDraggableComponent : MonoBehaviour
    {
        private Canvas canvas;
        private Image  dragTrigger;
        private bool isHolding;
        private int  fingerId;

        /// <summary>
        /// Vector2.zero marks "no start point yet", so the first polled frame of a hold records the
        /// start instead of moving the object.
        /// </summary>
        private Vector2                 previousDragPos = Vector2.zero;
        private CompositeDisposable     disposables     = new CompositeDisposable();
        public  ISubject<DragEventType> OnDragEventRX   { get; } = new Subject<DragEventType>();

        /// <summary>
        /// World-space point where the last drag ended. It is reset to zero at each pointer-down.
        /// </summary>
        public Vector2 LastDropPosition { get; private set; }
        
        private void Start()
        {
            dragTrigger = GetComponent<Image>();
            canvas = transform.GetComponentInParent<Canvas>();

            Subscribe();
        }

        private void OnDestroy()
        {
            OnDragEventRX.OnCompleted();

            // The every-frame poll is tied to this component through AddTo(this) rather than to
            // disposables.
            disposables.Dispose();
        }

        private void Subscribe()
        {
            // On Pointer Down
            dragTrigger.OnPointerDownAsObservable().Subscribe(x =>
                                                              {
                                                                  LastDropPosition = Vector2.zero;
                                                                  // This is 0 when the press came with no touches
                                                                  // (mouse input); otherwise it is the fingerId of the
                                                                  // newest touch.
                                                                  fingerId         = (Input.touchCount == 0) ? 0 : Input.GetTouch(Input.touchCount - 1).fingerId;
                                                                  
                                                                  // Move itself to front
                                                                  transform.SetAsLastSibling();

                                                                  isHolding = true;
                                                                  // Stops any tween still moving the object so it
                                                                  // cannot fight the drag.
                                                                  transform.DOKill();
                                                                  OnDragEventRX.OnNext(DragEventType.OnBegin);
                                                              })
                     .AddTo(disposables);

            // While Holding
            Observable.EveryUpdate()
                      .Where(x => isHolding)
                      .Subscribe(x =>
                                 {
                                     if (TouchInputHelper.IsDownTouch(fingerId))
                                     {
                                         if (previousDragPos == Vector2.zero)
                                         {
                                             OnBeginDrag(TouchInputHelper.GetTouchPosition(fingerId));
                                         }
                                         else
                                         {
                                             OnDrag(TouchInputHelper.GetTouchPosition(fingerId));
                                         }    
                                     }
                                     else
                                     {
                                         OnDragEnd();
                                     }
                                 })
                      .AddTo(this);

            // On Pointer Up
            dragTrigger.OnPointerUpAsObservable().Where(x => isHolding == true).Subscribe(x =>
                                                                                          {
                                                                                              OnDragEnd();
                                                                                          })
                     .AddTo(disposables);
        }

        private void OnBeginDrag(Vector2 position)
        {
            // The screen point is converted to canvas-local coordinates, then TransformPoint turns
            // it into world space, the same space that transform.position uses.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, position, canvas.worldCamera, out previousDragPos);
            previousDragPos = canvas.transform.TransformPoint(previousDragPos);
        }

        private void OnDrag(Vector2 position)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, position, canvas.worldCamera, out Vector2 localDragPos);
            localDragPos = canvas.transform.TransformPoint(localDragPos);

            // Moving by the delta rather than snapping to the finger keeps the grab offset: a
            // press 20 units right of centre stays 20 units right.
            Vector2 diffMove = localDragPos - previousDragPos;

            previousDragPos = localDragPos;

            if (isHolding == false)
            {
                return;
            }

            dragTrigger.transform.position += (Vector3) diffMove;
            OnDragEventRX.OnNext(DragEventType.OnDrag);
        }

        private void OnDragEnd()
        {
            isHolding = false;
            // LastDropPosition is the last polled world point, not the position of the pointer-up
            // event.
            LastDropPosition = previousDragPos;
            previousDragPos = Vector2.zero;
            OnDragEventRX.OnNext(DragEventType.OnEnd);
        }
    }
}
