/*
 * An editor-made colour theme: a name, bright and dark ends for a main and a secondary gradient,
 * and general and contrast colours.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ColorData", menuName = "JDEXE/Customization/ColorData")]
public class ColorData : ScriptableObject
{
    public string colorName;

    public Color gadientMainBright;

    public Color gadientMainDark;

    public Color gadientSecondaryBright;

    public Color gadientSecondaryDark;

    public Color general;

    public Color contrast;
}
