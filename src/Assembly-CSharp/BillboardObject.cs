/*
 * Every LateUpdate, after all Update calls, sets the object's forward direction to match the main
 * camera's.
 */
using UnityEngine;

public class BillboardObject : MonoBehaviour
{
    private void LateUpdate()
    {
        base.transform.forward = Camera.main.transform.forward;
    }
}
