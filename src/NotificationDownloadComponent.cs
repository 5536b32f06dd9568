/*
 * Shows a notification text with the one icon that matches its type, and destroys its own
 * GameObject displayTime seconds after Start.
 */
using TMPro;
using UnityEngine;

public class NotificationDownloadComponent : MonoBehaviour
{
    public enum NotificationType
    {
        Downloading,
        Completed,
        Cheer
    }

    [SerializeField] private TextMeshProUGUI textNotification;
    [SerializeField] private GameObject[] typeIcons;
    [SerializeField] private float displayTime = 4f;

    private void Start()
    {
        Destroy(gameObject, displayTime);
    }

    public void SetNotificationText(string text)
    {
        textNotification.text = text;
    }

    public void SetNotificationType(NotificationType type)
    {
        for (int i = 0; i < typeIcons.Length; i++)
        {
            // Icons are matched to the enum's values by index, so Cheer (2) shows only
            // typeIcons[2].
            typeIcons[i].SetActive(i == (int)type);
        }
    }
}
