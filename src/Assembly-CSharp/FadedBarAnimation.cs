using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadedBarAnimation : MonoBehaviour
{
    private void OnEnable()
    {
        this.rectTransform = base.GetComponent<RectTransform>();
        Vector2 vector = new Vector2(this.rectTransform.localPosition.x, this.rectTransform.localPosition.y);
        base.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        this.rectTransform.localPosition = new Vector2(vector.x - 300f, vector.y);
        this.rectTransform.DOLocalMoveX(vector.x, 0.3f, false);
        base.GetComponent<Image>().DOFade(1f, 0.3f);
    }

    private RectTransform rectTransform;
}
