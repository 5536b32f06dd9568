using UnityEngine;

/// <summary>
/// Chat-driven stream state. Holds values only, with no behaviour.
/// </summary>
public class StreamController : MonoBehaviour
{
    // - State of the stream set from the chat: whether the last chatter is SUB, VIP or MOD
    public bool isVIPuser = false;
    // - Last score given from the chat (5 = yeah, 4 = perfect)
    public int currentScore = 0;
}
