// Stand-in for DOTween's UI module and TextMeshPro shortcuts (DG.Tweening.DOTweenModuleUI, ShortcutExtensionsTMPText):
// fades and colours of images, canvas groups and TMP texts, image fill, and RectTransform anchors and sizes.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        internal static TweenerCore<Color, Color, ColorOptions> ColorTween(Object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, bool alphaOnly)
        {
            var t = TweenManager.Tweener(getter, setter, endValue, duration, ColorPlugin.Instance);
            t.plugOptions.alphaOnly = alphaOnly;
            t.target = target;
            return t;
        }

        static TweenerCore<float, float, FloatOptions> Float(Object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = TweenManager.Tweener(getter, setter, endValue, duration, FloatPlugin.Instance);
            t.target = target;
            return t;
        }

        static TweenerCore<Vector2, Vector2, VectorOptions> Vector(RectTransform target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, AxisConstraint axis, bool snapping)
        {
            var t = TweenManager.Tweener(getter, setter, endValue, duration, Vector2Plugin.Instance);
            t.plugOptions.axisConstraint = axis;
            t.plugOptions.snapping = snapping;
            t.target = target;
            return t;
        }

        // ----- CanvasGroup -----
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            Float(target, () => target.alpha, x => target.alpha = x, endValue, duration);

        // ----- Image -----
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration) =>
            ColorTween(target, () => target.color, x => target.color = x, endValue, duration, false);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration) =>
            ColorTween(target, () => target.color, x => target.color = x, new Color(0, 0, 0, endValue), duration, true);
        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration) =>
            Float(target, () => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration);

        // ----- RectTransform -----
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, AxisConstraint.None, snapping);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(endValue, 0), duration, AxisConstraint.X, snapping);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(0, endValue), duration, AxisConstraint.Y, snapping);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, AxisConstraint.None, snapping);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration) =>
            DOTweenModuleUI.ColorTween(target, () => target.color, x => target.color = x, endValue, duration, false);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMP_Text target, float endValue, float duration) =>
            DOTweenModuleUI.ColorTween(target, () => target.color, x => target.color = x, new Color(0, 0, 0, endValue), duration, true);
    }
}
