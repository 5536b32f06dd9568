/*
 * Hover animation for a song cover. On enable it resets every overlay to hidden and pops the cover
 * in from scale 0 to 1. On pointer enter it fades in a light overlay, plus a blurred cover and an
 * enlarged coach image for offline covers, and a gradient and the song name for titled or online
 * covers. Pointer exit reverses each fade and deactivates the blur, coach and text holder once
 * their fades finish.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

public class ButtonSongCover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private GameObject coverBlurObject;

    [SerializeField]
    private GameObject coachObject;

    [SerializeField]
    private GameObject lightObject;

    [SerializeField]
    private GameObject gradientObject;

    [SerializeField]
    private GameObject textHolder;

    [SerializeField]
    private TextMeshProUGUI textSongName;

    [SerializeField]
    private float showTimeDelay;

    /// <summary>
    /// SetInicialState reads these flags, so values set after the object is enabled only change the
    /// gradient on the next hover or re-enable.
    /// </summary>
    public bool hasTitle;
    public bool isOnline;
    
    private void OnEnable()
    {
        SetInicialState();
        Sequence mySequence = DOTween.Sequence();
        // A zero-length scale step comes first, so the pop always starts from 0 even if the cover
        // was left mid-animation.
        mySequence.Append(transform.DOScale(0f, 0f));
        mySequence.Append(transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack));
    }

    public void SetInicialState()
    {
        // Blur and coach objects are optional and checked for null, while the light and gradient
        // objects are used without checks.
        if(coverBlurObject != null)
        {
            coverBlurObject.GetComponent<Image>().DOFade(0f, 0f); 
        }
        if(coachObject != null)
        {
            coachObject.transform.GetChild(0).GetComponent<Image>().DOFade(0f, 0f); 
        }
        lightObject.GetComponent<Image>().DOFade(0f, 0f);
        if(hasTitle || isOnline)
        {
            gradientObject.GetComponent<Image>().DOFade(0f, 0f);
        }
        else
        {
            // Covers with neither a title nor the online flag keep the gradient fully visible at
            // rest; the others show it only on hover.
            gradientObject.GetComponent<Image>().DOFade(1f, 0f);
        }
        if(coachObject != null)
        {
            coachObject.transform.DOScale(0.6f, 0f).SetEase(Ease.OutSine); 
        }
    }

    private void OnDisable()
    {
        SetInicialState();
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isOnline && coverBlurObject != null && coachObject != null)
        {
            coverBlurObject.SetActive(true);
            coverBlurObject.GetComponent<Image>().DOFade(1f, 0.3f).SetEase(Ease.OutSine); 
            coachObject.SetActive(true);
            coachObject.transform.GetChild(0).GetComponent<Image>().DOFade(1f, 0.3f).SetEase(Ease.OutSine); 
            coachObject.transform.DOScale(1f, 0.3f).SetEase(Ease.OutSine); 
        }
        lightObject.SetActive(true);
        lightObject.GetComponent<Image>().DOFade(1f, 0.3f).SetEase(Ease.OutSine);
        if(hasTitle || isOnline)
        {
            gradientObject.SetActive(true);
            gradientObject.GetComponent<Image>().DOFade(1f, 0.3f).SetEase(Ease.OutSine);
            textHolder.gameObject.SetActive(true);
            // Text alpha snaps to 0 first and the 0.3s fade starts in its completion callback, so
            // the name fades in from transparent on each hover.
            textSongName.DOFade(0f, 0f).OnComplete(()=>{
                textSongName.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
            });
        }
        // Every hover reports the song code name taken from the ButtonSongInfoSetter on the same
        // object.
        MenuEvents.current.CoverHover(GetComponent<ButtonSongInfoSetter>().GetSongCodeName());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isOnline && coverBlurObject != null && coachObject != null)
        {
            // Objects are deactivated only after their fade-out completes, so the fade stays
            // visible until it ends.
            coverBlurObject.GetComponent<Image>().DOFade(0f, 0.3f).SetEase(Ease.OutSine).OnComplete(()=>{
                coverBlurObject.SetActive(false);
            }); 
            coachObject.transform.DOScale(0.6f, 0.3f).SetEase(Ease.OutSine); 
            coachObject.transform.GetChild(0).GetComponent<Image>().DOFade(0f, 0.3f).SetEase(Ease.OutSine).OnComplete(()=>{
                coachObject.SetActive(false);
            }); 
        }
        lightObject.GetComponent<Image>().DOFade(0f, 0.3f).SetEase(Ease.OutSine);
        if(hasTitle || isOnline)
        {
            gradientObject.GetComponent<Image>().DOFade(0f, 0.3f).SetEase(Ease.OutSine);
            textSongName.DOFade(0f, 0.3f).SetEase(Ease.OutSine).OnComplete(()=>{  
                textHolder.gameObject.SetActive(false);
            });
        }
    }
    
    
}
