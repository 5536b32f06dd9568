/*
 * Moves this object every frame to the mouse's screen-pixel position.
 */
using UnityEngine;

public class CursorFollow : MonoBehaviour
{
    void Update()
    {
        this.transform.position = Input.mousePosition;
    }
}
