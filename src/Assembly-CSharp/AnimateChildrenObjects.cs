/*
 * Only stores an Inspector-assigned array of GameObjects; it runs no code of its own.
 */
using UnityEngine;

public class AnimateChildrenObjects : MonoBehaviour
{
    public GameObject[] objectsToAnimateOut;
}
