/*
 * One stroke of a traceable letter. A BezierUILineRenderer sets which part of the spline the
 * UILineRenderer draws. Init, run from Awake or SetColor, finds both renderers, sets the range to
 * zero and deactivates the object. AssignDraggable puts the shared handle on this spline and
 * subscribes to its drag events; each OnDrag extends the drawn range. At t 0.99 the part disposes
 * that subscription and sets IsCompletedRX, which TraceableLetter uses to move to the next part.
 * The guide circles are created and shrunk separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BezierSolution;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class TraceableLetterPart : MonoBehaviour
    {
        private DraggableAlongBezierController draggable;
        private UILineRenderer lineRenderer;
        private BezierUILineRenderer bezierLineRenderer;
        /// <summary>
        /// This field is left at its default of 0, so the drawn range ends exactly at the handle's
        /// parameter.
        /// </summary>
        private float deltaNormalizedT;
        /// <summary>
        /// When true, the drawn line never shrinks as the handle goes back, because it follows
        /// highestProgressMade.
        /// </summary>
        [SerializeField] private bool goingBackKeepsProgress = true;
        private float highestProgressMade = 0f;
        private List<Transform> circles = new List<Transform>();

        public IReactiveProperty<bool> IsCompletedRX { get; } = new ReactiveProperty<bool>();

        /// <summary>
        /// When false, completing this part stops the hold, and TraceableLetter shrinks and regrows
        /// the handle before the next part; when true, the drag carries on into the next part.
        /// </summary>
        public bool NextLetterPartIsJoined = true;
        
        /// <summary>
        /// The subscription is kept separately so that completion can end this part's listening
        /// while the shared handle goes on serving the next part.
        /// </summary>
        private IDisposable dragSubscription;
        private bool inited;

        public void AssignDraggable(DraggableAlongBezierController draggable)
        {
            this.draggable = draggable;
            // SetBezierToDragAlong also initialises and enables the handle; the handle is then
            // placed at the line renderer's local position.
            this.draggable.SetBezierToDragAlong(bezierLineRenderer.spline);

            this.draggable.transform.localPosition = lineRenderer.transform.localPosition;
            Subscribe();
        }

        public void ShowCirclesAlongPath(GameObject circlePrefab)
        {
            //Generate circles so that there is roughly a circle every 40 units.
            int pointCount = (int)bezierLineRenderer.spline.length / 40;
            Debug.Log("Points to show: " + pointCount);
            float t = 0f;

            for(int i = 0; i<=pointCount; i++){
                Transform circleInstance = Instantiate(circlePrefab, this.transform.parent).transform;

                circleInstance.position = bezierLineRenderer.spline.GetPoint(bezierLineRenderer.spline.evenlySpacedPoints.GetNormalizedTAtPercentage(t));
                circleInstance.localScale = Vector3.zero;
                // Each circle is placed second from last among its siblings, so the current last
                // child still draws over it.
                circleInstance.SetSiblingIndex(circleInstance.parent.childCount - 2);
                circles.Add(circleInstance);
                // Circle i starts growing after i × 0.05 s, so the circles pop in one after
                // another.
                circleInstance.DOScale(Vector3.one, 0.2f).SetDelay(i*0.05f).SetEase(Ease.OutBack);
                
                t += 1f / pointCount;
            }
        }

        public void HideCirclesAlongPath()
        {
            // The circles are only shrunk, not destroyed or removed from the list, so another
            // ShowCirclesAlongPath call adds new ones.
            for(int i = 0; i<circles.Count; i++)
            {
                circles[i].DOKill();
                circles[i].DOScale(Vector3.zero, 0.2f).SetDelay(i*0.05f).SetEase(Ease.OutExpo);
            }
        }

        public void SetColor(Color color)
        {
            // SetColor can run while the object is inactive and Awake has not run yet, so it runs
            // Init itself.
            Init();

            lineRenderer.color = color;
        }
        
        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (inited)
                return;
            
            lineRenderer = GetComponentInChildren<UILineRenderer>();
            bezierLineRenderer = GetComponentInChildren<BezierUILineRenderer>();

            bezierLineRenderer.SplineSampleRange = new Vector2(0f, 0f);
            // The part hides itself until TraceableLetter activates it. If Init has already run,
            // activating the part later does not hide it again.
            gameObject.SetActive(false);

            inited = true;
        }
        
        private void Subscribe()
        {
        
            dragSubscription = draggable.OnDragEventRX
                .Where(x => x == DragEventType.OnDrag && !IsCompletedRX.Value)
                .Subscribe(x =>
                {
                    
                    // Near the start, the line is cleared only when going back loses progress;
                    // otherwise nothing changes.
                    if (draggable.CurrentNormalizedT + deltaNormalizedT <= 0.01f)
                    {
                        if (!goingBackKeepsProgress)
                        {
                            lineRenderer.Points = Array.Empty<Vector2>();
                            lineRenderer.enabled = false;
                        }
                    }
                    else
                    {
                        lineRenderer.enabled = true;
                        // Example: after reaching 0.6 and dragging back to 0.3, the range stays 0
                        // to 0.6 when progress is kept, and drops to 0 to 0.3 otherwise.
                        highestProgressMade = Math.Max(highestProgressMade, draggable.CurrentNormalizedT + deltaNormalizedT);

                        bezierLineRenderer.SplineSampleRange = new Vector2(0f, goingBackKeepsProgress ? highestProgressMade : draggable.CurrentNormalizedT + deltaNormalizedT);
                
                        //kinda hacky, just updates the UI, but i digress, better solution possible
                        lineRenderer.Points = lineRenderer.Points.ToArray();
                        
                        if (draggable.CurrentNormalizedT >= 0.99f)
                        {
                            
                            // Setting IsCompletedRX at once runs TraceableLetter's handler, which
                            // may give the handle to the next part; disposing first stops this
                            // part from reacting to that part's drags.
                            Unsubscribe();
                            IsCompletedRX.Value = true;
                        }
                    }
                    
                }).AddTo(this);
        }

        private void Unsubscribe()
        {
            dragSubscription?.Dispose();
            bezierLineRenderer.enabled = false;

            if (!NextLetterPartIsJoined)
            {
                // For a stroke that is not joined, the current hold ends, so the user must press
                // the handle again on the next part.
                draggable.ForceStopHolding();
            }
        }
    }
}
