/*
 * Gold-move entry with an animation type, time and pitch.
 */
using UnityEngine;
public class GoldMove
{
    public string animationType { get; set; }
    public double time { get; set; }
    public float pitch { get; set; }
}
