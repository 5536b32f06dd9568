/*
 * Corner menu button that slides and fades in when enabled, with a horizontal offset chosen by
 * buttonType. It scales up slightly on hover and plays hover and press sounds. The "play" type
 * also starts an endlessly repeating scroll of an optional stripe-arrow image, whose alpha rises
 * from 0.25 to 0.35 while hovered. GoBackMenu forwards to MenuEvents.current.GoBack, and OnDisable
 * kills the icon, text and stripe tweens.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ButtonCornerAnimations : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{

    [SerializeField]
    Image icon;
    [SerializeField]
    Image stripeArrows;
    [SerializeField]
    TMP_Text text;

    [SerializeField]
    AudioClip hoverSound;
    [SerializeField]
    AudioClip selectSound;

    AudioSource audioSource;

    [SerializeField]
    string buttonType;

    [SerializeField]
    float stripTransparency = 1;

    Sequence stripeSequence;
    public void GoBackMenu()
    {
        MenuEvents.current.GoBack();
    }
    void OnEnable()
    {

        RectTransform button = GetComponent<RectTransform>();
        Vector2 ogPos = new Vector2(button.localPosition.x, button.localPosition.y);
        // Icon, text and arrows are made transparent for every buttonType, so an unrecognised type
        // leaves them invisible because no fade-in follows.
        icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, 0);
        text.color = new Color(text.color.r, text.color.g, text.color.b, 0);

        if(stripeArrows != null){   
            stripeArrows.color = new Color(stripeArrows.color.r, stripeArrows.color.g, stripeArrows.color.b, 0);
        }

        switch(buttonType)
        {
            case "play":
                // "play" and "strip-bottom" start 100 units left of the layout position, while
                // "strip-top" and "back" start 100 units right. Play's slide and fades take 0.5 s
                // and the others take 0.3 s.
                button.localPosition = new Vector2(ogPos.x - 100, ogPos.y);
                button.DOLocalMoveX(ogPos.x, 0.5f);
                icon.DOFade(1, 0.5f);
                text.DOFade(1, 0.5f);
                if(stripeArrows != null){   
                    stripeArrows.DOFade(0.25f,0.5f);
                    // The sequence snaps the arrows to local x 0, moves them linearly to x 1800
                    // over 30 s, and restarts indefinitely. It is only built for play buttons that
                    // have arrows assigned.
                    stripeSequence = DOTween.Sequence();
                    stripeSequence.Append(stripeArrows.gameObject.transform.DOLocalMoveX(0,0).SetEase(Ease.Linear));
                    stripeSequence.Append(stripeArrows.gameObject.transform.DOLocalMoveX(1800,30).SetEase(Ease.Linear));
                    stripeSequence.SetLoops(-1, LoopType.Restart);
                }
                break;
            case "strip-bottom":
                button.localPosition = new Vector2(ogPos.x - 100,ogPos.y);
                button.DOLocalMoveX(ogPos.x,0.3f);
                icon.DOFade(1,0.3f);
                text.DOFade(1,0.3f);
                break;
            case "strip-top":
                button.localPosition = new Vector2(ogPos.x + 100,ogPos.y);
                button.DOLocalMoveX(ogPos.x,0.3f);
                icon.DOFade(1,0.3f);
                text.DOFade(1,0.3f);
                break;
            case "back":
                button.localPosition = new Vector2(ogPos.x + 100,ogPos.y);
                button.DOLocalMoveX(ogPos.x,0.3f);
                icon.DOFade(1,0.3f);
                text.DOFade(1,0.3f);
                break;
            default:
                break;
        }
    }

    void OnDisable()
    {
        icon.DOKill();
        text.DOKill();
        // Stopping the looping stripe scroll here keeps it from running while the button is
        // hidden.
        stripeSequence.Kill();
    }

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

        if(stripeArrows != null){
            // Arrows brighten to 0.35 alpha on hover and return on exit to 0.25, the level the
            // play entrance fades them to.
            stripeArrows.DOFade(0.35f,0.3f);
        }
        transform.DOScale(1.05f,0.4f);
        audioSource.clip = hoverSound;
        audioSource.Play();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(stripeArrows != null){
            stripeArrows.DOFade(0.25f,0.3f);
        }
        transform.DOScale(1f,0.4f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        audioSource.clip = selectSound;
        audioSource.Play();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }
}
