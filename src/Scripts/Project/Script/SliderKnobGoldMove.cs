/*
 * A draggable marker on a horizontal track that holds one gold move's value, time, pitch and type.
 * Init must be called with the track before any drag, because OnDrag converts the pointer into the
 * track's local space and stores the result as a 0–1 fraction. Hover, press and release only
 * animate the scale. A right click hands the transform and data to CreationEvents.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SliderKnobGoldMove : MonoBehaviour, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    private RectTransform rectTransform;
    private RectTransform track;

    [SerializeField]
    private Sprite spritePrepare;

    [SerializeField]
    private Sprite spriteExplode;

    public GoldMoveKnob goldMoveKnob = new GoldMoveKnob();


    public void SetValue(float newValue)
    {
        goldMoveKnob.Value = newValue;
    }

    public void SetTime(float newValue)
    {
        goldMoveKnob.Time = newValue;
    }

    public void SetPitch(float newValue)
    {
        goldMoveKnob.Pitch = newValue;
    }

    public void SetType(string newValue)
    {
        // Any type string is stored, but only "prepare" and "explode" change the sprite; any other
        // value leaves the current image.
        goldMoveKnob.Type = newValue;

        switch (newValue)
        {
            case "prepare":
                GetComponent<Image>().sprite = spritePrepare;
                break;
            case "explode":
                GetComponent<Image>().sprite = spriteExplode;
                break;
        }
    }

    private void OnEnable()
    {
        // Each time the knob is enabled it starts at 1.4x and eases down to normal size over 0.4
        // seconds.
        this.transform.localScale = new Vector2(1.4f, 1.4f);
        this.transform.DOScale(1f, 0.4f).SetEase(Ease.OutQuart);
    }
    public void Init(RectTransform track)
    {
        rectTransform = GetComponent<RectTransform>();
        this.track = track;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            track, eventData.position, eventData.pressEventCamera, out localPoint);

        // This is the share of the track to the left of the pointer, clamped so that dragging past
        // either end pins the knob. With a 400-wide track and the pointer 100 units right of xMin,
        // it gives 0.25 and places the knob at x 100.
        float normalized = Mathf.Clamp01((localPoint.x - track.rect.xMin) / track.rect.width);

        SetValue(normalized);

        rectTransform.anchoredPosition = new Vector2(
            normalized * track.rect.width,
            rectTransform.anchoredPosition.y
        );
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.transform.DOScale(1.25f, 0.3f).SetEase(Ease.OutQuart);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.transform.DOScale(1f, 0.3f).SetEase(Ease.OutQuart);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        this.transform.DOScale(0.85f, 0.3f).SetEase(Ease.OutQuart);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        this.transform.DOScale(1f, 0.3f).SetEase(Ease.OutQuart);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            CreationEvents.current.DoKnobClick(this.transform, goldMoveKnob);
        }

    }
}
