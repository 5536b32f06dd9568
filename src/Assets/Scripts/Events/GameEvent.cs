/*
 * A shared event asset: Raise calls every handler subscribed to raised, and does nothing when none
 * are subscribed.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Events/Game Event")]
public class GameEvent : ScriptableObject
{
    public event System.Action raised;

    public void Raise()
    {
        if (raised != null)
        {
            raised();
        }
    }
}
