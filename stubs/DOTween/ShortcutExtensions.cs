// Stand-in for DOTween's engine shortcuts (DG.Tweening.ShortcutExtensions): Transform moves, scales, rotations and
// shakes, Material colours, and DOKill on a target. Each tween has its object as target, so a destroyed target stops it.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static TweenerCore<Vector3, Vector3, VectorOptions> Vector(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, AxisConstraint axis, bool snapping)
        {
            var t = TweenManager.Tweener(getter, setter, endValue, duration, Vector3Plugin.Instance);
            t.plugOptions.axisConstraint = axis;
            t.plugOptions.snapping = snapping;
            t.target = target;
            return t;
        }

        // ----- Transform -----
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.position, x => target.position = x, endValue, duration, AxisConstraint.None, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, AxisConstraint.None, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0, 0), duration, AxisConstraint.X, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0, endValue, 0), duration, AxisConstraint.Y, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localScale, x => target.localScale = x, endValue, duration, AxisConstraint.None, false);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            Vector(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration, AxisConstraint.None, false);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) =>
            Vector(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, 0, 0), duration, AxisConstraint.X, false);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = TweenManager.Tweener(() => target.rotation, x => target.rotation = x, endValue, duration, EulerPlugin.Instance);
            t.plugOptions.rotateMode = mode;
            t.target = target;
            return t;
        }
        public static TweenerCore<Quaternion, Quaternion, NoOptions> DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            var t = TweenManager.Tweener(() => target.localRotation, x => target.localRotation = x, endValue, duration, QuaternionPlugin.Instance);
            t.target = target;
            return t;
        }

        /// <summary>Shakes the local position around where it is when the tween starts, ending back there.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            var offsets = ShakePlugin.Offsets(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut, randomnessMode);
            var t = TweenManager.Tweener(() => target.localPosition, x => target.localPosition = x, offsets, duration, ShakePlugin.Instance);
            t.plugOptions.snapping = snapping;
            t.easeType = Ease.Linear;
            t.target = target;
            return t;
        }

        // ----- Material -----
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration)
        {
            var t = TweenManager.Tweener(() => target.color, x => target.color = x, endValue, duration, ColorPlugin.Instance);
            t.target = target;
            return t;
        }
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration)
        {
            var t = TweenManager.Tweener(() => target.color, x => target.color = x, new Color(0, 0, 0, endValue), duration, ColorPlugin.Instance);
            t.plugOptions.alphaOnly = true;
            t.target = target;
            return t;
        }

        // ----- any target -----
        /// <summary>Kills the tweens that have this component as target (completing them first if asked); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
