// Stand-in for DOTween's audio module (DG.Tweening.DOTweenModuleAudio): fading an AudioSource's volume.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
        {
            var t = TweenManager.Tweener(() => target.volume, x => target.volume = x, Mathf.Clamp01(endValue), duration, FloatPlugin.Instance);
            t.target = target;
            return t;
        }
    }
}
