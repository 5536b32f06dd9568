/*
 * Gives a UI element pointer feedback through 0.3 second OutSine tweens. Hover fades in an outline
 * and a hover image, plays an optional sound and scales the element up. Exit fades them out and
 * scales back to 1, press shrinks the element to 0.95, and release restores 1. Start has to run
 * before the pointer handlers, because it picks the grow factor and fetches the AudioSource that
 * hover and press use when hasSounds is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ButtonElementAnimations : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private Image selectOutlineObject;
    [SerializeField]
    private Image selectHover;

    [SerializeField]
    private bool hasCustomGrowAmount;
    [SerializeField]
    private float customGrowAmount = 1.0f;
    /// <summary>
    /// Used when hasCustomGrowAmount is off: hover then scales x and y to 1.1 while z stays 1.
    /// </summary>
    private float defaultGrowAmount = 1.1f;
    private float growAmount = 1;

    [SerializeField]
    private bool hasSounds;
    [SerializeField]
    private AudioClip soundHover;
    [SerializeField]
    private AudioClip soundSelect;
    private AudioSource soundSource;

    private void Start()
    {
        growAmount = (hasCustomGrowAmount) ? customGrowAmount : defaultGrowAmount;

        
        if (selectOutlineObject != null)
        {
            // A zero-duration fade starts the outline at alpha 0, so the first hover fades it in
            // from invisible.
            selectOutlineObject.DOFade(0, 0);
        }
        

        if (hasSounds)
        {
            soundSource = GetComponent<AudioSource>();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (selectOutlineObject != null)
        {
            selectOutlineObject.gameObject.SetActive(true);
            selectOutlineObject.DOFade(1, 0.3f).SetEase(Ease.OutSine);
        }

        if (selectHover != null)
        {
            selectHover.gameObject.SetActive(true);
            selectHover.DOFade(1, 0.3f).SetEase(Ease.OutSine);
        }

        if (hasSounds)
        {
            soundSource.clip = soundHover;
            soundSource.Play();
        }

        transform.DOScale(new Vector3(growAmount, growAmount, 1), .3f).SetEase(Ease.OutSine);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (selectOutlineObject != null)
        {
            // Only alpha is tweened and the objects stay active, so the next enter fades them back
            // in from wherever they are.
            selectOutlineObject.DOFade(0, 0.3f).SetEase(Ease.OutSine);
        }

        if (selectHover != null)
        {
            selectHover.DOFade(0, 0.3f).SetEase(Ease.OutSine);
        }

        transform.DOScale(new Vector3(1, 1, 1), .3f).SetEase(Ease.OutSine);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (hasSounds)
        {
            soundSource.clip = soundSelect;
            soundSource.Play();
        }

        transform.DOScale(new Vector3(0.95f, 0.95f, 1), .3f).SetEase(Ease.OutSine);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        transform.DOScale(new Vector3(1f, 1f, 1), .3f).SetEase(Ease.OutSine);
    }
}
