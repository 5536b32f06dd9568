// Stand-in for DOTween's plug-ins and options (DG.Tweening.Plugins.Options) and its ease equations: how each value
// type is read, offset and interpolated (floats, ints, vectors, colours, rotations, shakes).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { }
    public struct NoOptions : IPlugOptions { }
    public struct FloatOptions : IPlugOptions { public bool snapping; }
    public struct VectorOptions : IPlugOptions { public AxisConstraint axisConstraint; public bool snapping; }
    public struct ColorOptions : IPlugOptions { public bool alphaOnly; }
    public struct QuaternionOptions : IPlugOptions { public RotateMode rotateMode; }
    public struct Vector3ArrayOptions : IPlugOptions { public bool snapping; }
}

namespace DG.Tweening.Plugins
{
    /// <summary>How one kind of value is read from the target, offset and evaluated at an eased amount.</summary>
    internal abstract class TweenPlugin<T1, T2, TOpt> where TOpt : struct, IPlugOptions
    {
        internal abstract T2 ToValue(TweenerCore<T1, T2, TOpt> t, T1 value);
        internal abstract T2 Add(T2 a, T2 b);
        internal abstract T2 Change(TweenerCore<T1, T2, TOpt> t);
        /// <summary>The value at start + change * amount (amount is the eased fraction plus any incremental loops).</summary>
        internal abstract T1 Evaluate(TweenerCore<T1, T2, TOpt> t, float amount);
    }

    internal sealed class FloatPlugin : TweenPlugin<float, float, FloatOptions>
    {
        internal static readonly FloatPlugin Instance = new FloatPlugin();
        internal override float ToValue(TweenerCore<float, float, FloatOptions> t, float v) => v;
        internal override float Add(float a, float b) => a + b;
        internal override float Change(TweenerCore<float, float, FloatOptions> t) => t.endValue - t.startValue;
        internal override float Evaluate(TweenerCore<float, float, FloatOptions> t, float amount)
        {
            float v = t.startValue + t.changeValue * amount;
            return t.plugOptions.snapping ? MathF.Round(v) : v;
        }
    }

    internal sealed class IntPlugin : TweenPlugin<int, int, NoOptions>
    {
        internal static readonly IntPlugin Instance = new IntPlugin();
        internal override int ToValue(TweenerCore<int, int, NoOptions> t, int v) => v;
        internal override int Add(int a, int b) => a + b;
        internal override int Change(TweenerCore<int, int, NoOptions> t) => t.endValue - t.startValue;
        internal override int Evaluate(TweenerCore<int, int, NoOptions> t, float amount) => (int)Math.Round(t.startValue + t.changeValue * (double)amount);
    }

    internal sealed class Vector2Plugin : TweenPlugin<Vector2, Vector2, VectorOptions>
    {
        internal static readonly Vector2Plugin Instance = new Vector2Plugin();
        internal override Vector2 ToValue(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 v) => v;
        internal override Vector2 Add(Vector2 a, Vector2 b) => a + b;
        internal override Vector2 Change(TweenerCore<Vector2, Vector2, VectorOptions> t) => t.endValue - t.startValue;
        internal override Vector2 Evaluate(TweenerCore<Vector2, Vector2, VectorOptions> t, float amount)
        {
            var v = t.startValue + t.changeValue * amount;
            var axis = t.plugOptions.axisConstraint;
            if (axis != AxisConstraint.None)
            {
                var cur = t.getter();
                if (axis != AxisConstraint.X) v.x = cur.x;
                if (axis != AxisConstraint.Y) v.y = cur.y;
            }
            if (t.plugOptions.snapping) { v.x = MathF.Round(v.x); v.y = MathF.Round(v.y); }
            return v;
        }
    }

    internal sealed class Vector3Plugin : TweenPlugin<Vector3, Vector3, VectorOptions>
    {
        internal static readonly Vector3Plugin Instance = new Vector3Plugin();
        internal override Vector3 ToValue(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 v) => v;
        internal override Vector3 Add(Vector3 a, Vector3 b) => a + b;
        internal override Vector3 Change(TweenerCore<Vector3, Vector3, VectorOptions> t) => t.endValue - t.startValue;
        internal override Vector3 Evaluate(TweenerCore<Vector3, Vector3, VectorOptions> t, float amount)
        {
            var v = t.startValue + t.changeValue * amount;
            var axis = t.plugOptions.axisConstraint;
            if (axis != AxisConstraint.None)
            {
                var cur = t.getter();
                if (axis != AxisConstraint.X) v.x = cur.x;
                if (axis != AxisConstraint.Y) v.y = cur.y;
                if (axis != AxisConstraint.Z) v.z = cur.z;
            }
            if (t.plugOptions.snapping) { v.x = MathF.Round(v.x); v.y = MathF.Round(v.y); v.z = MathF.Round(v.z); }
            return v;
        }
    }

    internal sealed class ColorPlugin : TweenPlugin<Color, Color, ColorOptions>
    {
        internal static readonly ColorPlugin Instance = new ColorPlugin();
        internal override Color ToValue(TweenerCore<Color, Color, ColorOptions> t, Color v) => v;
        internal override Color Add(Color a, Color b) => a + b;
        internal override Color Change(TweenerCore<Color, Color, ColorOptions> t) => t.endValue - t.startValue;
        internal override Color Evaluate(TweenerCore<Color, Color, ColorOptions> t, float amount)
        {
            if (!t.plugOptions.alphaOnly) return t.startValue + t.changeValue * amount;
            var c = t.getter();
            c.a = t.startValue.a + t.changeValue.a * amount;
            return c;
        }
    }

    /// <summary>Rotations given as euler angles (DORotate): the shortest way, beyond 360, or added on an axis.</summary>
    internal sealed class EulerPlugin : TweenPlugin<Quaternion, Vector3, QuaternionOptions>
    {
        internal static readonly EulerPlugin Instance = new EulerPlugin();
        internal override Vector3 ToValue(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Quaternion v) => v.eulerAngles;
        internal override Vector3 Add(Vector3 a, Vector3 b) => a + b;
        internal override Vector3 Change(TweenerCore<Quaternion, Vector3, QuaternionOptions> t)
        {
            var mode = t.plugOptions.rotateMode;
            if (mode == RotateMode.LocalAxisAdd || mode == RotateMode.WorldAxisAdd) return t.isRelative ? t.endValue - t.startValue : t.endValue;
            var c = t.endValue - t.startValue;
            if (mode == RotateMode.Fast && !t.isRelative) { c.x = Shortest(c.x); c.y = Shortest(c.y); c.z = Shortest(c.z); }
            return c;
        }
        static float Shortest(float d)
        {
            d %= 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }
        internal override Quaternion Evaluate(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float amount)
        {
            switch (t.plugOptions.rotateMode)
            {
                case RotateMode.LocalAxisAdd: return t.startRaw * Quaternion.Euler(t.changeValue * amount);
                case RotateMode.WorldAxisAdd: return Quaternion.Euler(t.changeValue * amount) * t.startRaw;
                default: return Quaternion.Euler(t.startValue + t.changeValue * amount);
            }
        }
    }

    /// <summary>Rotations given as quaternions (DOLocalRotateQuaternion).</summary>
    internal sealed class QuaternionPlugin : TweenPlugin<Quaternion, Quaternion, NoOptions>
    {
        internal static readonly QuaternionPlugin Instance = new QuaternionPlugin();
        internal override Quaternion ToValue(TweenerCore<Quaternion, Quaternion, NoOptions> t, Quaternion v) => v;
        internal override Quaternion Add(Quaternion a, Quaternion b) => a * b;
        internal override Quaternion Change(TweenerCore<Quaternion, Quaternion, NoOptions> t) => t.endValue;
        internal override Quaternion Evaluate(TweenerCore<Quaternion, Quaternion, NoOptions> t, float amount) =>
            amount >= 1f ? t.endValue : amount <= 0f ? t.startValue : Quaternion.Slerp(t.startValue, t.endValue, amount);
    }

    /// <summary>Shakes: the values are offsets from the start visited one after another, the last one being zero.</summary>
    internal sealed class ShakePlugin : TweenPlugin<Vector3, Vector3[], Vector3ArrayOptions>
    {
        internal static readonly ShakePlugin Instance = new ShakePlugin();
        internal override Vector3[] ToValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, Vector3 v) => new[] { v };
        internal override Vector3[] Add(Vector3[] a, Vector3[] b) => b;
        internal override Vector3[] Change(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t) => t.endValue;
        internal override Vector3 Evaluate(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float amount)
        {
            var origin = t.startValue[0];
            var points = t.changeValue;
            // Every offset gets an equal share of the time here; with 4 points, each spans a
            // quarter of the tween. DOTween's Shake instead gives later points longer durations in
            // proportion to their index.
            float seg = Mathf.Clamp01(amount) * points.Length;
            int i = Math.Min((int)seg, points.Length - 1);
            var from = i == 0 ? Vector3.zero : points[i - 1];
            var v = origin + Vector3.LerpUnclamped(from, points[i], seg - i);
            if (amount >= 1f) v = origin + points[points.Length - 1];
            if (t.plugOptions.snapping) { v.x = MathF.Round(v.x); v.y = MathF.Round(v.y); v.z = MathF.Round(v.z); }
            return v;
        }

        /// <summary>Offsets for a shake: vibrato points a second, random directions within the randomness angle.</summary>
        internal static Vector3[] Offsets(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut, ShakeRandomnessMode mode)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[n];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < n - 1; i++)
            {
                float k = fadeOut ? 1f - (float)i / (n - 1) : 1f;
                float spread = mode == ShakeRandomnessMode.Harmonic ? randomness * 0.25f : randomness;
                angle = angle - 180f + UnityEngine.Random.Range(-spread, spread);
                var dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-spread, spread), Vector3.up) * Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.right;
                float len = mode == ShakeRandomnessMode.Harmonic ? k : k * UnityEngine.Random.Range(0.5f, 1f);
                points[i] = Vector3.Scale(dir, strength) * len;
            }
            points[n - 1] = Vector3.zero;
            return points;
        }
    }
}

namespace DG.Tweening
{
    /// <summary>The ease equations (time as a 0..1 fraction; overshoot for Back, amplitude and period for Elastic).</summary>
    internal static class EaseMath
    {
        const float HalfPi = MathF.PI / 2f, TwoPi = MathF.PI * 2f;

        internal static float Evaluate(Ease ease, float t, float overshoot, float period)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * HalfPi);
                case Ease.OutSine: return MathF.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f) : 1f - 0.5f * MathF.Pow(2f, -20f * t + 10f);
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - t * t);
                case Ease.OutCirc: { float u = t - 1f; return MathF.Sqrt(1f - u * u); }
                case Ease.InOutCirc:
                    return t < 0.5f ? 0.5f * (1f - MathF.Sqrt(1f - 4f * t * t)) : 0.5f * (MathF.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.InOutBack:
                {
                    float s = overshoot * 1.525f, u = t * 2f;
                    if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
                    u -= 2f;
                    return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                }
                case Ease.InElastic: return InElastic(t, overshoot, period <= 0 ? 0.3f : period);
                case Ease.OutElastic: return OutElastic(t, overshoot, period <= 0 ? 0.3f : period);
                case Ease.InOutElastic:
                {
                    float p = period <= 0 ? 0.45f : period;
                    return t < 0.5f ? 0.5f * InElastic(2f * t, overshoot, p) : 0.5f * OutElastic(2f * t - 1f, overshoot, p) + 0.5f;
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * OutBounce(2f * t - 1f) + 0.5f;
                // Eases not matched above fall back to the OutQuad curve, which is also DOTween's
                // own fallback. DOTween also gives the Flash eases their own curves, and this
                // switch has no case for them.
                default: return -t * (t - 2f);
            }
        }

        static float ElasticShift(ref float a, float p) { if (a < 1f) { a = 1f; return p / 4f; } return p / TwoPi * MathF.Asin(1f / a); }

        static float InElastic(float t, float a, float p)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s = ElasticShift(ref a, p);
            t -= 1f;
            return -(a * MathF.Pow(2f, 10f * t) * MathF.Sin((t - s) * TwoPi / p));
        }

        static float OutElastic(float t, float a, float p)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s = ElasticShift(ref a, p);
            return a * MathF.Pow(2f, -10f * t) * MathF.Sin((t - s) * TwoPi / p) + 1f;
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
