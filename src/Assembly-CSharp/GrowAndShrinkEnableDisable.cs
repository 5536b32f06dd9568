/*
 * Pops an object in from zero scale when it is enabled, and offers Disable to shrink it back to
 * zero. Enabling builds a sequence that waits delayTime and then scales to 1, with an ease chosen
 * by animationType. Disabling the component kills that sequence. Disable runs its own tween
 * outside the sequence and leaves the object active.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class GrowAndShrinkEnableDisable : MonoBehaviour
{
    private void OnEnable()
    {
        // The target scale is 1, so an object authored at any other scale ends at 1, which is why
        // the tooltips restrict it to scale-1 objects.
        base.transform.localScale = new Vector2(0f, 0f);
        this.inSequence = DOTween.Sequence();
        this.inSequence.AppendInterval(this.delayTime);
        // bounce uses the overshooting OutBack ease and smooth uses OutCubic. Any other stored
        // value falls back to DOTween's default ease.
        if (this.animationType != DataType.bounce)
        {
            if (this.animationType != DataType.smooth)
            {
                this.inSequence.Append(base.transform.DOScale(1f, this.animationTime));
            }
            else
            {
                this.inSequence.Append(base.transform.DOScale(1f, this.animationTime).SetEase(Ease.OutCubic));
            }
        }
        else
        {
            this.inSequence.Append(base.transform.DOScale(1f, this.animationTime).SetEase(Ease.OutBack));
        }
    }

    private void OnDisable()
    {
        this.inSequence.Kill(false);
    }

    public void Disable(float time)
    {
        // This mirrors the enable branches with In eases, so the shrink matches the grow. For
        // example, bounce dips past full size before collapsing to 0 over the given time.
        if (this.animationType != DataType.bounce)
        {
            if (this.animationType != DataType.smooth)
            {
                base.transform.DOScale(0f, time);
                return;
            }
            base.transform.DOScale(0f, time).SetEase(Ease.InCubic);
        }
        else
        {
            base.transform.DOScale(0f, time).SetEase(Ease.InBack);
        }
    }

    [Tooltip("Use only in object with scale 1")]
    [SerializeField]
    private float animationTime = 0.4f;

    [Tooltip("Use only in object with scale 1")]
    [SerializeField]
    private float delayTime;

    [SerializeField]
    private GrowAndShrinkEnableDisable.DataType animationType;

    private Sequence inSequence;

    private enum DataType
    {
        bounce,
        smooth
    }
}
