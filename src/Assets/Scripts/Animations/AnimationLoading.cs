/*
 * Spins the attached object continuously while enabled: enabling builds a looping one-second
 * linear 360° local Z rotation tween, and disabling kills it.
 */
using DG.Tweening;
using UnityEngine;

public class AnimationLoading : MonoBehaviour
{
    Sequence sequence;

    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnEnable()
    {
        sequence = DOTween.Sequence();

        sequence.Append(transform.DORotate(new Vector3(0, 0, -360f), 1, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
        
        sequence.SetLoops(-1, LoopType.Restart);
    }

    private void OnDisable()
    {
        sequence.Kill();
    }
}
