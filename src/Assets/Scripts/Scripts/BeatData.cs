/*
 * Attaches an integer beat id to a GameObject as a component.
 */
using UnityEngine;

public class BeatData : MonoBehaviour
{
    public int beatId;
}
