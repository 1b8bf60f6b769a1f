/*
 * Paints a line along a spline behind a draggable handle. After Init, each OnDrag event before
 * completion sets the sample range of the line object's BezierUILineRenderer to run from 0 up to
 * the handle's parameter plus deltaNormalizedT. Near the start, the line is cleared and hidden.
 * Once the handle reaches 0.99, IsCompletedRX turns true, the bezier renderer is disabled and the
 * handle is deactivated.
 */
using System;
using System.Linq;
using BezierSolution;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class PaintTrail : MonoBehaviour
    {
        [SerializeField] private DraggableAlongBezierController draggableComponent;
        [SerializeField] private UILineRenderer lineRenderer;
        [SerializeField] private BezierUILineRenderer bezierLineRenderer;
        [SerializeField] private Color drawColor;
        [SerializeField] private float lineDrawingDistanceThreshold = 10f;
        /// <summary>
        /// The painted range ends 0.05 behind the handle. Example: with the handle at t = 0.40, the
        /// line covers 0 to 0.35.
        /// </summary>
        private float deltaNormalizedT = -0.05f;

        public IReactiveProperty<bool> IsCompletedRX { get; } = new ReactiveProperty<bool>();

        public void Init(BezierSpline spline)
        {
            lineRenderer.color = drawColor;
            // The line starts at the handle's local position, so both share an origin.
            lineRenderer.transform.localPosition = draggableComponent.transform.localPosition;
            Vector2 prevPos = draggableComponent.transform.localPosition;
            
            draggableComponent.OnDragEventRX
                .Where(x => x == DragEventType.OnDrag && !IsCompletedRX.Value)
                .Subscribe(x =>
                {
                    
                    // With the -0.05 offset, any handle t up to 0.06 gives 0.01 or less, which
                    // clears the points and hides the line.
                    if (draggableComponent.CurrentNormalizedT + deltaNormalizedT <= 0.01f)
                    {
                        lineRenderer.Points = Array.Empty<Vector2>();
                        lineRenderer.enabled = false;
                    }
                    else
                    {
                        lineRenderer.enabled = true;
                        lineRenderer
                            .GetComponent<BezierUILineRenderer>()
                            .SplineSampleRange = new Vector2(0f, draggableComponent.CurrentNormalizedT + deltaNormalizedT);
                
                        //kinda hacky, just updates the UI, but i digress, better solution possible
                        lineRenderer.Points = lineRenderer.Points.ToArray();
                        
                        // Completion uses 0.99 rather than 1. Once IsCompletedRX is true, the
                        // filter above drops all further drag events.
                        if (draggableComponent.CurrentNormalizedT >= 0.99f)
                        {
                            IsCompletedRX.Value = true;
                            bezierLineRenderer.enabled = false;
                            draggableComponent.gameObject.SetActive(false);
                        }
                    }
                    prevPos = draggableComponent.transform.localPosition;
                    
                }).AddTo(this);
        }
    }
}
