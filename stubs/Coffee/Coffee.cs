// Stand-in for the Coffee UI plug-ins (mob-sakai): UIEffects' UIEffect, UISoftMask's SoftMask, and the
// Coffee.UIExtensions namespace (UIParticle). They change how graphics are drawn; here they keep their settings.
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIEffects
{
    /// <summary>A mesh/material effect on a graphic; keeps the colour its transition tints with.</summary>
    public class UIEffect : BaseMeshEffect
    {
        [SerializeField] Color m_TransitionColor = new Color(0f, 0.5f, 1f, 1f);
        public Color transitionColor { get => m_TransitionColor; set => m_TransitionColor = value; }
    }
}

namespace Coffee.UISoftMask
{
    /// <summary>A mask with soft edges; keeps its alpha (how strongly the masked content shows).</summary>
    public class SoftMask : Mask
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }
}

namespace Coffee.UIExtensions
{
    /// <summary>Renders particle systems inside the UI; nothing is rendered here.</summary>
    public class UIParticle : MaskableGraphic { }
}
