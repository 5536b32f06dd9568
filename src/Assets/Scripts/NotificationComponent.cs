/*
 * Shows a timed notification with text, an avatar with a colour gradient, and a joined or left
 * icon, then removes itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationComponent : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textNotification;
    [SerializeField] private Image imageAvatar;
    [SerializeField] private Image imageColor;
    [SerializeField] private GameObject iconJoined;
    [SerializeField] private GameObject iconLeft;
    [SerializeField] private float displayTime = 4f;

    private void Start()
    {
        // The delayed Destroy is scheduled in Start, so the object disappears displayTime seconds,
        // four by default, after Start runs.
        Destroy(gameObject, displayTime);
    }

    public void SetNotificationText(string text)
    {
        textNotification.text = text;
    }

    public void SetNotificationImage(string avatarName, string colorName)
    {
        imageAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatar Icons/" + avatarName) ?? Resources.Load<Sprite>("Sprites/Avatar Icons/default");
        imageColor.sprite = Resources.Load<Sprite>("Sprites/Gradients/" + colorName) ?? Resources.Load<Sprite>("Sprites/Gradients/golden");
    }

    public void SetNotificationType(int type)
    {
        // Type 0 shows the joined icon and 1 shows the left icon; any other value hides both.
        iconJoined.SetActive(type == 0);
        iconLeft.SetActive(type == 1);
    }
}
