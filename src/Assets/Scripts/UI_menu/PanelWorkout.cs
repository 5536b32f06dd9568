using DG.Tweening;
using EditorAttributes;
using Michsky.MUIP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelWorkout : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI textTime;

	public void UpdateTimer(float remainingTime)
	{
		// Adding one second makes the display round up; for example, 59.3 s left shows "01 : 00".
		remainingTime += 1;

		// Calculate minutes and seconds from the remaining time.
		float minutes = Mathf.FloorToInt(remainingTime) / 60;
		float seconds = Mathf.FloorToInt(remainingTime) % 60;

		// Update the time text in the format "MM:SS".
		textTime.text = string.Format("{0:00} : {1:00}", minutes, seconds);
	}
}
