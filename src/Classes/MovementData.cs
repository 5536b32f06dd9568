/*
 * Holds a motion average together with punch and movement times.
 */
using UnityEngine;
public class MovementData
{
    public float motionAverage { get; set; }
    public double punchTime { get; set; }
    public double movementTime { get; set; }
}
