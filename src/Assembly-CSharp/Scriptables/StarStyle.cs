/*
 * A star style made in the editor. It holds a name, prefabs for the empty slot and each star tier
 * up to ultrastar, and eight audio clips from star1 to star8.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StarStyle", menuName = "JDEXE/Customization/StarStyle")]
public class StarStyle : ScriptableObject
{
    public string styleName;

    public GameObject empty;

    public GameObject star;

    public GameObject superstar;

    public GameObject megastar;

    public GameObject ultrastar;

    public AudioClip star1;

    public AudioClip star2;

    public AudioClip star3;

    public AudioClip star4;

    public AudioClip star5;

    public AudioClip star6;

    public AudioClip star7;

    public AudioClip star8;
}
