/*
 * Each time the bar is enabled, it slides in from 300 units left of its current local position. At
 * the same time its Image fades from transparent white to full alpha, both over 0.3 s.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadedBarAnimation : MonoBehaviour
{
    private void OnEnable()
    {
        this.rectTransform = base.GetComponent<RectTransform>();
        Vector2 startPosition = new Vector2(this.rectTransform.localPosition.x, this.rectTransform.localPosition.y);
        base.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        this.rectTransform.localPosition = new Vector2(startPosition.x - 300f, startPosition.y);
        this.rectTransform.DOLocalMoveX(startPosition.x, 0.3f, false);
        base.GetComponent<Image>().DOFade(1f, 0.3f);
    }

    private RectTransform rectTransform;
}
