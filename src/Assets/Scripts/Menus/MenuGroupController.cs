/*
 * Switches whole groups of menu objects on or off, such as jdMakerTracking, skipping a null array
 * and null entries.
 */
using UnityEngine;

public class MenuGroupController : MonoBehaviour
{
    [Header("JD Maker")]
    public GameObject[] jdMakerTracking;

    public void ToggleGroup(GameObject[] group, bool state)
    {
        if (group == null) return;

        foreach (var member in group)
        {
            if (member != null)
            {
                member.SetActive(state);
            }
        }
    }

}
