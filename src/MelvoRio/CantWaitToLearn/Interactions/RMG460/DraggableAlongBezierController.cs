/*
 * Moves a UI handle along a Bezier spline as the user drags it, and reports the drag as OnBegin,
 * OnDrag and OnEnd events on OnDragEventRX. A pointer-down on the handle's Image starts holding
 * and records a finger id. From then on, a per-frame poll reads that finger: the first frame only
 * stores a start point, and each later frame adds the finger's movement to the handle and snaps
 * the result to the nearest spline point, updating CurrentNormalizedT. Holding ends when the
 * finger is no longer down or the pointer goes up. SetBezierToDragAlong must supply a spline
 * before any drag, since OnDrag reads it.
 */
using System;
using BezierSolution;
using DG.Tweening;
using Syvovo.InputUtils;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using Object = UnityEngine.Object;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class DraggableAlongBezierController : MonoBehaviour
    {
        public ISubject<DragEventType> OnDragEventRX { get; }  = new Subject<DragEventType>();

        /// <summary>
        /// A drag frame is ignored when the touch position lies farther than this from the handle's
        /// transform position.
        /// </summary>
        private float maxDistanceForValidDrag = 300f;
        private BezierSpline bezierSpline;
        /// <summary>
        /// Vector2.zero means that no drag point is stored yet, so the next polled frame calls
        /// OnBeginDrag instead of OnDrag.
        /// </summary>
        private Vector2 previousDragPos = Vector2.zero;  
        /// <summary>
        /// Spline parameter of the handle, taken from FindNearestPointTo. It is kept across
        /// SetBezierToDragAlong calls, so the handle is first placed at this parameter on the new
        /// spline.
        /// </summary>
        public float CurrentNormalizedT { get; private set; }
        
        private Canvas canvas;
        private Image dragTrigger;

        private bool isEnabled = true;

        private int fingerId;
        private bool isHolding;

        private CompositeDisposable disposables = new CompositeDisposable();

        private bool inited;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            // Init can be reached from both Awake and SetBezierToDragAlong; this guard stops a
            // second set of subscriptions when both run.
            if (inited)
                return;
            
            dragTrigger = GetComponent<Image>();
            canvas = transform.GetComponentInParent<Canvas>();
            
            Subscribe();

            inited = true;
        }

        private void OnDestroy()
        {
            // Completing the subject notifies subscribers of the end. The pointer subscriptions
            // sit in disposables, and the per-frame poll is tied to this component through
            // AddTo(this).
            OnDragEventRX.OnCompleted();
            disposables.Dispose();
        }

        public void SetBezierToDragAlong(BezierSpline bezierSpline)
        {
            Init();
            
            this.bezierSpline = bezierSpline;

            // Clearing the stored point makes the next polled frame start a fresh drag rather than
            // measure a delta from the old spline.
            previousDragPos = Vector2.zero;
            
            dragTrigger.transform.position = this.bezierSpline.GetPoint(CurrentNormalizedT);
            dragTrigger.enabled = true;
        }

        public void ForceStopHolding()
        {
            isHolding = false;
        }

        private void Subscribe()
        {
            dragTrigger
                .OnPointerDownAsObservable()
                .Subscribe(x =>
                {
                    // When touches exist, the most recent touch's finger is followed; when there
                    // are none, as with a mouse, id 0 is used.
                    fingerId = Input.touchCount == 0 ? 0 : Input.GetTouch(Input.touchCount - 1).fingerId;
                    // Moving the handle last among its siblings draws it on top. DOKill stops any
                    // running tween on its transform, such as a scale animation, before the drag
                    // takes over.
                    transform.SetAsLastSibling();
                    isHolding = true;
                    transform.DOKill();
                    OnDragEventRX.OnNext(DragEventType.OnBegin);
                })
                .AddTo(disposables);

            
            // The drag is polled every frame rather than driven by pointer-drag events; the filter
            // lets it run only while holding and enabled.
            Observable.EveryUpdate().Where(x => isHolding && isEnabled)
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
            
            
            // The isHolding filter keeps a pointer-up from sending a second OnEnd after the poll
            // has already ended the drag.
            dragTrigger
                .OnPointerUpAsObservable()
                .Where(x => isHolding && isEnabled)
                .Subscribe((x) =>
                {
                    OnDragEnd();
                })
                .AddTo(disposables);
        }

        private void OnBeginDrag(Vector2 position)
        {
            // The screen point is mapped into the canvas rect and then to world space, the same
            // space as the handle's position. The handle does not move on this first frame.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, position,
                canvas.worldCamera, out previousDragPos);
            previousDragPos = canvas.transform.TransformPoint(previousDragPos);
        }

        private void OnDrag(Vector2 position)
        {
            Vector2 currentDragPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, position,
                canvas.worldCamera, out currentDragPos);
            currentDragPos = canvas.transform.TransformPoint(currentDragPos);
            
            Vector2 deltaDragPos = (currentDragPos - previousDragPos);
            // The stored point is updated even when the move is rejected below, so a rejected
            // frame's motion is dropped instead of being added to the next delta.
            previousDragPos = currentDragPos;
            
            if (!isHolding)
                return;
            
            if (Vector2.Distance(position, dragTrigger.transform.position) > maxDistanceForValidDrag)
                return;

            
            // Example: with the handle at (100, 50) and the finger moved by (10, 0), the handle
            // snaps to the spline point nearest (110, 50), and that point's t becomes
            // CurrentNormalizedT. Motion across the curve is mostly lost in the projection.
            Vector3 newPos = bezierSpline.FindNearestPointTo(dragTrigger.transform.position + (Vector3)deltaDragPos, out var t);
            CurrentNormalizedT = t;
            dragTrigger.transform.position = newPos;
            
            OnDragEventRX.OnNext(DragEventType.OnDrag);
        }

        private void OnDragEnd()
        {
            // Resetting the stored point lets the next press begin cleanly; OnEnd is sent even if
            // the handle never moved.
            isHolding = false;
            previousDragPos = Vector2.zero;
            OnDragEventRX.OnNext(DragEventType.OnEnd);
        }
    }
}
