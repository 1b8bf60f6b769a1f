/*
 * Runs one letter that is traced as an ordered series of parts, all sharing one draggable handle.
 * ShowFirstPart stores the color provider, and a one-time Init then collects the parts, hides the
 * handle, colors each part and subscribes to its completion. Each completed part hands the handle
 * to the next part, with the handle shrinking and growing again unless the parts are joined, and
 * shows guide circles there. After the last part, the handle shrinks and IsCompletedRX turns true.
 * The color provider must be set before Init, because Subscribe reads it.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Colors;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class TraceableLetter : MonoBehaviour
    {
        [SerializeField] private char character;
        
        /// <summary>
        /// CharacterId and Character both return the serialized character.
        /// </summary>
        [SerializeField]
        public char CharacterId => character;
        public char Character => character;
        [SerializeField] private Image letterOutlineImage;
        [SerializeField] private DraggableAlongBezierController sharedDraggable;

        [SerializeField] private GameObject circleAlongPathPrefab;

        public IReactiveProperty<bool> IsCompletedRX { get; } = new ReactiveProperty<bool>();
        
        private List<TraceableLetterPart> traceableParts;
        private RuntimeColorProvider runtimeColorProvider;

        private bool inited;
        
        /// <summary>
        /// Being async void, this method returns to its caller at the first await, and the caller
        /// cannot await the pop-in animation or the circles.
        /// </summary>
        public async void ShowFirstPart(RuntimeColorProvider colorProvider)
        {
            runtimeColorProvider = colorProvider;
            Init();
            traceableParts[0].AssignDraggable(sharedDraggable);
            traceableParts[0].gameObject.SetActive(true);
            await ShowDraggableAnimation();
            traceableParts[0].ShowCirclesAlongPath(circleAlongPathPrefab);
        }
        
        private void Init()
        {
            if (inited)
                return;
            
            // Parts come from under the first child, inactive ones included, in hierarchy order;
            // that order is the tracing order.
            traceableParts = transform.GetChild(0).GetComponentsInChildren<TraceableLetterPart>(true).ToList();
            sharedDraggable.gameObject.SetActive(false);
            Subscribe();

            inited = true;
        }

        private void Subscribe()
        {
            // A color id that resolves to null leaves the matching color unchanged.
            ColorEntryRGBA secondaryColor = runtimeColorProvider.GetColorEntryById("cwtl-secondary");
            ColorEntryRGBA inputColor = runtimeColorProvider.GetColorEntryById("cwtl-input-bg");
            
            if (inputColor != null)
                letterOutlineImage.color = inputColor.GetColor();

            for (int i = 0; i < traceableParts.Count; i++)
            {
                if (secondaryColor != null)
                    traceableParts[i].SetColor(secondaryColor.GetColor());
                
                // A C# for loop shares one i across iterations, so a per-iteration copy is needed;
                // otherwise each handler would see the final i.
                int nextPartIndex = i + 1;
                
                // Where(x => x) skips the false value that the property pushes on subscribe, so
                // only real completions advance the letter.
                traceableParts[i].IsCompletedRX.Where(x => x).Subscribe(x =>
                {
                    OnLetterPartCompleted(nextPartIndex);
                    
                }).AddTo(this);
            }
        }

        /// <summary>
        /// Example with three parts: when part 0 completes, index 1 is below 3, so the handle moves
        /// to part 1. When part 2 completes, index 3 is not below 3, so the letter finishes.
        /// </summary>
        private async void OnLetterPartCompleted(int nextPartIndex)
        {
            traceableParts[nextPartIndex - 1].HideCirclesAlongPath();
            
            if (nextPartIndex < traceableParts.Count)
            {
                // For a joined part, the handle stays visible and moves straight to the next part
                // without the hide and show animation.
                if (!traceableParts[nextPartIndex-1].NextLetterPartIsJoined)
                    await HideDraggableAnimation();
                
                traceableParts[nextPartIndex].AssignDraggable(sharedDraggable);
                traceableParts[nextPartIndex].gameObject.SetActive(true);
                
                if (!traceableParts[nextPartIndex-1].NextLetterPartIsJoined)
                    await ShowDraggableAnimation();
                await UniTask.DelayFrame(2);
                traceableParts[nextPartIndex].ShowCirclesAlongPath(circleAlongPathPrefab);
            }
            else
            {
                await HideDraggableAnimation();
                
                IsCompletedRX.Value = true;
            }
        }

        /// <summary>
        /// DOKill stops any running scale tween so the handle grows from zero. It scales to one
        /// over 0.6 s with an OutBack overshoot.
        /// </summary>
        private UniTask ShowDraggableAnimation()
        {
            sharedDraggable.transform.DOKill();
            sharedDraggable.transform.localScale = Vector3.zero;
            sharedDraggable.gameObject.SetActive(true);
            return sharedDraggable.transform.DOScale(Vector3.one, 0.6f).SetEase(Ease.OutBack).ToUniTask();
        }
        
        
        /// <summary>
        /// The handle shrinks to zero over 0.6 s but stays active.
        /// </summary>
        private UniTask HideDraggableAnimation()
        {
            sharedDraggable.transform.DOKill();
            return sharedDraggable.transform.DOScale(Vector3.zero, 0.6f).SetEase(Ease.OutExpo).ToUniTask();
        }
    }
}
