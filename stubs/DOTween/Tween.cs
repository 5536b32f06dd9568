// Stand-in for DOTween's tween types (Demigiant DOTween, DG.Tweening): Tween, Tweener, TweenerCore and Sequence,
// with delays, loops (Restart/Yoyo/Incremental), eases, From/relative values and the callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal const double Eps = 1e-6;
        internal enum Mode { Update, Goto, GotoWithCallbacks, Silent }

        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onPlay, onUpdate, onStepComplete, onComplete, onKill;
        internal TweenCallback onStart;

        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType = DOTween.defaultLoopType;
        internal Ease easeType = DOTween.defaultEaseType;
        internal AnimationCurve easeCurve;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude, easePeriod = DOTween.defaultEasePeriod;
        internal bool autoKill = DOTween.defaultAutoKill, isIndependentUpdate = DOTween.defaultTimeScaleIndependent, isRelative;
        internal bool active = true, isPlaying = true, isComplete, startupDone, playedOnce, delayComplete, isSequenced;
        internal double elapsedDelay, position;
        internal int completedLoops;

        internal bool Infinite => loops < 0;
        internal double FullDuration => Infinite ? double.PositiveInfinity : (double)duration * loops;
        internal double FullPosition => completedLoops * (double)duration + position;
        internal bool Locked => startupDone || isSequenced || !active;

        /// <summary>Prepares start values the first time the tween moves; false when its target is unusable.</summary>
        internal abstract bool Startup();
        /// <summary>Applies the state at a fraction of one loop; false when the target failed.</summary>
        internal abstract bool Apply(int loopIndex, double fraction, Mode mode);

        internal float EaseAt(double fraction)
        {
            float t = (float)Math.Clamp(fraction, 0, 1);
            if (easeCurve != null) return easeCurve.Evaluate(t);
            return EaseMath.Evaluate(easeType == Ease.Unset ? DOTween.defaultEaseType : easeType, t, easeOvershootOrAmplitude, easePeriod);
        }
        internal bool Backwards(int loopIndex) => loopType == LoopType.Yoyo && (loopIndex & 1) == 1;

        /// <summary>Moves the tween to a position counted over all its loops, applies it and raises its callbacks.</summary>
        internal bool GotoPosition(double to, Mode mode)
        {
            if (!startupDone)
            {
                startupDone = true;
                bool ok;
                try { ok = Startup(); }
                catch (Exception ex) { Debug.LogWarning("DOTween: the tween's target or field is missing, the tween was killed ➜ " + ex.Message); ok = false; }
                if (!ok) return false;
            }
            if (mode == Mode.Update && !playedOnce)
            {
                playedOnce = true;
                TweenManager.Fire(onStart);
                TweenManager.Fire(onPlay);
                if (!active) return true;
            }
            int prevLoops = completedLoops;
            bool wasComplete = isComplete;
            if (to < 0) to = 0;
            if (duration <= 0)
            {
                bool done = to > 0 || mode == Mode.Update;
                completedLoops = done ? Math.Max(1, loops) : 0;
                position = 0;
                isComplete = done;
            }
            else if (!Infinite && to >= FullDuration - Eps)
            {
                completedLoops = loops;
                position = duration;
                isComplete = true;
            }
            else
            {
                int n = (int)Math.Floor(to / duration);
                double p = to - n * (double)duration;
                if (duration - p < Eps) { n++; p = 0; }
                completedLoops = n;
                position = Math.Max(0, p);
                isComplete = false;
            }
            int loopIndex = isComplete ? completedLoops - 1 : completedLoops;
            double fraction = isComplete ? 1 : duration <= 0 ? 0 : position / duration;
            if (!Apply(loopIndex, fraction, mode)) return false;
            if (!active || mode == Mode.Silent) return true;
            TweenManager.Fire(onUpdate);
            for (int i = prevLoops; i < completedLoops && active && onStepComplete != null; i++) TweenManager.Fire(onStepComplete);
            if (active && isComplete && !wasComplete) TweenManager.Fire(onComplete);
            return true;
        }

        /// <summary>Ends the tween without callbacks (DOTween.Clear, the nested tweens of a killed Sequence).</summary>
        internal virtual void Deactivate()
        {
            active = false;
            isPlaying = false;
        }

        internal void DoKill()
        {
            if (!active) return;
            Deactivate();
            TweenManager.Fire(onKill);
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || Infinite) return;
            delayComplete = true;
            bool wasComplete = isComplete;
            if (!GotoPosition(double.MaxValue, withCallbacks ? Mode.GotoWithCallbacks : Mode.Goto)) { DoKill(); return; }
            isPlaying = false;
            if (active && !wasComplete && autoKill && !isSequenced) DoKill();
        }

        internal void DoRewind(bool includeDelay)
        {
            isPlaying = false;
            if (includeDelay) { elapsedDelay = 0; delayComplete = false; }
            if (startupDone && !GotoPosition(0, Mode.Silent)) { DoKill(); return; }
            isComplete = false;
        }

        internal void DoPlay()
        {
            if (isPlaying || isComplete) return;
            isPlaying = true;
            if (playedOnce && delayComplete) TweenManager.Fire(onPlay);
        }

        internal void DoPause() => isPlaying = false;
    }

    public abstract class Tweener : Tween
    {
        internal bool isFrom;
        /// <summary>Makes the tween start from its end value (set at once) and go to the current value.</summary>
        internal abstract void SetFrom(bool relative);
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public Tween tween;
            public TweenCallback callback;
            public double start;
            public double End => tween == null ? start : start + tween.FullDuration;
        }

        readonly List<Item> items = new List<Item>();
        double lastInsert, applied;
        int appliedLoop;
        bool fresh = true;

        internal Sequence() { easeType = Ease.Linear; }

        internal override bool Startup() => true;

        bool CanAdd()
        {
            if (!active) return false;
            if (startupDone) { Debug.LogWarning("DOTween: a Sequence can't be changed once it has started"); return false; }
            return true;
        }

        internal void AddTween(double at, Tween t)
        {
            if (!CanAdd() || t == null) return;
            if (!t.active || t.isSequenced) { Debug.LogWarning("DOTween: this tween is inactive or already nested and can't be added to a Sequence"); return; }
            if (t.Infinite) t.loops = 1;
            t.isSequenced = true;
            t.isPlaying = false;
            t.autoKill = false;
            var item = new Item { tween = t, start = Math.Max(0, at) + t.delay };
            t.delay = 0;
            t.delayComplete = true;
            int i = items.Count;
            while (i > 0 && items[i - 1].start > item.start) i--;
            items.Insert(i, item);
            lastInsert = Math.Max(0, at);
            duration = (float)Math.Max(duration, item.End);
        }

        internal void AddCallback(double at, TweenCallback callback)
        {
            if (!CanAdd() || callback == null) return;
            var item = new Item { callback = callback, start = Math.Max(0, at) };
            int i = items.Count;
            while (i > 0 && items[i - 1].start > item.start) i--;
            items.Insert(i, item);
            lastInsert = item.start;
            duration = (float)Math.Max(duration, item.start);
        }

        internal void Shift(double by)
        {
            if (!CanAdd()) return;
            foreach (var it in items) it.start += by;
            duration += (float)by;
        }

        internal void AppendInterval(float interval)
        {
            if (!CanAdd()) return;
            lastInsert = duration;
            duration += Math.Max(0, interval);
        }

        internal double LastInsert => lastInsert;
        internal double Length => duration;

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (var it in items) it.tween?.Deactivate();
        }

        double Inner(int loopIndex, double fraction) => EaseAt(Backwards(loopIndex) ? 1 - fraction : fraction) * (double)duration;

        internal override bool Apply(int loopIndex, double fraction, Mode mode)
        {
            bool calls = mode == Mode.Update || mode == Mode.GotoWithCallbacks;
            if (loopIndex < appliedLoop) { appliedLoop = loopIndex; fresh = false; }
            // Loops passed since the last step: finish each one, then start the next as its loop type says.
            int skip = Math.Max(0, loopIndex - appliedLoop - 2);
            appliedLoop += skip;
            while (appliedLoop < loopIndex && active)
            {
                Move(Backwards(appliedLoop) ? 0 : duration, mode, calls && skip == 0);
                appliedLoop++;
                if (loopType != LoopType.Yoyo) Move(0, Mode.Silent, false);
                fresh = !Backwards(appliedLoop);
            }
            if (!active) return true;
            Move(Inner(loopIndex, fraction), mode, calls);
            return active;
        }

        void Move(double to, Mode mode, bool callbacks)
        {
            double from = applied;
            applied = to;
            var nestedMode = mode == Mode.GotoWithCallbacks ? Mode.Goto : mode;
            if (to >= from)
            {
                bool inclusive = fresh;
                fresh = false;
                foreach (var it in items)
                {
                    if (!active) return;
                    if (it.callback != null)
                    {
                        if (callbacks && (it.start > from || (inclusive && it.start >= from)) && it.start <= to) TweenManager.Fire(it.callback);
                    }
                    else if (it.start <= to && it.End >= from) Nested(it, to, nestedMode, true);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && active; i--)
                {
                    var it = items[i];
                    if (it.tween != null && it.start <= from && it.End >= to) Nested(it, to, nestedMode, false);
                }
                if (to <= 0) fresh = true;
            }
        }

        void Nested(Item it, double to, Mode mode, bool forward)
        {
            var t = it.tween;
            if (!t.active) return;
            // A zero-length tween is done once the Sequence reaches it going forward, undone going back.
            double local = t.FullDuration <= 0 ? (forward ? 1 : 0) : Math.Clamp(to - it.start, 0, t.FullDuration);
            if (!TweenManager.TargetGone(t) && t.GotoPosition(local, mode)) return;
            // As DOTween's safe mode: a failed nested tween is dropped; a Sequence left with nothing to do is killed.
            t.Deactivate();
            if (items.TrueForAll(x => x.tween != null && !x.tween.active)) Deactivate();
        }
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        public T2 startValue, endValue, changeValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal T1 startRaw;
        internal Plugins.TweenPlugin<T1, T2, TPlugOptions> plugin;

        internal override bool Startup()
        {
            if (isFrom) return true;
            startRaw = getter();
            startValue = plugin.ToValue(this, startRaw);
            if (isRelative) endValue = plugin.Add(startValue, endValue);
            changeValue = plugin.Change(this);
            return true;
        }

        internal override void SetFrom(bool relative)
        {
            if (Locked) return;
            isFrom = true;
            startupDone = true;
            try
            {
                startRaw = getter();
                T2 current = plugin.ToValue(this, startRaw);
                startValue = relative || isRelative ? plugin.Add(current, endValue) : endValue;
                endValue = current;
                changeValue = plugin.Change(this);
                setter(plugin.Evaluate(this, 0f));
            }
            catch (Exception) { Deactivate(); }
        }

        internal override bool Apply(int loopIndex, double fraction, Mode mode)
        {
            float amount = EaseAt(Backwards(loopIndex) ? 1 - fraction : fraction);
            if (loopType == LoopType.Incremental) amount += loopIndex;
            try { setter(plugin.Evaluate(this, amount)); }
            catch (Exception ex)
            {
                Debug.LogWarning("DOTween: the tween's target or field is missing, the tween was killed ➜ " + ex.Message);
                return false;
            }
            return true;
        }
    }
}
