// Stand-in for azixMcAze's Unity-UIGradient (global namespace): a mesh effect tinting a graphic with a two-colour
// gradient. The colours and angle are kept (scripts toggle enabled to refresh it; nothing is drawn here).
using UnityEngine;
using UnityEngine.UI;

public class UIGradient : BaseMeshEffect
{
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;
    [Range(-180f, 180f)] public float m_angle = 0f;
}
