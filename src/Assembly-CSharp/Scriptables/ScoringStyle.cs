/*
 * A style made in the editor that pairs a name with one prefab per scoring result, from yeah and
 * perfect down to ok.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ScoringStyle", menuName = "JDEXE/Customization/ScoringStyle")]
public class ScoringStyle : ScriptableObject
{
    public string styleName;

    public GameObject yeah;

    public GameObject perfect;

    public GameObject super;

    public GameObject good;

    public GameObject ok;

    public GameObject x;

    public GameObject goldenX;
}
