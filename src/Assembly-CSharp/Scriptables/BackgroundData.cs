/*
 * An asset made in the editor naming one background and its far, medium and close layer sprites.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BackrgoundData", menuName = "JDEXE/Customization/BackrgoundData")]
public class BackgroundData : ScriptableObject
{
    public string backgroundName;

    public Sprite backgroundFar;

    public Sprite backgroundMedium;

    public Sprite backgroundClose;
}
