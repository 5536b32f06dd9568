/*
 * Animates a mode-selection tile. On each enable it replays an intro that slides the title down,
 * fades the title and icon in and grows the progress bar. Pointer hover and press then scale the
 * square relative to the scale read at enable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectedModeComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private RectTransform titleMode;
    [SerializeField] private Transform progressBar;
    [SerializeField] private Transform squareObject;
    [SerializeField] private Image icon;
    private float startScale;

    private void OnEnable()
    {
        // Read on each enable and used as the base for every pointer scale. With startScale 2,
        // hover gives 2.1 and press gives 2.06.
        startScale = squareObject.localScale.x;

        // Resets the title to its start height and full transparency, so the intro replays every
        // time the object is enabled.
        titleMode.localPosition = new Vector2(titleMode.localPosition.x, -452.8862f);

        titleMode.gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        progressBar.localScale = new Vector2(0, 0);
        icon.color = new Color(1, 1, 1, 0);

        titleMode.DOLocalMoveY(-508.7f, 0.3f).SetEase(Ease.OutBack);
        titleMode.gameObject.GetComponent<Image>().DOFade(1f, 0.3f);

        progressBar.DOScale(1.21f,0.3f).SetEase(Ease.OutBack);
        icon.DOFade(1f, 1);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        squareObject.DOScale(startScale*1.05f, 0.4f);
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        squareObject.DOScale(startScale, 0.4f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        squareObject.DOScale(startScale * 1.03f, 0.1f);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        squareObject.DOScale(startScale * 1.05f, 0.1f);
    }
}
