/*
 * Button that maps its selection state to the matching ColorBlock colour and cross-fades every
 * Graphic in extraTargets to it. Unknown states use white.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiTargetButton : Button
{
    [SerializeField]
    public Graphic[] extraTargets;

    /// <summary>
    /// The base transition is not called, so only the graphics in extraTargets are coloured here.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        Color color;
        switch (state)
        {
            case SelectionState.Selected:
                color = this.colors.selectedColor;
                break;
            case SelectionState.Pressed:
                color = this.colors.pressedColor;
                break;
            case SelectionState.Normal:
                color = this.colors.normalColor;
                break;
            case SelectionState.Highlighted:
                color = this.colors.highlightedColor;
                break;
            case SelectionState.Disabled:
                color = this.colors.disabledColor;
                break;
            default:
                color = Color.white;
                break;
        }
        foreach (Graphic target in extraTargets)
        {
            // An instant transition uses zero duration. The fade ignores time scale and also
            // blends alpha.
            target.CrossFadeColor(color, instant
                ? 0f
                : this.colors.fadeDuration, true, true);
        }
    }
}
