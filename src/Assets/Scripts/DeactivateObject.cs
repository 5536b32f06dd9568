/*
 * Hides the GameObject this component is on by deactivating it.
 */
using UnityEngine;

public class DeactivateObject : MonoBehaviour
{
    public void DisableObject()
    {
        this.gameObject.SetActive(false);
    }
}
