// Stand-in for DOTween's chainable settings and controls (DG.Tweening.TweenSettingsExtensions, TweenExtensions):
// ease, loops, ids, delays, callbacks, Sequence building, and Kill/Complete/Pause/Play/Restart/Rewind/Goto.
// Like DOTween, every method accepts a null or killed tween and then does nothing.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        static bool Open(Tween t) => t != null && t.active;

        public static T SetAutoKill<T>(this T t) where T : Tween => t.SetAutoKill(true);
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (Open(t) && !t.isSequenced) t.autoKill = autoKillOnCompletion;
            return t;
        }
        public static T SetId<T>(this T t, object objectId) where T : Tween { if (Open(t)) t.id = objectId; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (Open(t)) t.target = target; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, Open(t) ? t.loopType : LoopType.Restart);
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!Open(t) || t.Locked) return t;
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (Open(t)) { t.easeType = ease; t.easeCurve = null; }
            return t;
        }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (Open(t)) t.easeCurve = animCurve;
            return t;
        }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (Open(t)) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (Open(t) && !t.Locked) t.delay = Math.Max(0f, delay);
            return t;
        }
        public static T SetRelative<T>(this T t) where T : Tween => t.SetRelative(true);
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            if (Open(t) && !t.Locked && t is not Sequence) t.isRelative = isRelative;
            return t;
        }
        public static T From<T>(this T t) where T : Tweener => t.From(false);
        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            if (Open(t)) t.SetFrom(isRelative);
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (Open(t)) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (Open(t)) t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (Open(t)) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (Open(t)) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (Open(t)) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (Open(t)) t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (Open(s)) s.AddTween(s.Length, t);
            return s;
        }
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (Open(s)) s.AddTween(s.LastInsert, t);
            return s;
        }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (Open(s)) s.AddTween(atPosition, t);
            return s;
        }
        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (Open(s)) s.AppendInterval(interval);
            return s;
        }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (Open(s)) s.AddCallback(s.Length, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.isSequenced) return;
            if (complete) { t.DoComplete(false); if (!t.active) return; }
            t.DoKill();
        }
        public static void Complete(this Tween t) => t.Complete(false);
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t != null && t.active && !t.isSequenced) t.DoComplete(withCallbacks);
        }
        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isSequenced) t.DoPause();
            return t;
        }
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isSequenced) t.DoPlay();
            return t;
        }
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (t == null || !t.active || t.isSequenced) return;
            if (changeDelayTo >= 0 && t is Tweener) t.delay = changeDelayTo;
            bool wasPaused = !t.isPlaying;
            t.DoRewind(includeDelay);
            if (!t.active) return;
            t.isPlaying = true;
            if (wasPaused && t.playedOnce && t.delayComplete) TweenManager.Fire(t.onPlay);
        }
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t != null && t.active && !t.isSequenced) t.DoRewind(includeDelay);
        }
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active || t.isSequenced) return;
            t.delayComplete = true;
            bool wasComplete = t.isComplete;
            if (!t.GotoPosition(Math.Max(0f, to), Tween.Mode.Goto)) { t.DoKill(); return; }
            if (!t.active) return;
            if (t.isComplete)
            {
                t.isPlaying = false;
                if (!wasComplete && t.autoKill) t.DoKill();
            }
            else if (andPlay) t.DoPlay();
            else t.DoPause();
        }

        public static bool IsActive(this Tween t) => t != null && t.active;
        public static float Duration(this Tween t, bool includeLoops = true) =>
            t == null || !t.active ? 0f : includeLoops ? (t.Infinite ? float.PositiveInfinity : (float)t.FullDuration) : t.duration;

    }
}
