/*
 * Fills one player widget with a name, an avatar sprite and a background sprite. Leaders get an
 * outline and tinted name text. A name with no matching sprite in Resources falls back to a
 * default avatar or the golden gradient.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WidgetPlayerComponent : MonoBehaviour
{
    [SerializeField] private Image imageAvatar;
    [SerializeField] private Image imageBackground;

    [SerializeField] private GameObject outline;

    [SerializeField] private TMP_Text textPlayer;

    public void SetWidgetInfo(string playerName, string avatarName, string backgroundColor, bool isLeader)
    {
        // Both branches set the outline and the colour, so calling again with a different isLeader
        // replaces the previous look completely.
        if (isLeader) {
            outline.SetActive(true);
            textPlayer.color = new Color(1, 0.7853f, 0, 1);
        }else
        {
            outline.SetActive(false);
            textPlayer.color = new Color(1, 1, 1, 1);
        }

        textPlayer.text = playerName;

        //Avatar
        Sprite spriteAvatar = Resources.Load<Sprite>("Sprites/Avatar Icons/" + avatarName);

        // Resources.Load gives null when no sprite exists at the path, so avatarName "fox" loads
        // Sprites/Avatar Icons/fox, or the default icon if that sprite is absent.
        if (spriteAvatar != null)
        {
            imageAvatar.sprite = spriteAvatar;
        }
        else
        {
            imageAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatar Icons/default");
        }

        //Background
        Sprite spriteBackground = Resources.Load<Sprite>("Sprites/Gradients/" + backgroundColor);
        
        // The background uses the same fallback: an unknown colour name gets the golden gradient.
        if (spriteBackground != null)
        {
            imageBackground.sprite = spriteBackground;
        }
        else
        {
            imageBackground.sprite = Resources.Load<Sprite>("Sprites/Gradients/golden");
        }

    }
}
