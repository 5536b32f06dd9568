// Stand-in for uGUI's graphics and layout (com.unity.ugui, UnityEngine.UI): Graphic, MaskableGraphic, Image, RawImage,
// the layout groups, LayoutElement, LayoutRebuilder, CanvasScaler and GraphicRaycaster. Nothing is drawn and no layout
// is computed; the state (colour, sprite, fill, layout settings) is kept in fields so Instantiate copies it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] Coroutine m_Fade;
        static Material s_DefaultUI;

        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Texture mainTexture => Texture2D.whiteTexture;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        /// <summary>
        /// The sibling index among the parent's children stands in for depth here, while uGUI
        /// returns the canvas renderer's absolute depth, which is its draw order across the whole
        /// canvas.
        /// </summary>
        public int depth => transform.GetSiblingIndex();

        /// <summary>
        /// These dirty calls do nothing in this stub, while uGUI registers the graphic with
        /// CanvasUpdateRegistry so its layout or mesh is rebuilt before the canvas draws.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetNativeSize() { }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        /// <summary>Fades the canvas renderer's colour (multiplied with color when drawn) over the duration.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var cr = canvasRenderer;
            if (cr == null || (!useRGB && !useAlpha)) return;
            Color from = cr.GetColor();
            if (from.Equals(targetColor)) { StopFade(); return; }
            Color to = targetColor;
            if (!useRGB) to = new Color(from.r, from.g, from.b, targetColor.a);
            if (!useAlpha) to = new Color(targetColor.r, targetColor.g, targetColor.b, from.a);
            StopFade();
            if (duration <= 0f || !isActiveAndEnabled) { cr.SetColor(to); return; }
            m_Fade = StartCoroutine(Fade(cr, from, to, duration, ignoreTimeScale));
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);

        void StopFade() { if (m_Fade != null) { StopCoroutine(m_Fade); m_Fade = null; } }
        IEnumerator Fade(CanvasRenderer cr, Color from, Color to, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                cr.SetColor(Color.Lerp(from, to, Mathf.Clamp01(elapsed / duration)));
                if (elapsed < duration) yield return null;
            }
            m_Fade = null;
        }

        /// <summary>False when a CanvasGroup above the object stops raycasts.</summary>
        internal static bool RaycastAllowed(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }


    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] float m_PixelsPerUnitMultiplier = 1f;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
        /// <summary>The sprite shown: the override if set, else sprite.</summary>
        public Sprite overrideSprite { get => activeSprite; set => m_OverrideSprite = value; }
        Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        /// <summary>
        /// This divides by a fixed 100, while uGUI divides by the canvas's referencePixelsPerUnit,
        /// which is 100 only by default. For example, a 200 ppu sprite on a canvas set to 50 gives
        /// 4 in uGUI but 2 here.
        /// </summary>
        public float pixelsPerUnit => activeSprite != null ? activeSprite.pixelsPerUnit / 100f * m_PixelsPerUnitMultiplier : m_PixelsPerUnitMultiplier;
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : (m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : base.mainTexture);

        /// <summary>Sizes the rect to the sprite's pixel size, as Unity does.</summary>
        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null || rectTransform == null) return;
            float ppu = pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(s.rect.width / ppu, s.rect.height / ppu);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public override Texture mainTexture => m_Texture != null ? m_Texture : (m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : base.mainTexture);
        public override void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
        }
    }

    /// <summary>Base of the effects that modify a graphic's mesh (gradients, outlines): kept as settings only.</summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public Graphic graphic => GetComponent<Graphic>();
    }

    /// <summary>
    /// This Mask holds no settings and clips nothing, while uGUI's Mask also has showMaskGraphic
    /// and uses the stencil buffer to clip its children to its graphic.
    /// </summary>
    public class Mask : UIBehaviour
    {
        public Graphic graphic => GetComponent<Graphic>();
        public RectTransform rectTransform => transform as RectTransform;
    }

    // ----- layout (settings kept; positions are not computed) -----

    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] Vector2 m_Spacing = Vector2.zero;
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] float m_PreferredWidth = -1;
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    /// <summary>Layout is not computed here (no renderer), so rebuilding does nothing.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class CanvasScaler : UIBehaviour
    {

        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }

    /// <summary>The canvas's raycaster: reports the graphics under the pointer that belong to its canvas.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                var c = GetComponent<Canvas>();
                // A world-space canvas with no worldCamera gives null here, while uGUI falls back
                // to Camera.main.
                return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null) ? null : c.worldCamera;
            }
        }
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var own = GetComponent<Canvas>();
            foreach (var hit in PointerInput.RaycastHits())
                if (hit.gameObject.GetComponentInParent<Canvas>() == own) resultAppendList.Add(hit);
        }
    }
}

namespace UnityEngine
{

    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }
        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
    }
}
