/*
 * Relays device movement readings to listeners through the static current hub: a motion value
 * tagged with a player id, and a raw acceleration vector with a timestamp.
 */
using UnityEngine;

public class GameDevicesEvents : MonoBehaviour
{
    public static GameDevicesEvents current;

    public event System.Action<float, string> onReceiveMovementData;
    public event System.Action<Vector3, double> onReceiveMovementDataDev;

    private void Awake()
    {
        current = this;
    }

    /// <summary>
    /// Does nothing when no handler is attached.
    /// </summary>
    public void DoReceiveMovementData(float motion, string playerId)
    {
        if (onReceiveMovementData != null)
        {
            onReceiveMovementData(motion, playerId);
        }
    }

    public void DoReceiveMovementDataDev(Vector3 acceleration, double time)
    {
        if (onReceiveMovementDataDev != null)
        {
            onReceiveMovementDataDev(acceleration, time);
        }
    }
}
