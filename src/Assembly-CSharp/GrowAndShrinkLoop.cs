/*
 * Makes an object pulse without end. After offsetTime, it scales up to growAmount times its
 * starting x scale and back again, each half taking timeToGrow with a sine ease. Only the x axis
 * is read in Awake, and it is applied uniformly to all three axes.
 */
using DG.Tweening;
using UnityEngine;

public class GrowAndShrinkLoop : MonoBehaviour
{
    private void Awake()
    {
        this.originalScale = base.transform.localScale.x;
    }

    private void Start()
    {
        this.sequence = DOTween.Sequence();
        this.sequence.AppendInterval(this.offsetTime);
        this.sequence.Append(base.transform.DOScale(this.originalScale * this.growAmount, this.timeToGrow).SetEase(Ease.InOutSine));
        this.sequence.Append(base.transform.DOScale(this.originalScale, this.timeToGrow).SetEase(Ease.InOutSine));
        // -1 repeats forever, and Restart replays the offsetTime wait on each loop. For example,
        // an offset of 0.5 s and a grow time of 1 s give a 2.5 s cycle.
        this.sequence.SetLoops(-1, LoopType.Restart);
    }

    private void OnDestroy()
    {
        this.sequence.Kill(false);
    }

    [Tooltip("Set the max scale of the object and the time to grow in seconds")]
    [SerializeField]
    private float growAmount;

    [Tooltip("Set the max scale of the object and the time to grow in seconds")]
    [SerializeField]
    private float timeToGrow;

    [Tooltip("Set the max scale of the object and the time to grow in seconds")]
    [SerializeField]
    private float offsetTime;

    private Sequence sequence;

    private float originalScale;
}
