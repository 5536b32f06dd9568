/*
 * Slides a panel in from one side, or out to one side, by tweening the x of its anchored position.
 */
using DG.Tweening;
using UnityEngine;

public class MenuPanelAnimations : MonoBehaviour
{
    [SerializeField] private float slideDistance = 1920f;

    public void DoAnimation(string inOut, string direction, float duration)
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        // Any direction other than "right" counts as left.
        float side = direction == "right" ? 1f : -1f;
        // Stops a running slide first, so two tweens never move the panel at once.
        rectTransform.DOKill();

        if (inOut == "in")
        {
            gameObject.SetActive(true);
            rectTransform.anchoredPosition = new Vector2(side * slideDistance, rectTransform.anchoredPosition.y);
            rectTransform.DOAnchorPosX(0f, duration).SetEase(Ease.OutCubic);
        }
        else
        {
            // Leaves toward the opposite side: a panel told "right" ends at x = -1920.
            rectTransform.DOAnchorPosX(-side * slideDistance, duration).SetEase(Ease.OutCubic)
                .OnComplete(() => gameObject.SetActive(false));
        }
    }
}
