/*
 * Shows and hides a loader by playing named Animator states on one layer. Showing activates
 * targetObject before the "in" state plays. Hiding plays the "out" state and then deactivates
 * targetObject. In instant mode each state jumps straight to its end and nothing is awaited.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Syvovo.ScreenTransition
{
    public class AnimatorLoaderView : LoaderView
    {
        [Header("Note: Target Object determines the object to be enabed/disabled when animate in/out")]
        [SerializeField] protected GameObject targetObject;

        [SerializeField] protected Animator animator;
        [SerializeField] protected string animationInStateName;
        [SerializeField] protected string animationOutStateName;
        [SerializeField] protected int animationLayerIndex;

        protected void Start()
        {
            // Keeps the Animator's current state when its GameObject is deactivated, instead of
            // resetting it.
            animator.keepAnimatorStateOnDisable = true;
        }

        protected override async UniTask AnimateHideAsync(bool instant, float delay = 0f)
        {
            // An inactive target counts as already hidden, so the out state is not replayed.
            if (!targetObject.activeInHierarchy)
            {
                return;
            }

            await PlayStateAsync(animationOutStateName, instant);

            targetObject.SetActive(false);
        }

        protected override async UniTask AnimateShowAsync(bool instant, float delay = 0f)
        {
            targetObject.SetActive(true);
            await PlayStateAsync(animationInStateName, instant);
        }

        protected async UniTask PlayStateAsync(string stateName, bool instant)
        {
            // The third argument is normalized time: 1 places the state at its final frame, and 0
            // starts it from the beginning.
            animator.Play(stateName, animationLayerIndex, instant ? 1 : 0);

            if (!instant)
            {
                // Waits for the length, in seconds, that the layer's current state info reports.
                await UniTask.Delay(TimeSpan.FromSeconds(animator.GetCurrentAnimatorStateInfo(animationLayerIndex).length));
            }
        }
    }
}
