/*
 * Hover scales the object to 1.05 over 0.4 s and plays hoverSound; exit scales it back to 1. Press
 * plays selectSound, and both sounds use the AudioSource on the same GameObject.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private AudioClip hoverSound;
    [SerializeField] private AudioClip selectSound;
    #region SOUND_CONFIG
    private AudioSource audioSource;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }
    #endregion

    #region ANIMATIONS
    public void OnPointerEnter(PointerEventData eventData)
    {
        transform.DOScale(1.05f, 0.4f);
        audioSource.clip = hoverSound;
        audioSource.Play();
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        transform.DOScale(1f, 0.4f);

    }

    public void OnPointerDown(PointerEventData eventData)
    {
        audioSource.clip = selectSound;
        audioSource.Play();
        // Clearing the EventSystem selection keeps the button from staying in its selected state
        // after a click.
        EventSystem.current.SetSelectedGameObject(null);
    }
    public void OnPointerUp(PointerEventData eventData)
    {

    }
    #endregion
}
