/*
 * One move entry with beat time, duration and movement type.
 */
using UnityEngine;
public class Movement
{
    public double beatTime { get; set; }
    public double duration { get; set; }
    public string movementType { get; set; }
}
