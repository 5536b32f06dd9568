using UnityEngine;

public class MenuGroupController : MonoBehaviour
{
    [Header("JD Maker")]
    public GameObject[] jdMakerTracking;

    public void ToggleGroup(GameObject[] group, bool state)
    {
        if (group == null) return;

        foreach (var x in group)
        {
            if (x != null)
            {
                x.SetActive(state);
            }
        }
    }

}
