/*
 * Scene-wide hub for transition start and end. Awake publishes the instance through current, and
 * each Do method calls that event's subscribers, doing nothing when there are none.
 */
using DarkRift;
using UnityEngine;

public class TransitionEvents : MonoBehaviour
{
    /// <summary>
    /// Holds the instance that ran Awake last.
    /// </summary>
    public static TransitionEvents current;

    public event System.Action onTransitionStart;
    public event System.Action onTransitionEnd;
    private void Awake()
    {
        current = this;

    }

    public void DoTransitionStart()
    {
        if (onTransitionStart != null)
        {
            onTransitionStart();
        }
    }

    public void DoTransitionEnd()
    {
        if (onTransitionEnd != null)
        {
            onTransitionEnd();
        }
    }
}
