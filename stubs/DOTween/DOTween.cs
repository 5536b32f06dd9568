// Stand-in for DOTween's entry points (Demigiant DOTween, DG.Tweening): the DOTween static class, the enums and
// delegates, and the tween manager that advances every playing tween once a frame on EngineLoop.OnFrame.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }
    public enum ShakeRandomnessMode { Full, Harmonic }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public class DOTween
    {
        /// <summary>Global time scale applied to every tween.</summary>
        public static float timeScale = 1f;
        public static bool useSafeMode = true;
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        public static bool defaultAutoKill = true;
        public static bool defaultTimeScaleIndependent = false;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0f;
        public static LoopType defaultLoopType = LoopType.Restart;
        static readonly Settings settings = new Settings();
        sealed class Settings : IDOTweenInit
        {
            /// <summary>
            /// The capacities are ignored here and the settings object simply returns itself,
            /// whereas DOTween's SetCapacity sets how many tweeners and sequences it prepares room
            /// for.
            /// </summary>
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) => this;
        }

        /// <summary>
        /// In this stub recycleAllByDefault is ignored, while DOTween uses it to set whether new
        /// tweens are recycled by default.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            TweenManager.EnsureHooked();
            return settings;
        }

        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenManager.Tweener(getter, setter, endValue, duration, Plugins.FloatPlugin.Instance);
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            TweenManager.Tweener(getter, setter, endValue, duration, Plugins.IntPlugin.Instance);
        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            TweenManager.Tweener(getter, setter, endValue, duration, Plugins.Vector2Plugin.Instance);
        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            TweenManager.Tweener(getter, setter, endValue, duration, Plugins.Vector3Plugin.Instance);
        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            TweenManager.Tweener(getter, setter, endValue, duration, Plugins.ColorPlugin.Instance);

        /// <summary>Kills the tweens whose id or target is the given object; returns how many were killed.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            return TweenManager.Each(t => TweenManager.Same(t.id, targetOrId) || TweenManager.Same(t.target, targetOrId), t => t.Kill(complete));
        }
        /// <summary>Kills every tween without callbacks (tests start from a clean state with this).</summary>
        public static void Clear(bool destroy = false) => TweenManager.Clear();
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>Keeps the live tweens and moves them each frame with the engine's time.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void EnsureHooked()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.OnFrame += Update;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            EnsureHooked();
            tweens.Add(t);
            return t;
        }

        internal static TweenerCore<T1, T2, TOpt> Tweener<T1, T2, TOpt>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Plugins.TweenPlugin<T1, T2, TOpt> plugin)
            where TOpt : struct, IPlugOptions
        {
            var t = new TweenerCore<T1, T2, TOpt> { getter = getter, setter = setter, endValue = endValue, plugin = plugin };
            t.duration = Math.Max(0f, duration);
            return Add(t);
        }

        internal static IEnumerable<Tween> Live() => tweens.Where(t => t.active && !t.isSequenced);

        internal static int Each(Func<Tween, bool> match, Action<Tween> action)
        {
            int n = 0;
            foreach (var t in Live().ToList())
                if (t.active && match(t)) { action(t); n++; }
            return n;
        }

        internal static bool Same(object a, object b)
        {
            if (a == null || b == null) return false;
            return a is UnityEngine.Object ? ReferenceEquals(a, b) : a.Equals(b);
        }

        internal static void Clear()
        {
            foreach (var t in tweens) t.Deactivate();
            tweens.Clear();
        }

        internal static bool TargetGone(Tween t) => t.target is UnityEngine.Object o && !o;

        static void Update()
        {
            float dt = Time.deltaTime, udt = Time.unscaledDeltaTime;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.isSequenced) continue;
                if (TargetGone(t)) { t.DoKill(); continue; }
                if (!t.isPlaying) continue;
                double d = (t.isIndependentUpdate ? udt : dt) * t.timeScale * DOTween.timeScale;
                if (!t.delayComplete)
                {
                    t.elapsedDelay += d;
                    if (t.elapsedDelay < t.delay - Tween.Eps) continue;
                    d = Math.Max(0, t.elapsedDelay - t.delay);
                    t.delayComplete = true;
                }
                if (!t.GotoPosition(t.FullPosition + d, Tween.Mode.Update)) { t.DoKill(); continue; }
                if (t.active && t.isComplete)
                {
                    t.isPlaying = false;
                    if (t.autoKill) t.Kill();
                }
            }
            tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        /// <summary>Calls a tween callback the way DOTween's safe mode does: an error is reported and the tween goes on.</summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception ex)
            {
                EngineLoop.Exceptions.Add(ex);
                Debug.LogWarning("An error inside a tween callback was taken care of ➜ " + ex);
            }
        }
    }
}
