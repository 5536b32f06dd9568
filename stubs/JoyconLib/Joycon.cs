// Stand-in for JoyconLib's Joycon (Looking-Glass JoyconLib for Unity): one Joy-Con's stick, buttons, accelerometer,
// gyroscope and rumble. The host and tests feed it with SetStick/SetAccel/SetGyro/PressButton and read LastRumble.
using System.Collections.Generic;
using UnityEngine;

public class Joycon
{
    public enum Button
    {
        DPAD_DOWN = 0,
        DPAD_RIGHT = 1,
        DPAD_LEFT = 2,
        DPAD_UP = 3,
        SL = 4,
        SR = 5,
        MINUS = 6,
        HOME = 7,
        PLUS = 8,
        CAPTURE = 9,
        STICK = 10,
        SHOULDER_1 = 11,
        SHOULDER_2 = 12
    }

    public bool isLeft;

    private readonly float[] stick = new float[2];
    private Vector3 acc = new Vector3(0f, 0f, 1f);   // at rest: gravity, 1 g
    private Vector3 gyr;
    private readonly bool[] down = new bool[13], held = new bool[13], up = new bool[13];
    private readonly List<Button> pressed = new List<Button>(), released = new List<Button>();

    internal Joycon(bool isLeft) { this.isLeft = isLeft; }

    /// <summary>The last SetRumble call (low_freq, high_freq, amp, time), or null before any.</summary>
    public (float low_freq, float high_freq, float amp, int time)? LastRumble { get; private set; }

    public float[] GetStick() => stick;
    public Vector3 GetAccel() => acc;
    public bool GetButtonDown(Button b) => down[(int)b];
    public void SetRumble(float low_freq, float high_freq, float amp, int time = 0) => LastRumble = (low_freq, high_freq, amp, time);

    public void SetStick(float x, float y) { stick[0] = x; stick[1] = y; }
    public void SetAccel(Vector3 value) => acc = value;
    public void SetGyro(Vector3 value) => gyr = value;

    /// <summary>Presses the button during the next frame (down and held then, up the frame after).</summary>
    public void PressButton(Button b) => pressed.Add(b);

    internal void BeginFrame()
    {
        foreach (var b in released) up[(int)b] = true;
        released.Clear();
        foreach (var b in pressed) down[(int)b] = held[(int)b] = true;
        pressed.Clear();
    }

    internal void EndFrame()
    {
        for (int i = 0; i < held.Length; i++)
        {
            up[i] = false;
            if (down[i]) released.Add((Button)i);
            down[i] = held[i] = false;
        }
    }
}
