using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;

public class PictogramsMenu : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textTime;
    [SerializeField] private Button buttonReplace;
    [SerializeField] private Button buttonRemovePictogram;
    [SerializeField] private JdMakerTimingData menuTiming;

    private float pictoTime;
    private PictoKnob pictoKnob;

    void Start()
    {
        buttonReplace.onClick.AddListener(ReplacePictogram);
        buttonRemovePictogram.onClick.AddListener(RemovePictogram);
    }

    private void OnEnable()
    {
        transform.localScale = Vector2.zero;
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutExpo);

        // Opening the menu clears any replace request left from before, since ReplacePictogram
        // closes the menu with replace mode still on.
        menuTiming.pictoReplaceOn = false;
        menuTiming.pictoToReplace = null;
    }

    public void SetKnobData(PictoKnob knob) {
        
        pictoKnob = knob;
        // knob.Value is a fraction of the song span. With 0.25 × (200 − 20), the time is 45 s,
        // shown as 00:45.000.
        pictoTime = knob.Value * (float) (StateDataController.jdMakerVideoPlayer.length - StateDataController.jdMakerVideoStartTime);

        textTime.text = "Time: " + FormatTime(pictoTime);
    }

    private string FormatTime(double time)
	{
		// Convert seconds to MM:SS.mmm format
		TimeSpan timeSpan = TimeSpan.FromSeconds(time);
		return string.Format("{0:D2}:{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
	}

    private void ReplacePictogram() {
        // Replace mode stays on after the menu closes, and only the next OnEnable clears it here.
        menuTiming.pictoReplaceOn = true;
        menuTiming.pictoToReplace = pictoKnob;
        menuTiming.AddShiningEffect();

        gameObject.SetActive(false);
    }

    private void RemovePictogram()
    {
        // Remove
        if (menuTiming.RemovePictogram(pictoKnob)) {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Check if the left mouse button is clicked
        if (Input.GetMouseButtonDown(0))
        {
            // Create a PointerEventData for the current pointer position
            PointerEventData pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            // Perform a raycast to check for UI elements under the pointer
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            // Check if any raycast result corresponds to this GameObject or its children
            bool isPointerOverMenu = false;
            foreach (RaycastResult result in results)
            {
                // Clicks on the menu or its descendants keep it open; any other left-click closes
                // it.
                if (result.gameObject == gameObject || result.gameObject.transform.IsChildOf(transform))
                {
                    isPointerOverMenu = true;
                    break;
                }
            }

            // Deactivate the GameObject if not clicking over it or its children
            if (!isPointerOverMenu)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
