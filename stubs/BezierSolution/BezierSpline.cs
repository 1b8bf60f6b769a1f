// Stand-in for BezierSolution (BezierSpline, BezierPoint): a cubic Bezier spline through its child points, sampled, measured and searched for real.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BezierSolution
{
    [Flags]
    public enum DirtyFlags
    {
        None = 0,
        SplineShapeChanged = 1,
        AnchorPointsChanged = 2,
        RecalculateAll = SplineShapeChanged | AnchorPointsChanged
    }

    public delegate void SplineChangeDelegate(BezierSpline spline, DirtyFlags dirtyFlags);

    public class MinMaxRangeAttribute : PropertyAttribute
    {
        public MinMaxRangeAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public float Min { get; }
        public float Max { get; }
    }

    /// <summary>An anchor of a spline; its control points are offsets from its own position.</summary>
    public class BezierPoint : MonoBehaviour
    {
        /// <summary>
        /// Control points are stored as world-space offsets from the anchor, so rotating or scaling
        /// the point's transform does not move them, and setting one never adjusts the other;
        /// BezierSolution transforms them with the point and keeps its handle mode (aligned or
        /// mirrored) between the pair.
        /// </summary>
        [SerializeField]
        private Vector3 precedingControlPointLocalPosition;

        [SerializeField]
        private Vector3 followingControlPointLocalPosition;

        public Vector3 position
        {
            get => transform.position;
            set
            {
                transform.position = value;
                NotifySpline();
            }
        }

        public Vector3 precedingControlPointPosition
        {
            get => position + precedingControlPointLocalPosition;
            set
            {
                precedingControlPointLocalPosition = value - position;
                NotifySpline();
            }
        }

        public Vector3 followingControlPointPosition
        {
            get => position + followingControlPointLocalPosition;
            set
            {
                followingControlPointLocalPosition = value - position;
                NotifySpline();
            }
        }

        private void NotifySpline()
        {
            BezierSpline spline = GetComponentInParent<BezierSpline>();
            if (spline != null)
            {
                spline.NotifyChanged(DirtyFlags.RecalculateAll);
            }
        }
    }

    /// <summary>
    /// The anchors are the BezierPoint components under this object, in hierarchy order. t runs
    /// 0..1 over the whole spline, each segment taking an equal share (loop adds last -> first).
    /// </summary>
    public class BezierSpline : MonoBehaviour
    {
        private const int SamplesPerSegment = 64;

        [SerializeField]
        private bool m_loop;

        private readonly List<BezierPoint> points = new List<BezierPoint>();

        public event SplineChangeDelegate onSplineChanged;

        public bool loop
        {
            get => m_loop;
            set
            {
                if (m_loop != value)
                {
                    m_loop = value;
                    NotifyChanged(DirtyFlags.RecalculateAll);
                }
            }
        }

        public int Count
        {
            get
            {
                Refresh();
                return points.Count;
            }
        }

        public BezierPoint this[int index]
        {
            get
            {
                Refresh();
                return points[index];
            }
        }

        public float length
        {
            get
            {
                float[] table = BuildLengthTable();
                return table.Length == 0 ? 0f : table[table.Length - 1];
            }
        }

        /// <summary>
        /// A fresh table is built on every read, costing segmentCount × 64 + 1 evaluations (two
        /// open segments: 129), whereas BezierSolution returns a cached holder that is recomputed
        /// only after the spline is marked dirty.
        /// </summary>
        public EvenlySpacedPointsHolder evenlySpacedPoints => new EvenlySpacedPointsHolder(BuildLengthTable());

        public void Refresh()
        {
            points.Clear();
            foreach (BezierPoint point in GetComponentsInChildren<BezierPoint>())
            {
                points.Add(point);
            }
        }

        public void NotifyChanged(DirtyFlags flags)
        {
            onSplineChanged?.Invoke(this, flags);
        }

        public Vector3 GetPoint(float normalizedT)
        {
            Refresh();
            return Evaluate(normalizedT);
        }

        private Vector3 Evaluate(float normalizedT)
        {
            if (points.Count == 0)
            {
                return transform.position;
            }
            if (points.Count == 1)
            {
                return points[0].position;
            }

            int segmentCount = SegmentCount;
            float scaled = Mathf.Clamp01(normalizedT) * segmentCount;
            int index = Math.Min((int)scaled, segmentCount - 1);
            float localT = scaled - index;
            return new Segment(points[index], points[(index + 1) % points.Count]).GetPoint(localT);
        }

        /// <summary>The nearest point of the spline to a world position, with its normalized t.</summary>
        public Vector3 FindNearestPointTo(Vector3 worldPos, out float normalizedT, float accuracy = 100f)
        {
            Refresh();
            int steps = Math.Max(8, (int)accuracy) * Math.Max(1, SegmentCount);
            float bestT = 0f;
            float bestDistance = float.MaxValue;
            for (int i = 0; i <= steps; i++)
            {
                float t = (float)i / steps;
                float distance = (Evaluate(t) - worldPos).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestT = t;
                }
            }

            float step = 1f / steps;
            for (int i = 0; i < 20; i++)
            {
                step *= 0.5f;
                float lower = Mathf.Clamp01(bestT - step);
                float upper = Mathf.Clamp01(bestT + step);
                float lowerDistance = (Evaluate(lower) - worldPos).sqrMagnitude;
                float upperDistance = (Evaluate(upper) - worldPos).sqrMagnitude;
                if (lowerDistance < bestDistance)
                {
                    bestDistance = lowerDistance;
                    bestT = lower;
                }
                if (upperDistance < bestDistance)
                {
                    bestDistance = upperDistance;
                    bestT = upper;
                }
            }

            normalizedT = bestT;
            return Evaluate(bestT);
        }

        private int SegmentCount => points.Count < 2 ? 0 : (m_loop ? points.Count : points.Count - 1);

        /// <summary>Cumulative arc length at evenly spaced t samples (index i is t = i / (n - 1)).</summary>
        private float[] BuildLengthTable()
        {
            Refresh();
            int segmentCount = SegmentCount;
            if (segmentCount == 0)
            {
                return new float[] { 0f };
            }
            int samples = segmentCount * SamplesPerSegment;
            var table = new float[samples + 1];
            Vector3 previous = Evaluate(0f);
            for (int i = 1; i <= samples; i++)
            {
                Vector3 current = Evaluate((float)i / samples);
                table[i] = table[i - 1] + Vector3.Distance(previous, current);
                previous = current;
            }
            return table;
        }

        public struct Segment
        {
            public readonly BezierPoint point1;
            public readonly BezierPoint point2;

            public Segment(BezierPoint point1, BezierPoint point2)
            {
                this.point1 = point1;
                this.point2 = point2;
            }

            public Vector3 GetPoint(float localT)
            {
                float t = Mathf.Clamp01(localT);
                float u = 1f - t;
                return u * u * u * point1.position
                    + 3f * u * u * t * point1.followingControlPointPosition
                    + 3f * u * t * t * point2.precedingControlPointPosition
                    + t * t * t * point2.position;
            }
        }
    }

    /// <summary>Maps a fraction of the spline's length to the t where that length is reached.</summary>
    public class EvenlySpacedPointsHolder
    {
        private readonly float[] lengths;

        public EvenlySpacedPointsHolder(float[] cumulativeLengths)
        {
            lengths = cumulativeLengths;
        }

        public float splineLength => lengths[lengths.Length - 1];

        public float GetNormalizedTAtPercentage(float percentage)
        {
            if (lengths.Length < 2 || splineLength <= 0f)
            {
                return Mathf.Clamp01(percentage);
            }
            float target = Mathf.Clamp01(percentage) * splineLength;
            int high = Array.BinarySearch(lengths, target);
            if (high >= 0)
            {
                return (float)high / (lengths.Length - 1);
            }
            high = ~high;
            if (high >= lengths.Length)
            {
                return 1f;
            }
            int low = high - 1;
            float span = lengths[high] - lengths[low];
            float fraction = span <= 0f ? 0f : (target - lengths[low]) / span;
            return (low + fraction) / (lengths.Length - 1);
        }
    }
}
