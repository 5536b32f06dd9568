/*
 * Stores one clip's timing, beat sizing and motion values as public component fields; moveType
 * starts as normal.
 */
using UnityEngine;

public class ClipData : MonoBehaviour
{
    public float startTime;
    public float duration;
    public int beats;
    public float beatWidth;
    public float beatDuration;
    public string moveType = "normal";
    public float motionAverage;
    public float punchTime;
}
