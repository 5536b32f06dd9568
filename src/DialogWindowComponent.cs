/*
 * Popup whose buttons and texts are filled in by callers. It scales in with an overshoot whenever
 * it is enabled, and scales out before destroying itself.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class DialogWindowComponent : MonoBehaviour
{
    public Button buttonConfirm;
    public Button buttonCancel;
    public TMP_Text textMessage;
    public TMP_Text textButtonCancel;
    public TMP_Text textButtonConfirm;

    private void OnEnable()
    {
        transform.localScale = new Vector2(0,0);
        transform.DOScale(1f,0.3f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Destroy runs only after the 0.3-second shrink finishes.
    /// </summary>
    public void CloseWindow()
    {
        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(0f, 0.3f).SetEase(Ease.InBack));
        sequence.AppendCallback(() =>
        {
            Destroy(gameObject);
        });
    }
}
