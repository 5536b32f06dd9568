using UnityEngine;

/// <summary>
/// The number of visible chatter slots is holders.Length minus one.
/// </summary>
public class UsersHolder : MonoBehaviour
{
    // - Places of the chatters' bubbles: one per chatter on screen, the last one is the pool of the hidden chatters
    public GameObject[] holders;
}
