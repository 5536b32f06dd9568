/*
 * Destroys the GameObject it sits on whenever DestroyObject is called.
 */
using UnityEngine;

public class LabelController : MonoBehaviour
{
    public void DestroyObject()
    {
        Destroy(this.gameObject);
    }
}
