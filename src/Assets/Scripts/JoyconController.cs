/*
 * Turns one Joycon's stick and two direction-pad buttons into menu input. Each is sent to
 * MenuEvents.current as a named event ("right", "left", "a", "b") together with the controller's
 * index. OnEnable takes the shared list from JoyconManager and destroys the object when no
 * controller sits at jc_ind, checking the index as it stands at that moment.
 */
using CandyCoded.HapticFeedback;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;


public class JoyconController : MonoBehaviour
{
    private List<Joycon> joycons;
    //Values made available via Unity
    public float[] stick;

    public int jc_ind;

    /// <summary>
    /// Latch that makes a held stick send only one left/right event. It is set past ±0.5 and
    /// cleared only once the axis returns inside ±0.2, so small wobble around the trigger point
    /// cannot fire repeats.
    /// </summary>
    private bool stickMoved;

    private void OnEnable()
    {
        joycons = JoyconManager.Instance.j;
        if (joycons.Count < jc_ind + 1)
        {
            Destroy(gameObject);
        }
    }

    public void SetJoyconNumber(int number)
    {
        jc_ind = number;
    }

    // Update is called once per frame
    void Update()
    {
        if (joycons.Count > 0)
        {
            Joycon j = joycons[jc_ind];
            if (!stickMoved)
            {
                if (j.GetStick()[0] > 0.5f)
                {
                    MenuEvents.current.JoyconButtonPressed(jc_ind, "right");
                    stickMoved = true;
                }
                else if (j.GetStick()[0] < -0.5f)
                {
                    MenuEvents.current.JoyconButtonPressed(jc_ind, "left");
                    stickMoved = true;
                }
            }
            

            if (j.GetStick()[0] < 0.2f && j.GetStick()[0] > -0.2f)
            {
                stickMoved = false;
            }

            if (j.GetButtonDown(Joycon.Button.DPAD_RIGHT))
            {
                MenuEvents.current.JoyconButtonPressed(jc_ind, "a");
            }

            if (j.GetButtonDown(Joycon.Button.DPAD_DOWN))
            {
                MenuEvents.current.JoyconButtonPressed(jc_ind, "b");
                
            }
        }
    }
}
