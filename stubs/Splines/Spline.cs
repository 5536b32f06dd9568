// Stand-in for Unity Splines (UnityEngine.Splines): a spline through its knots, each segment a cubic Bezier curve
// (a knot without tangents gets auto-smooth, Catmull-Rom tangents), evaluated at t in [0, 1] along its length.
// Knot rotations are identity, so the up vector is world up made perpendicular to the curve.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public struct BezierKnot
    {
        /// <summary>
        /// Unity's BezierKnot also carries a Rotation, and its tangents are in that rotated local
        /// space. This stub has no rotation, so Segment adds TangentIn and TangentOut to the knot
        /// positions as world-space offsets.
        /// </summary>
        public float3 Position, TangentIn, TangentOut;
        public BezierKnot(float3 position) : this(position, default, default) { }
        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut) { Position = position; TangentIn = tangentIn; TangentOut = tangentOut; }
    }

    public class Spline
    {
        const int Steps = 32;
        readonly List<BezierKnot> knots = new List<BezierKnot>();
        public bool Closed { get; set; }
        public int Count => knots.Count;
        public BezierKnot this[int index] { get => knots[index]; set => knots[index] = value; }
        public void Add(BezierKnot knot) => knots.Add(knot);
        public void Clear() => knots.Clear();

        public float3 EvaluatePosition(float t)
        {
            if (knots.Count == 0) return new float3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            if (knots.Count == 1) return knots[0].Position;
            var (i, u) = Locate(t);
            var (p0, p1, p2, p3) = Segment(i);
            float v = 1 - u;
            return v * v * v * p0 + 3 * v * v * u * p1 + 3 * v * u * u * p2 + u * u * u * p3;
        }

        public float3 EvaluateTangent(float t)
        {
            if (knots.Count < 2) return Vector3.zero;
            var (i, u) = Locate(t);
            var (p0, p1, p2, p3) = Segment(i);
            float v = 1 - u;
            return 3 * v * v * (p1 - p0) + 6 * v * u * (p2 - p1) + 3 * u * u * (p3 - p2);
        }

        public float3 EvaluateUpVector(float t)
        {
            Vector3 forward = ((Vector3)EvaluateTangent(t)).normalized;
            Vector3 up = Vector3.up - Vector3.Dot(Vector3.up, forward) * forward;
            return up.sqrMagnitude > 1e-8f ? up.normalized : Vector3.forward;
        }

        int SegmentCount => Closed ? knots.Count : knots.Count - 1;

        (Vector3, Vector3, Vector3, Vector3) Segment(int i)
        {
            int j = (i + 1) % knots.Count;
            Vector3 a = knots[i].Position, b = knots[j].Position;
            return (a, a + Tangent(i, true), b + Tangent(j, false), b);
        }

        Vector3 Tangent(int i, bool outgoing)
        {
            var k = knots[i];
            Vector3 given = outgoing ? k.TangentOut : k.TangentIn;
            if (given != Vector3.zero || (Vector3)k.TangentIn != Vector3.zero || (Vector3)k.TangentOut != Vector3.zero) return given;
            int n = knots.Count;
            Vector3 prev = Closed || i > 0 ? knots[(i - 1 + n) % n].Position : k.Position;
            Vector3 next = Closed || i < n - 1 ? knots[(i + 1) % n].Position : k.Position;
            Vector3 smooth = (next - prev) / 6f;
            return outgoing ? smooth : -smooth;
        }

        /// <summary>The segment and its local parameter at a fraction t of the spline's length.</summary>
        (int, float) Locate(float t)
        {
            int segments = SegmentCount;
            var lengths = new float[segments * Steps + 1];
            for (int s = 0, k = 1; s < segments; s++)
            {
                var (p0, p1, p2, p3) = Segment(s);
                Vector3 last = p0;
                for (int step = 1; step <= Steps; step++, k++)
                {
                    float u = (float)step / Steps, v = 1 - u;
                    Vector3 p = v * v * v * p0 + 3 * v * v * u * p1 + 3 * v * u * u * p2 + u * u * u * p3;
                    lengths[k] = lengths[k - 1] + (p - last).magnitude;
                    last = p;
                }
            }
            float target = Mathf.Clamp01(t) * lengths[lengths.Length - 1];
            int idx = Array.BinarySearch(lengths, target);
            if (idx < 0) idx = ~idx;
            idx = Math.Clamp(idx, 1, lengths.Length - 1);
            float span = lengths[idx] - lengths[idx - 1];
            float sample = idx - 1 + (span > 0 ? (target - lengths[idx - 1]) / span : 0);
            int seg = Math.Min((int)(sample / Steps), segments - 1);
            return (seg, Mathf.Clamp01(sample / Steps - seg));
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        public Spline Spline { get; set; } = new Spline();
    }
}
