/*
 * Enlarges the assigned icon to 1.1 scale while the pointer is over the button and shrinks it back
 * to 1 on exit, each over 0.4 s.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonControllerDevice : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    Transform icon;

    public void OnPointerEnter(PointerEventData eventData)
    {
       icon.DOScale(1.1f,0.4f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        icon.DOScale(1f,0.4f);
    }
}
