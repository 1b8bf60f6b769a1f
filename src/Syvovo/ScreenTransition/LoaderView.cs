/*
 * Base class for loader views. It records which state, shown or hidden, was last requested and
 * funnels each transition through a completion source. Subclasses do the visual work in
 * AnimateShowAsync and AnimateHideAsync. A call that asks for the state already requested awaits
 * the running transition instead of starting another. Awake applies the awakeEnabled default
 * instantly, but only if no show or hide has run yet. The obsolete methods adapt the async calls
 * to RSG promises.
 */
using System;
using Cysharp.Threading.Tasks;
using PromiseExtensions;
using RSG;
using UnityEngine;

namespace Syvovo.ScreenTransition
{
    public abstract class LoaderView : MonoBehaviour
    {
        /// <summary>
        /// Chooses whether Awake instantly shows (true) or hides (false) the view.
        /// </summary>
        [SerializeField] protected bool awakeEnabled;

        public bool IsShown { get; protected set; }

        /// <summary>
        /// The completion source of the latest transition, which repeated same-state calls await.
        /// It is null until the first ShowAsync or HideAsync, so every read is guarded by
        /// isInitialized.
        /// </summary>
        private UniTaskCompletionSource taskCompletionSource;
        protected bool isInitialized;

        protected async UniTaskVoid Awake()
        {
            // An earlier ShowAsync or HideAsync takes precedence over the awake default.
            if (isInitialized)
            {
                return;
            }

            if (awakeEnabled)
            {
                await ShowAsync(true);
            }
            else
            {
                await HideAsync(true);
            }
        }

        public async UniTask ShowAsync(bool instant = false, float delay = 0f)
        {
            if (isInitialized && IsShown)
            {
                // Already shown or showing: this waits for that show to finish, and finishes at
                // once if it already has.
                await taskCompletionSource.Task;
                return;
            }

            var source = new UniTaskCompletionSource();
            taskCompletionSource = source;
            isInitialized = true;
            // The flags are updated before animating, so a second ShowAsync during the animation
            // joins this one. A HideAsync during it starts its own transition and replaces the
            // source.
            IsShown = true;

            try
            {
                await AnimateShowAsync(instant, delay);
                source.TrySetResult();
            }
            catch (Exception ex)
            {
                // A failure is stored in the source. Awaiting source.Task then rethrows it to this
                // caller, and callers that joined also see it.
                source.TrySetException(ex);
            }

            await source.Task;
        }

        public async UniTask ShowWithDelayAsync(float delay = 0.1f)
        {
            await ShowAsync(false, delay);
        }

        public async UniTask HideAsync(bool instant = false, float delay = 0f)
        {
            if (isInitialized && !IsShown)
            {
                // Already hidden or hiding, so this waits on the current transition.
                await taskCompletionSource.Task;
                return;
            }

            isInitialized = true;
            IsShown = false;
            var source = new UniTaskCompletionSource();
            taskCompletionSource = source;

            try
            {
                await AnimateHideAsync(instant, delay);
                source.TrySetResult();
            }
            catch (Exception ex)
            {
                source.TrySetException(ex);
            }

            await source.Task;
        }

        [Obsolete("Use the async/await compatible ShowAsync method instead")]
        public IPromise Show(bool instant = false, float delay = 0f)
        {
            return ShowAsync(instant, delay).AsTask().AsPromise();
        }

        [Obsolete("Use the async/await compatible ShowWithDelayAsync method instead")]
        public IPromise ShowWithDelay(float delay = 0.1f)
        {
            // Calls ShowAsync directly with instant set to false.
            return ShowAsync(false, delay).AsTask().AsPromise();
        }

        [Obsolete("Use the async/await compatible HideAsync method instead")]
        public IPromise Hide(bool instant = false, float delay = 0f)
        {
            return HideAsync(instant, delay).AsTask().AsPromise();
        }

        protected abstract UniTask AnimateShowAsync(bool instant = false, float delay = 0f);

        protected abstract UniTask AnimateHideAsync(bool instant = false, float delay = 0f);
    }
}
