// Stand-in for DOTween (DG.Tweening): Tween/Tweener/Sequence, advanced by the headless engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween
    {
        public float timeScale = 1f;
        public bool isBackwards;
        public object id;
        public object target;
        public UpdateType updateType = UpdateType.Normal;
        public bool isIndependentUpdate;
        public bool isRelative;
        public float easeOvershootOrAmplitude = 1.70158f;
        public float easePeriod;
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;

        internal Ease easeType;
        internal AnimationCurve easeCurve;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay;
        internal float elapsedDelay;
        internal bool autoKill = true;
        internal bool isFrom;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool startedOnce;
        internal bool playedOnce;
        internal float fullPosition;
        internal Sequence parent;
        internal GameObject linkTarget;
        internal bool targetLost;
        internal TweenCallback onStart;
        internal Action internalOnKill;
        internal Action internalOnComplete;

        protected Tween()
        {
            easeType = DOTween.defaultEaseType;
            autoKill = DOTween.defaultAutoKill;
        }

        internal bool IsNested => parent != null;
        internal bool IsInfinite => loops < 0;
        internal float FullDuration => IsInfinite ? float.PositiveInfinity : duration * Math.Max(loops, 1);
        internal int CompletedLoops => duration <= 0f ? (isComplete ? Math.Max(loops, 1) : 0) : (int)Math.Floor(fullPosition / duration);

        internal Tween Root
        {
            get
            {
                var t = this;
                while (t.parent != null) t = t.parent;
                return t;
            }
        }

        /// <summary>Captures start values (tweeners) the first time the tween is rendered.</summary>
        internal abstract void Startup();

        /// <summary>Renders the tween at a position inside one loop (already mirrored for yoyo).</summary>
        internal abstract void Render(float loopTime, int loopIndex);

        /// <summary>Called when a new loop begins while moving forward.</summary>
        internal virtual void BeginLoop(int loopIndex)
        {
        }

        internal virtual bool HasLostTarget()
        {
            if (linkTarget is object && linkTarget == null) return true;
            return target is UnityEngine.Object o && o == null;
        }

        /// <summary>Advances a root tween by one frame's time.</summary>
        internal void Advance(float dt)
        {
            if (!active || !isPlaying) return;
            if (!isBackwards && elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            if (!playedOnce)
            {
                playedOnce = true;
                onPlay?.Invoke();
                if (!active) return;
            }
            Goto(isBackwards ? fullPosition - dt : fullPosition + dt, true);
        }

        /// <summary>Moves to a position on the whole timeline (all loops), firing callbacks when asked.</summary>
        internal void Goto(float to, bool fireCallbacks)
        {
            if (!active) return;
            var total = FullDuration;
            to = Math.Clamp(to, 0f, total);
            if (!startedOnce)
            {
                startedOnce = true;
                Startup();
                if (fireCallbacks) onStart?.Invoke();
                if (!active) return;
            }

            var from = fullPosition;
            var fromLoop = LoopOf(from);
            var toLoop = LoopOf(to);
            if (to >= from)
            {
                for (var l = fromLoop; l < toLoop; l++)
                {
                    RenderAt(l, duration);
                    if (fireCallbacks) onStepComplete?.Invoke();
                    BeginLoop(l + 1);
                }
            }
            else
            {
                for (var l = fromLoop; l > toLoop; l--)
                {
                    RenderAt(l, 0f);
                }
            }
            fullPosition = to;
            RenderAt(toLoop, duration <= 0f ? duration : to - toLoop * duration);
            if (!active) return;
            if (fireCallbacks) onUpdate?.Invoke();
            if (!active) return;

            if (to >= total)
            {
                if (!isComplete)
                {
                    isComplete = true;
                    if (!IsNested) isPlaying = false;
                    if (fireCallbacks) onStepComplete?.Invoke();
                    if (fireCallbacks) onComplete?.Invoke();
                    internalOnComplete?.Invoke();
                    if (autoKill && !IsNested && active) DoKill();
                }
            }
            else
            {
                isComplete = false;
                if (to <= 0f && isBackwards && !IsNested)
                {
                    isPlaying = false;
                    if (fireCallbacks) onRewind?.Invoke();
                }
            }
        }

        private int LoopOf(float position)
        {
            if (duration <= 0f) return Math.Max(loops, 1) - 1;
            var l = (int)Math.Floor(position / duration);
            if (!IsInfinite) l = Math.Min(l, Math.Max(loops, 1) - 1);
            return Math.Max(l, 0);
        }

        private void RenderAt(int loopIndex, float local)
        {
            var time = local;
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1) time = duration - time;
            Render(time, loopIndex);
        }

        internal void KillTween(bool complete)
        {
            if (!active) return;
            if (complete) CompleteNow(true);
            if (active) DoKill();
        }

        internal virtual void DoKill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            onKill?.Invoke();
            internalOnKill?.Invoke();
        }

        internal void CompleteNow(bool withCallbacks)
        {
            if (!active || IsInfinite) return;
            elapsedDelay = delay;
            if (this is Sequence s) s.suppressCallbacks = !withCallbacks;
            try
            {
                Goto(FullDuration, true);
            }
            finally
            {
                if (this is Sequence seq) seq.suppressCallbacks = false;
            }
        }

        internal void SetPlaying(bool playing)
        {
            if (!active || isPlaying == playing) return;
            isPlaying = playing;
            if (playing)
            {
                playedOnce = true;
                onPlay?.Invoke();
            }
            else
            {
                onPause?.Invoke();
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal bool hasStartValue;

        /// <summary>Sets the start value to the current value and ends at the given one, from now on.</summary>
        internal abstract void MakeFrom(bool relative);
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
            public float Extent => tween == null ? 0f : tween.FullDuration;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastInsertTime;
        private float lastTime;
        internal bool suppressCallbacks;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void Add(float start, Tween t)
        {
            if (t == null) return;
            if (t.parent != null || !t.active) return;
            start += t.delay;
            t.delay = 0f;
            t.elapsedDelay = 0f;
            if (t.loops < 0) t.loops = 1;
            t.parent = this;
            t.isPlaying = true;
            items.Add(new Item { start = start, tween = t });
            duration = Math.Max(duration, start + t.FullDuration);
        }

        internal void AddCallback(float start, TweenCallback callback)
        {
            items.Add(new Item { start = start, callback = callback });
            duration = Math.Max(duration, start);
        }

        internal void DoAppend(Tween t)
        {
            lastInsertTime = duration;
            Add(duration, t);
        }

        internal void DoJoin(Tween t) => Add(lastInsertTime, t);

        internal void DoInsert(float at, Tween t)
        {
            lastInsertTime = at;
            Add(at, t);
        }

        internal void DoPrepend(Tween t)
        {
            if (t == null || t.parent != null || !t.active) return;
            var shift = t.delay + (t.loops < 0 ? t.duration : t.FullDuration);
            Shift(shift);
            Add(0f, t);
            items.Insert(0, items[items.Count - 1]);
            items.RemoveAt(items.Count - 1);
            lastInsertTime = 0f;
        }

        internal void DoAppendInterval(float interval)
        {
            lastInsertTime = duration;
            duration += interval;
        }

        internal void DoPrependInterval(float interval)
        {
            Shift(interval);
            lastInsertTime = 0f;
        }

        internal void DoAppendCallback(TweenCallback callback)
        {
            lastInsertTime = duration;
            AddCallback(duration, callback);
        }

        private void Shift(float by)
        {
            foreach (var item in items) item.start += by;
            duration += by;
        }

        internal override void Startup()
        {
        }

        internal override bool HasLostTarget()
        {
            if (base.HasLostTarget()) return true;
            foreach (var item in items)
            {
                if (item.tween != null && item.tween.startedOnce && item.tween.HasLostTarget()) return true;
            }
            return false;
        }

        internal override void BeginLoop(int loopIndex)
        {
            if (loopType == LoopType.Yoyo) return;
            for (var i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                item.fired = false;
                if (item.tween != null && item.tween.startedOnce) item.tween.Goto(0f, false);
            }
            lastTime = 0f;
        }

        internal override void Render(float loopTime, int loopIndex)
        {
            var p = duration <= 0f || loopTime <= 0f ? 0f
                : loopTime >= duration ? duration
                : duration * Easing.Evaluate(this, loopTime, duration);
            if (p >= lastTime)
            {
                for (var i = 0; i < items.Count && active; i++)
                {
                    var item = items[i];
                    if (item.callback != null)
                    {
                        if (!item.fired && p >= item.start)
                        {
                            item.fired = true;
                            if (!suppressCallbacks) item.callback();
                        }
                        continue;
                    }
                    var t = item.tween;
                    if (!t.active) continue;
                    if (!t.startedOnce && p < item.start) continue;
                    var local = Math.Clamp(p - item.start, 0f, item.Extent);
                    if (!t.startedOnce || local != t.fullPosition || (local >= item.Extent && !t.isComplete)) t.Goto(local, true);
                }
            }
            else
            {
                for (var i = items.Count - 1; i >= 0 && active; i--)
                {
                    var item = items[i];
                    if (item.callback != null)
                    {
                        if (item.fired && p < item.start) item.fired = false;
                        continue;
                    }
                    var t = item.tween;
                    if (!t.active || !t.startedOnce) continue;
                    var local = Math.Clamp(p - item.start, 0f, item.Extent);
                    if (local != t.fullPosition) t.Goto(local, true);
                }
            }
            lastTime = p;
        }

        internal override void DoKill()
        {
            if (!active) return;
            base.DoKill();
            foreach (var item in items)
            {
                if (item.tween != null) item.tween.DoKill();
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue;
        public T2 endValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal DG.Tweening.Plugins.TweenPlugin<T1, T2, TPlugOptions> plugin;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            DG.Tweening.Plugins.TweenPlugin<T1, T2, TPlugOptions> plugin)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.plugin = plugin;
        }

        internal override void Startup()
        {
            if (!hasStartValue)
            {
                startValue = plugin.Capture(this, getter());
                hasStartValue = true;
                if (isRelative && !isFrom) endValue = plugin.Add(startValue, endValue);
            }
            plugin.Prepare(this);
        }

        internal override void MakeFrom(bool relative)
        {
            var current = plugin.Capture(this, getter());
            var from = relative ? plugin.Add(current, endValue) : endValue;
            endValue = current;
            startValue = from;
            hasStartValue = true;
            isFrom = true;
            plugin.Prepare(this);
            Apply(0f, 0);
        }

        internal void SetStart(T2 from, bool setImmediately)
        {
            startValue = from;
            hasStartValue = true;
            isFrom = true;
            if (isRelative) endValue = plugin.Add(plugin.Capture(this, getter()), endValue);
            plugin.Prepare(this);
            if (setImmediately) Apply(0f, 0);
        }

        internal override void Render(float loopTime, int loopIndex)
        {
            var eased = Easing.Evaluate(this, loopTime, duration);
            Apply(eased, loopType == LoopType.Incremental ? loopIndex : 0);
        }

        private void Apply(float eased, int incrementalLoops)
        {
            if (HasLostTarget())
            {
                Root.targetLost = true;
                return;
            }
            setter(plugin.Evaluate(this, eased, incrementalLoops));
        }
    }
}
