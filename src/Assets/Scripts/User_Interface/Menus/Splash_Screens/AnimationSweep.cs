/*
 * Builds an endless loop in Start: wait 10 seconds, snap swipeObject to swipeStartPos, then move
 * it to swipeEndPos over 1.2 seconds. Both positions are read once, when the sequence is built.
 */
using UnityEngine;
using DG.Tweening;

public class AnimationSweep : MonoBehaviour
{
    [Header("Transforms")]

    [SerializeField] private Transform swipeStartPos;
    [SerializeField] private Transform swipeEndPos;
    [SerializeField] private Transform swipeObject;
    private void Start()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendInterval(10);
        sequence.Append(swipeObject.DOMove(swipeStartPos.position, 0f, false));
        sequence.Append(swipeObject.DOMove(swipeEndPos.position, 1.2f, false));
        sequence.SetLoops(-1, LoopType.Restart);
    }

    
}
