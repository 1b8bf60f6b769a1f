// Stand-in for DOTween (DG.Tweening): the tween manager, advanced from UnityEngine.EngineLoop.Update.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;

        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        internal static void Register(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.Update += Update;
                EngineLoop.Resetting += Clear;
            }
            tweens.Add(t);
        }

        private static void Update()
        {
            if (tweens.Count == 0) return;
            var snapshot = tweens.ToArray();
            foreach (var t in snapshot)
            {
                if (!t.active || t.IsNested) continue;
                try
                {
                    if (t.HasLostTarget())
                    {
                        t.DoKill();
                        continue;
                    }
                    // Only Manual tweens are skipped here, so in this stub Late and Fixed tweens
                    // advance in the same per-frame pass as Normal ones. DOTween instead runs them
                    // in LateUpdate and FixedUpdate.
                    if (!t.isPlaying || t.updateType == UpdateType.Manual) continue;
                    var dt = t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                    t.Advance(dt * t.timeScale);
                    if (t.targetLost && t.active) t.DoKill();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    if (t.active) t.DoKill();
                }
            }
            tweens.RemoveAll(t => !t.active || t.IsNested);
        }

        private static void Clear()
        {
            foreach (var t in tweens)
            {
                t.active = false;
                t.isPlaying = false;
            }
            tweens.Clear();
        }

        internal static IEnumerable<Tween> Roots(object targetOrId)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.IsNested) continue;
                if (targetOrId == null || Equals(t.target, targetOrId) || Equals(t.id, targetOrId)) yield return t;
            }
        }

        internal static TweenerCore<T1, T2, TOptions> ApplyTo<T1, T2, TOptions>(DOGetter<T1> getter, DOSetter<T1> setter,
            T2 endValue, float duration, TweenPlugin<T1, T2, TOptions> plugin) where TOptions : struct
        {
            var t = new TweenerCore<T1, T2, TOptions>(getter, setter, endValue, duration, plugin);
            Register(t);
            return t;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            ApplyTo(getter, setter, endValue, duration, FloatPlugin.Instance);

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            ApplyTo(getter, setter, endValue, duration, Vector2Plugin.Instance);

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            ApplyTo(getter, setter, endValue, duration, Vector3Plugin.Instance);

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            ApplyTo(getter, setter, endValue, duration, ColorPlugin.Instance);

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Register(s);
            return s;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            var count = 0;
            foreach (var t in Roots(targetOrId))
            {
                t.KillTween(complete);
                count++;
            }
            return count;
        }

        public static int KillAll(bool complete = false)
        {
            var count = 0;
            foreach (var t in Roots(null))
            {
                t.KillTween(complete);
                count++;
            }
            return count;
        }

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            if (targetOrId == null) return 0;
            var count = 0;
            foreach (var t in Roots(targetOrId))
            {
                if (t.IsInfinite) continue;
                t.CompleteNow(withCallbacks);
                count++;
            }
            return count;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (var t in Roots(targetOrId))
            {
                if (!alsoCheckIfIsPlaying || t.isPlaying) return true;
            }
            return false;
        }
    }
}
