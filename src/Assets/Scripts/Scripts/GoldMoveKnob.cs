using UnityEngine;

/// <summary>
/// Gold Move Knob Input
/// </summary>
public class GoldMoveKnob
{
    /// <summary>
    /// Type is free text; nothing here limits which strings it may hold.
    /// </summary>
    public float Value { get; set; }
    public float Time { get; set; }
    public float Pitch { get; set; }
    public string Type { get; set; }

	/// <summary>
	/// Constructor
	/// </summary>
	public GoldMoveKnob() 
	{
        
    }
}
