/*
 * Menu button feedback. On enable, strip-type buttons slide in horizontally from 100 units away
 * while their idle strip, icon and text fade in. Hover scales the button to 1.05, fades in the
 * hover and outline images and plays a sound, and exit reverses the visuals. Pressing shows the
 * selected image instantly and plays a second sound, and releasing hides it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ButtonAnimations : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{

    [SerializeField]
    Image hoverObject;
    [SerializeField]
    Image selectedObject;
    [SerializeField]
    Image outlineObject;
    [SerializeField]
    Image icon;
    [SerializeField]
    Image idle;
    [SerializeField]
    TMP_Text text;

    [SerializeField]
    AudioClip hoverSound;
    [SerializeField]
    AudioClip selectSound;

    AudioSource audioSource;

    /// <summary>
    /// Only "strip-bottom" and "strip-top" trigger an entrance. The bottom variant starts 100 units
    /// to the right and the top one 100 units to the left, and any other value skips the animation.
    /// </summary>
    [SerializeField]
    string buttonType;

    [SerializeField]
    bool itsTransparent;

    [SerializeField]
    float stripTransparency = 1;
    
    void OnEnable()
    {
        RectTransform button = GetComponent<RectTransform>();
        // The position is captured before any move so the slide ends at the layout position. For
        // example, x = 40 on a strip-bottom button starts at 140 and tweens back to 40 over 0.3 s.
        Vector2 ogPos = new Vector2(button.localPosition.x, button.localPosition.y);
        switch(buttonType)
        {
            case "strip-bottom":
                idle.color = new Color(idle.color.r, idle.color.g, idle.color.b, 0);
                icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, 0);
                text.color = new Color(text.color.r, text.color.g, text.color.b, 0);
                button.localPosition = new Vector2(ogPos.x + 100,ogPos.y);
                button.DOLocalMoveX(ogPos.x,0.3f);
                // Transparent strips leave the idle image at alpha 0. Others fade it up to
                // stripTransparency, so a value of 0.6 gives a partly see-through strip.
                if(!itsTransparent) idle.DOFade(stripTransparency,0.3f);
                icon.DOFade(1,0.3f);
                text.DOFade(1,0.3f);
                break;
            case "strip-top":
                idle.color = new Color(idle.color.r, idle.color.g, idle.color.b, 0);
                icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, 0);
                text.color = new Color(text.color.r, text.color.g, text.color.b, 0);
                button.localPosition = new Vector2(ogPos.x - 100,ogPos.y);
                button.DOLocalMoveX(ogPos.x,0.3f);
                if(!itsTransparent) idle.DOFade(stripTransparency,0.3f);
                icon.DOFade(1,0.3f);
                text.DOFade(1,0.3f);
                break;
            default:
                break;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // All pointer handlers play sounds through this AudioSource, so one must sit on the same
        // GameObject.
        audioSource = GetComponent<AudioSource>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        transform.DOScale(1.05f,0.4f);
        hoverObject.DOFade(1,0.4f);
        outlineObject.DOFade(1,0.4f);
        audioSource.clip = hoverSound;
        audioSource.Play();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hoverObject.DOFade(0,0.4f);
        outlineObject.DOFade(0,0.4f);
        transform.DOScale(1f,0.4f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Zero-duration fades make the selected image appear on press and vanish on release with
        // no transition.
        selectedObject.DOFade(1,0f);
        audioSource.clip = selectSound;
        audioSource.Play();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        selectedObject.DOFade(0,0f);
    }
}
