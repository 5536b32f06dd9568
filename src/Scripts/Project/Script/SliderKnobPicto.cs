/*
 * PictoKnob holds one pictogram marker's track fraction, time, name and loaded sprite, and
 * SliderKnobPicto is the draggable marker that owns one. SetName stores the name, starts loading
 * the pictogram PNG from the song's pictograms folder without waiting, and turns the shine effect
 * off; the image shows up later if the load succeeds. Dragging, hover scaling and right-click
 * reporting to CreationEvents work like the gold move knob, and Init must be called first.
 */
using Coffee.UIEffects;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PictoKnob
{
    public float Value { get; set; }
    public float Time { get; set; }
    public string Name { get; set; }
    public Sprite Sprite { get; set; }
}

public class SliderKnobPicto : MonoBehaviour, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    private RectTransform rectTransform;
    private RectTransform track;

    public PictoKnob pictoKnob = new PictoKnob();

    public void SetValue(float newValue)
    {
        pictoKnob.Value = newValue;
    }

    public void SetTime(float newValue)
    {
        pictoKnob.Time = newValue;
    }

    public void SetName(string name)
    {
        pictoKnob.Name = name;

        // Not awaited: SetName returns at once and the sprite is assigned whenever the request
        // finishes.
        LoadPictoImageAsync(name);

        GetComponent<UIEffect>().enabled = false;
    }

    public void AddShineEffect()
    {
         GetComponent<UIEffect>().enabled = true;
    }

    private async void LoadPictoImageAsync(string pictoName)
    {
        // For name "wave" this reads pictograms/wave.png under
        // StateDataController.jdMakerSongPath.
        string path = System.IO.Path.Combine(StateDataController.jdMakerSongPath, "pictograms", pictoName + ".png");

        using var uwr = UnityWebRequestTexture.GetTexture(path);

        // Request errors are swallowed here and handled below through uwr.result, so a missing
        // file only logs a message.
        try { await uwr.SendWebRequest(); } catch (UnityWebRequestException) { }
        // Comparing to null uses Unity's destroyed-object check; without it, GetComponent below
        // would run on a destroyed knob.
        if (this == null)
        {
            return; // the knob was removed while its image loaded
        }

        if (uwr.result == UnityWebRequest.Result.Success)
        {
            // Creamos la textura
            var tex = DownloadHandlerTexture.GetContent(uwr);

            // Creamos el sprite
            var sprite = Sprite.Create(
                tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f)
            );

            // Lo asignamos a un componente Image
            GetComponent<Image>().sprite = sprite;

            // Keeping the sprite on the data object lets code that reads pictoKnob use the loaded
            // image without going through the component.
            pictoKnob.Sprite = sprite;
        }
        else
        {
            Debug.Log("Pictogram in: " + path + " NOT FOUND");
        }
    }

    private void OnEnable()
    {
        // Unlike the gold move knob, this one pops up from 0.4x with a bounce over 0.4 seconds.
        this.transform.localScale = new Vector2(0.4f, 0.4f);
        this.transform.DOScale(1f, 0.4f).SetEase(Ease.OutBounce);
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
            CreationEvents.current.DoPictoKnobClick(this.transform, pictoKnob);
        }
    }
}
