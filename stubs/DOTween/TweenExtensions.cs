// Stand-in for DOTween (DG.Tweening): chained settings (SetXxx/OnXxx, Sequence building) and tween control.
using System;
using System.Threading.Tasks;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Only null is checked here, so a killed tween is still changed by this and the other
        /// settings below; DOTween's own setters return early, leaving the tween as it is, once it
        /// is no longer active.
        /// </summary>
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null) t.id = id;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null) t.target = target;
            return t;
        }

        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null) t.linkTarget = gameObject;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || t.startedOnce) return t;
            t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || t.startedOnce) return t;
            t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null) return t;
            t.easeType = ease;
            t.easeCurve = null;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t == null) return t;
            t.SetEase(ease);
            t.easeOvershootOrAmplitude = overshoot;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (t == null) return t;
            t.SetEase(ease);
            t.easeOvershootOrAmplitude = amplitude;
            t.easePeriod = period;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t == null) return t;
            t.easeType = Ease.INTERNAL_Custom;
            t.easeCurve = animCurve;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t == null) return t;
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || t.startedOnce) return t;
            t.delay = Math.Max(0f, delay);
            t.elapsedDelay = 0f;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t == null || t.startedOnce || t.isFrom) return t;
            t.isRelative = isRelative;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onPlay = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onKill = action;
            return t;
        }

        // Sequences

        public static Sequence Append(this Sequence s, Tween t)
        {
            s?.DoAppend(t);
            return s;
        }

        public static Sequence Prepend(this Sequence s, Tween t)
        {
            s?.DoPrepend(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s?.DoJoin(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s?.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s?.DoAppendInterval(interval);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            s?.DoPrependInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s?.DoAppendCallback(callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s?.AddCallback(atPosition, callback);
            return s;
        }

        // From

        public static T From<T>(this T t) where T : Tweener
        {
            t?.MakeFrom(t.isRelative);
            return t;
        }

        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            t?.MakeFrom(isRelative);
            return t;
        }

        public static TweenerCore<T1, T2, TOptions> From<T1, T2, TOptions>(this TweenerCore<T1, T2, TOptions> t, T2 fromValue,
            bool setImmediately = true, bool isRelative = false) where TOptions : struct
        {
            if (t == null || t.startedOnce) return t;
            if (isRelative) fromValue = t.plugin.Add(t.plugin.Capture(t, t.getter()), fromValue);
            t.SetStart(fromValue, setImmediately);
            return t;
        }

        /// <summary>From a single number: all axes, or only the constrained axis (DOMoveX...).</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> From(this TweenerCore<Vector3, Vector3, VectorOptions> t, float fromValue,
            bool setImmediately = true, bool isRelative = false)
        {
            if (t == null || t.startedOnce) return t;
            var current = t.getter();
            Vector3 from;
            switch (t.plugOptions.axisConstraint)
            {
                case AxisConstraint.X:
                    from = new Vector3(isRelative ? current.x + fromValue : fromValue, current.y, current.z);
                    break;
                case AxisConstraint.Y:
                    from = new Vector3(current.x, isRelative ? current.y + fromValue : fromValue, current.z);
                    break;
                case AxisConstraint.Z:
                    from = new Vector3(current.x, current.y, isRelative ? current.z + fromValue : fromValue);
                    break;
                default:
                    from = isRelative
                        ? new Vector3(current.x + fromValue, current.y + fromValue, current.z + fromValue)
                        : new Vector3(fromValue, fromValue, fromValue);
                    break;
            }
            t.SetStart(from, setImmediately);
            return t;
        }

        public static TweenerCore<Color, Color, ColorOptions> From(this TweenerCore<Color, Color, ColorOptions> t, float fromAlphaValue,
            bool setImmediately = true, bool isRelative = false)
        {
            if (t == null || t.startedOnce) return t;
            var current = t.getter();
            t.SetStart(new Color(current.r, current.g, current.b, isRelative ? current.a + fromAlphaValue : fromAlphaValue), setImmediately);
            return t;
        }

    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.KillTween(complete);

        public static void Complete(this Tween t) => Complete(t, false);

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t == null || t.IsNested) return;
            t.CompleteNow(withCallbacks);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t.IsNested) t.SetPlaying(true);
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && !t.IsNested) t.SetPlaying(false);
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (t == null || t.IsNested) return;
            t.isBackwards = false;
            t.SetPlaying(true);
        }

        public static void PlayBackwards(this Tween t)
        {
            if (t == null || t.IsNested) return;
            t.isBackwards = true;
            t.SetPlaying(true);
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null || !t.active || t.IsNested) return;
            if (changeDelayTo >= 0f) t.delay = changeDelayTo;
            t.isBackwards = false;
            if (t.startedOnce) t.Goto(0f, false);
            t.elapsedDelay = includeDelay ? 0f : t.delay;
            t.isComplete = false;
            t.SetPlaying(true);
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active || t.IsNested) return;
            if (t.startedOnce) t.Goto(0f, false);
            if (includeDelay) t.elapsedDelay = 0f;
            t.SetPlaying(false);
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active || t.IsNested) return;
            t.elapsedDelay = t.delay;
            t.Goto(to, false);
            if (t.active) t.SetPlaying(andPlay);
        }

        /// <summary>Advances the tween now by the given time (on top of the regular frame updates).</summary>
        public static void ManualUpdate(this Tween t, float deltaTime, float unscaledDeltaTime)
        {
            if (t == null || !t.active || t.IsNested) return;
            t.Advance((t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * t.timeScale);
            if (t.targetLost && t.active) t.DoKill();
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;

        public static bool IsComplete(this Tween t) => t != null && t.isComplete;

        public static float Duration(this Tween t, bool includeLoops = true) =>
            t == null ? 0f : (includeLoops ? (t.IsInfinite ? float.PositiveInfinity : t.FullDuration) : t.duration);

        public static float Elapsed(this Tween t, bool includeLoops = true) =>
            t == null ? 0f : (includeLoops ? t.fullPosition : t.fullPosition - t.CompletedLoops * t.duration);

        /// <summary>Completes when the tween completes or is killed.</summary>
        public static Task AsyncWaitForCompletion(this Tween t)
        {
            if (t == null || !t.active || t.isComplete) return Task.CompletedTask;
            var source = new TaskCompletionSource<bool>();
            t.internalOnComplete += () => source.TrySetResult(true);
            t.internalOnKill += () => source.TrySetResult(true);
            return source.Task;
        }

        /// <summary>Completes when the tween is killed.</summary>
    }
}
