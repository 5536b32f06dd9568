/*
 * Public hook that forwards a screen-shake request to GameEvents.current.
 */
using UnityEngine;

public class CommandShake : MonoBehaviour
{
    public void ShakeScreen()
    {
        GameEvents.current.DoScreenShake();
    }


}
