/*
 * Passes its stored transition name to GameEvents.current when SendTransition is called;
 * SetTransitionName changes that name at runtime.
 */
using UnityEngine;

public class TransitionController : MonoBehaviour
{
    [SerializeField] string transitionName;
    public void SendTransition()
    {
        GameEvents.current.DoSomethingOnTransition(transitionName);
    }

    public void SetTransitionName(string name)
    {
        transitionName = name;
    }
}
