/*
 * Spins the object around z in an endless linear tween while it is enabled, and kills the tween on
 * disable so each re-enable starts a fresh one.
 */
using UnityEngine;

using DG.Tweening;

public class AnimationSpin : MonoBehaviour
{
    #region Serialized Objects

    [SerializeField] private float rotationTime;

    #endregion
    private Tween spin;

    private void OnEnable()
    {
        // The duration is rotationTime / 0.5, so a value of 2 gives 4 seconds per turn.
        spin = DOTween.To(() => transform.rotation.eulerAngles, x => transform.rotation = Quaternion.Euler(x), new Vector3(0, 0, 360), rotationTime/0.5f).SetEase(Ease.Linear).SetLoops(-1);
    }

    private void OnDisable()
    {
        spin.Kill();
    }
}
