/*
 * While the pointer hovers, a Canvas with overrideSorting and order 50 draws this element above
 * its siblings. A GraphicRaycaster is added so it still receives pointer events, and both are
 * removed on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonTopOnFocus : MonoBehaviour, IPointerEnterHandler,    IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        gameObject.AddComponent<Canvas>();
        gameObject.GetComponent<Canvas>().overrideSorting = true;
        gameObject.GetComponent<Canvas>().sortingOrder = 50;
        gameObject.AddComponent<GraphicRaycaster>();

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (gameObject.GetComponent<Canvas>() != null)
        {
            Destroy(gameObject.GetComponent<GraphicRaycaster>());
            Destroy(gameObject.GetComponent<Canvas>());
        }
    }
}
