// Stand-in for DOTween (DG.Tweening): value plugins (how each value type is interpolated) and their options.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
        public bool snapping;
    }

    public struct VectorOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
    }

    public struct ColorOptions
    {
        public bool alphaOnly;
    }

    public struct QuaternionOptions
    {
        public RotateMode rotateMode;
        public AxisConstraint axisConstraint;
        public Vector3 up;
    }

    public struct StringOptions
    {
        public bool richTextEnabled;
        public ScrambleMode scrambleMode;
        public char[] scrambledChars;
    }

    public struct Vector3ArrayOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
        internal float[] durations;
    }

    public struct PathOptions
    {
        public PathMode mode;
        public AxisConstraint lockPositionAxis;
        public bool isClosedPath;
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>A path through waypoints (linear or Catmull-Rom), walked at constant speed.</summary>
    public class Path
    {
        public PathType type;
        public Vector3[] wps;
        private float[] segmentLengths;
        private float length;

        public Path(PathType type, Vector3[] waypoints)
        {
            this.type = type;
            wps = waypoints ?? new Vector3[0];
        }

        internal Path WithStart(Vector3 start)
        {
            var points = new List<Vector3> { start };
            points.AddRange(wps);
            var p = new Path(type, points.ToArray());
            p.Measure();
            return p;
        }

        private void Measure()
        {
            var count = Math.Max(0, wps.Length - 1);
            segmentLengths = new float[count];
            length = 0f;
            for (var i = 0; i < count; i++)
            {
                var prev = wps[i];
                var sum = 0f;
                for (var s = 1; s <= 10; s++)
                {
                    var point = Segment(i, s / 10f);
                    sum += Distance(prev, point);
                    prev = point;
                }
                segmentLengths[i] = sum;
                length += sum;
            }
        }

        internal Vector3 Evaluate(float fraction)
        {
            if (wps.Length == 0) return Vector3.zero;
            if (wps.Length == 1 || length <= 0f) return wps[wps.Length - 1];
            var distance = Math.Clamp(fraction, 0f, 1f) * length;
            for (var i = 0; i < segmentLengths.Length; i++)
            {
                if (distance <= segmentLengths[i] || i == segmentLengths.Length - 1)
                {
                    var local = segmentLengths[i] <= 0f ? 1f : Math.Clamp(distance / segmentLengths[i], 0f, 1f);
                    return Segment(i, local);
                }
                distance -= segmentLengths[i];
            }
            return wps[wps.Length - 1];
        }

        private Vector3 Segment(int i, float t)
        {
            var p1 = wps[i];
            var p2 = wps[i + 1];
            if (type == PathType.Linear) return Plugins.Vec.Lerp(p1, p2, t);
            // In this stub every path type except Linear, CubicBezier included, is walked as
            // Catmull-Rom through the waypoints. DOTween instead reads CubicBezier waypoints as
            // points paired with their control points.
            var p0 = i > 0 ? wps[i - 1] : p1;
            var p3 = i + 2 < wps.Length ? wps[i + 2] : p2;
            var t2 = t * t;
            var t3 = t2 * t;
            float Cr(float a, float b, float c, float d) =>
                0.5f * (2f * b + (-a + c) * t + (2f * a - 5f * b + 4f * c - d) * t2 + (-a + 3f * b - 3f * c + d) * t3);
            return new Vector3(Cr(p0.x, p1.x, p2.x, p3.x), Cr(p0.y, p1.y, p2.y, p3.y), Cr(p0.z, p1.z, p2.z, p3.z));
        }

        private static float Distance(Vector3 a, Vector3 b)
        {
            var dx = a.x - b.x;
            var dy = a.y - b.y;
            var dz = a.z - b.z;
            return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}

namespace DG.Tweening.Plugins
{
    internal static class Vec
    {
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) =>
            new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);

        public static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 Scale(Vector3 a, float s) => new Vector3(a.x * s, a.y * s, a.z * s);

        public static float Snap(float v, bool snapping) => snapping ? MathF.Round(v) : v;
    }

    /// <summary>How one value type is captured, offset and interpolated.</summary>
    internal abstract class TweenPlugin<T1, T2, TOptions> where TOptions : struct
    {
        public virtual T2 Capture(TweenerCore<T1, T2, TOptions> t, T1 current) => (T2)(object)current;
        public abstract T2 Add(T2 a, T2 b);
        public virtual void Prepare(TweenerCore<T1, T2, TOptions> t)
        {
        }
        /// <summary>Value at eased fraction e; incremental loops shift the whole range by that many changes.</summary>
        public abstract T1 Evaluate(TweenerCore<T1, T2, TOptions> t, float e, int loops);
    }

    internal sealed class FloatPlugin : TweenPlugin<float, float, FloatOptions>
    {
        public static readonly FloatPlugin Instance = new FloatPlugin();
        public override float Add(float a, float b) => a + b;
        public override float Evaluate(TweenerCore<float, float, FloatOptions> t, float e, int loops) =>
            Vec.Snap(t.startValue + (t.endValue - t.startValue) * (e + loops), t.plugOptions.snapping);
    }

    internal sealed class Vector2Plugin : TweenPlugin<Vector2, Vector2, VectorOptions>
    {
        public static readonly Vector2Plugin Instance = new Vector2Plugin();
        public override Vector2 Add(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public override Vector2 Evaluate(TweenerCore<Vector2, Vector2, VectorOptions> t, float e, int loops)
        {
            var k = e + loops;
            var o = t.plugOptions;
            var x = Vec.Snap(t.startValue.x + (t.endValue.x - t.startValue.x) * k, o.snapping);
            var y = Vec.Snap(t.startValue.y + (t.endValue.y - t.startValue.y) * k, o.snapping);
            if (o.axisConstraint == AxisConstraint.None) return new Vector2(x, y);
            var current = t.getter();
            if (o.axisConstraint == AxisConstraint.X) return new Vector2(x, current.y);
            return new Vector2(current.x, y);
        }
    }

    internal sealed class Vector3Plugin : TweenPlugin<Vector3, Vector3, VectorOptions>
    {
        public static readonly Vector3Plugin Instance = new Vector3Plugin();
        public override Vector3 Add(Vector3 a, Vector3 b) => Vec.Add(a, b);
        public override Vector3 Evaluate(TweenerCore<Vector3, Vector3, VectorOptions> t, float e, int loops)
        {
            var k = e + loops;
            var o = t.plugOptions;
            var v = Vec.Lerp(t.startValue, t.endValue, k);
            v = new Vector3(Vec.Snap(v.x, o.snapping), Vec.Snap(v.y, o.snapping), Vec.Snap(v.z, o.snapping));
            if (o.axisConstraint == AxisConstraint.None) return v;
            var current = t.getter();
            return o.axisConstraint switch
            {
                AxisConstraint.X => new Vector3(v.x, current.y, current.z),
                AxisConstraint.Y => new Vector3(current.x, v.y, current.z),
                AxisConstraint.Z => new Vector3(current.x, current.y, v.z),
                _ => v
            };
        }
    }

    internal sealed class ColorPlugin : TweenPlugin<Color, Color, ColorOptions>
    {
        public static readonly ColorPlugin Instance = new ColorPlugin();
        public override Color Add(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public override Color Evaluate(TweenerCore<Color, Color, ColorOptions> t, float e, int loops)
        {
            var k = e + loops;
            Color s = t.startValue, f = t.endValue;
            var alpha = s.a + (f.a - s.a) * k;
            if (t.plugOptions.alphaOnly)
            {
                var current = t.getter();
                return new Color(current.r, current.g, current.b, alpha);
            }
            return new Color(s.r + (f.r - s.r) * k, s.g + (f.g - s.g) * k, s.b + (f.b - s.b) * k, alpha);
        }
    }

    /// <summary>Rotations tweened as euler angles; Fast takes the shortest way, FastBeyond360 the literal angles.</summary>
    internal sealed class QuaternionPlugin : TweenPlugin<Quaternion, Vector3, QuaternionOptions>
    {
        public static readonly QuaternionPlugin Instance = new QuaternionPlugin();
        public override Vector3 Capture(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Quaternion current) => current.eulerAngles;
        public override Vector3 Add(Vector3 a, Vector3 b) => Vec.Add(a, b);

        public override void Prepare(TweenerCore<Quaternion, Vector3, QuaternionOptions> t)
        {
            if (t.plugOptions.rotateMode != RotateMode.Fast || t.isRelative) return;
            var s = t.startValue;
            var e = t.endValue;
            t.endValue = new Vector3(s.x + Wrap(e.x - s.x), s.y + Wrap(e.y - s.y), s.z + Wrap(e.z - s.z));
        }

        private static float Wrap(float delta)
        {
            delta %= 360f;
            if (delta > 180f) delta -= 360f;
            else if (delta < -180f) delta += 360f;
            return delta;
        }

        /// <summary>
        /// In this stub WorldAxisAdd and LocalAxisAdd are treated like FastBeyond360, as a plain
        /// euler lerp. DOTween instead adds the rotation on top of the start rotation in world or
        /// local space.
        /// </summary>
        public override Quaternion Evaluate(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float e, int loops) =>
            Quaternion.Euler(Vec.Lerp(t.startValue, t.endValue, e + loops));
    }

    /// <summary>Text typed over time: the first part of the end text replaces the start text.</summary>
    internal sealed class StringPlugin : TweenPlugin<string, string, StringOptions>
    {
        public static readonly StringPlugin Instance = new StringPlugin();
        public override string Capture(TweenerCore<string, string, StringOptions> t, string current) => current ?? "";
        public override string Add(string a, string b) => a + b;
        /// <summary>
        /// In this stub scrambleMode, scrambledChars and richTextEnabled are ignored, so hidden
        /// characters keep the start text and tags are revealed letter by letter. DOTween can
        /// scramble the unrevealed part and skips rich-text tags.
        /// </summary>
        public override string Evaluate(TweenerCore<string, string, StringOptions> t, float e, int loops)
        {
            var start = t.startValue ?? "";
            var end = t.endValue ?? "";
            if (e >= 1f) return end;
            var shown = Math.Clamp((int)MathF.Round(end.Length * Math.Clamp(e, 0f, 1f)), 0, end.Length);
            return end.Substring(0, shown) + (start.Length > shown ? start.Substring(shown) : "");
        }
    }

    /// <summary>Punches and shakes: offsets from the start value, visited one after another, ending at the start.</summary>
    internal sealed class Vector3ArrayPlugin : TweenPlugin<Vector3, Vector3[], Vector3ArrayOptions>
    {
        private Vector3 origin;

        public override Vector3[] Capture(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, Vector3 current)
        {
            origin = current;
            return t.endValue;
        }

        public override Vector3[] Add(Vector3[] a, Vector3[] b) => b;

        public override Vector3 Evaluate(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float e, int loops)
        {
            var offsets = t.endValue;
            if (offsets == null || offsets.Length == 0) return origin;
            // In this stub each offset gets an equal share of the tween time, and the durations
            // and axisConstraint options are never read. DOTween instead gives each step its own
            // duration.
            var position = Math.Clamp(e, 0f, 1f) * offsets.Length;
            var index = Math.Min((int)position, offsets.Length - 1);
            var previous = index == 0 ? Vector3.zero : offsets[index - 1];
            var offset = Vec.Lerp(previous, offsets[index], position - index);
            var v = Vec.Add(origin, offset);
            var snap = t.plugOptions.snapping;
            return new Vector3(Vec.Snap(v.x, snap), Vec.Snap(v.y, snap), Vec.Snap(v.z, snap));
        }
    }

    internal sealed class PathPlugin : TweenPlugin<Vector3, Path, PathOptions>
    {
        public override Path Capture(TweenerCore<Vector3, Path, PathOptions> t, Vector3 current) => t.endValue.WithStart(current);
        public override Path Add(Path a, Path b) => b;

        public override void Prepare(TweenerCore<Vector3, Path, PathOptions> t)
        {
            if (t.startValue != null && t.endValue != t.startValue) t.endValue = t.startValue;
        }

        /// <summary>
        /// In this stub mode, lockPositionAxis and isClosedPath are never read. DOTween can orient
        /// the target along the path, lock axes and close the path back to its start.
        /// </summary>
        public override Vector3 Evaluate(TweenerCore<Vector3, Path, PathOptions> t, float e, int loops) => t.endValue.Evaluate(e);
    }

    /// <summary>Moves in a line to the end while hopping numJumps parabolic arcs of the given height.</summary>
    internal sealed class JumpPlugin : TweenPlugin<Vector3, Vector3, VectorOptions>
    {
        private readonly float power;
        private readonly int jumps;

        public JumpPlugin(float power, int jumps)
        {
            this.power = power;
            this.jumps = Math.Max(1, jumps);
        }

        public override Vector3 Add(Vector3 a, Vector3 b) => Vec.Add(a, b);

        public override Vector3 Evaluate(TweenerCore<Vector3, Vector3, VectorOptions> t, float e, int loops)
        {
            var v = Vec.Lerp(t.startValue, t.endValue, e);
            var phase = e * jumps;
            var inJump = phase >= jumps ? 1f : phase - MathF.Floor(phase);
            var height = 4f * power * inJump * (1f - inJump);
            var snap = t.plugOptions.snapping;
            return new Vector3(Vec.Snap(v.x, snap), Vec.Snap(v.y + height, snap), Vec.Snap(v.z, snap));
        }
    }
}
