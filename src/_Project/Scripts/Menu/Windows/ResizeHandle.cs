/*
 * Resizes a window RectTransform while its handle is dragged: dragging right widens it and
 * dragging down makes it taller. Pointer deltas are divided by the canvas scale factor to turn
 * screen pixels into canvas units, and the size is clamped to a fixed minimum and a screen-based
 * maximum.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ResizeHandle : MonoBehaviour, IDragHandler
{
    public RectTransform targetWindow;
    private Vector2 minSize;
    private Vector2 maxSize;

    public void OnDrag(PointerEventData eventData)
    {
        if (targetWindow == null) return;

        Vector2 newSize = targetWindow.sizeDelta;
        float scale = targetWindow.GetComponentInParent<Canvas>().scaleFactor;
        newSize.x += eventData.delta.x / scale;
        newSize.y -= eventData.delta.y / scale;

        newSize.x = Mathf.Clamp(newSize.x, minSize.x, maxSize.x / scale);
        newSize.y = Mathf.Clamp(newSize.y, minSize.y, maxSize.y / scale);

        targetWindow.sizeDelta = newSize;
    }

    private void OnEnable()
    {
        minSize = new Vector2(810, 470);
        // Captured at enable time; with a 1920-wide screen and scale 2, the width cap in OnDrag is
        // 1870 / 2 = 935.
        maxSize = new Vector2(Screen.width - 50, Screen.height - 50);
    }
}
