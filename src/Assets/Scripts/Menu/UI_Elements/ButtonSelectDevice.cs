/*
 * Animates a card made of a square, an icon, a title and a description. Each enable resets these
 * parts and plays a 0.3 s intro, after which the icon pulses on every beat with id 3 from
 * BeatSenderComponent.onBeat. Pointer events scale the square to give hover and press feedback.
 * The beat subscription and both tween sequences follow the enable and disable cycle, so a
 * disabled card stops pulsing and its running sequences are killed.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSelectDevice : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [Header("This button enables:")]
    [SerializeField]
    Image square;

    [SerializeField]
    Transform icon;

    [SerializeField]
    TMP_Text title, description;

    [SerializeField]
    Transform squareObject;

    /// <summary>
    /// Stays false until the intro sequence ends, so beats that arrive during the intro are
    /// ignored.
    /// </summary>
    bool canBounce;

    Sequence sequenceBounce, sequenceEnable;
    void Start()
    {
        // Replaces any Inspector value with the square image's own transform, so pointer scaling
        // always acts on the square.
        squareObject = square.GetComponent<Transform>();
    }
    private void CheckBeat(int iBeat){
        if(gameObject.activeInHierarchy){
            DoBeat(iBeat);
        };
    }

    private void OnDestroy()
    {
        sequenceBounce.Kill();
        sequenceEnable.Kill();
    }
    private void OnDisable()
    {
        BeatSenderComponent.onBeat -= CheckBeat;
        sequenceBounce.Kill();
        sequenceEnable.Kill();
        canBounce = false;
    }

    private void DoBeat(int id)
    {
        // The icon snaps to 0.95 and eases back to 1 over 0.8 s.
        if(id == 3 && canBounce){
            sequenceBounce = DOTween.Sequence();
            sequenceBounce.Append(icon.DOScale(0.95f, 0));
            sequenceBounce.Append(icon.DOScale(1f, 0.8f).SetEase(Ease.OutExpo));
        }
    }

    /// <summary>
    /// Start values are a transparent square and texts, the icon at 0.7 and the title at y -211.5.
    /// Join runs the fade, the icon scale, the title move to y -229 and the text fades together,
    /// and the callback enables beat pulses once they finish.
    /// </summary>
    private void OnEnable()
    {
        BeatSenderComponent.onBeat += CheckBeat;
        canBounce = false;
        square.color = new Color(1, 1, 1, 0);
        icon.localScale = new Vector2(0.7f, 0.7f);
        title.gameObject.GetComponent<RectTransform>().localPosition = new Vector2(0,-211.5f);
        title.color = new Color(1, 1, 1, 0);
        description.color = new Color(1, 1, 1, 0);
        sequenceEnable = DOTween.Sequence();
        sequenceEnable.Append(square.DOFade(1f, 0.3f));
        sequenceEnable.Join(icon.DOScale(1f, 0.3f).SetEase(Ease.OutBack));
        sequenceEnable.Join(title.gameObject.GetComponent<RectTransform>().DOLocalMoveY(-229f, 0.3f));
        sequenceEnable.Join(title.DOFade(1f, 0.3f));
        sequenceEnable.Join(description.DOFade(1f, 0.3f));
        sequenceEnable.AppendCallback(() => {canBounce = true;});
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        squareObject.DOScale(1.05f, 0.4f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        squareObject.DOScale(1f, 0.4f);
    }

    /// <summary>
    /// A press shrinks the square from the 1.05 hover size to 1.03. Release returns it to 1.05
    /// because the pointer is still over the card, and exit takes it back to 1.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        squareObject.DOScale(1.03f, 0.1f);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        squareObject.DOScale(1.05f, 0.1f);
    }


}
