/*
 * Fills a player icon with the avatar sprite and colour gradient stored in the profile whose id
 * equals the player id.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconController : MonoBehaviour
{
    [SerializeField] private Image imageIcon;
    [SerializeField] private Image imageColor;

    public void SetIcon(string playerId)
    {
        GameData playerData;
        // An unknown id leaves both images unchanged; otherwise the right side of each ?? supplies
        // the default avatar or the golden gradient when the named load yields null.
        if (!DataPersistanceManager.instance.GetAllProfilesGameData().TryGetValue(playerId, out playerData))
        {
            return;
        }
        imageIcon.sprite = Resources.Load<Sprite>("Sprites/Avatar Icons/" + playerData.avatarName) ?? Resources.Load<Sprite>("Sprites/Avatar Icons/default");
        imageColor.sprite = Resources.Load<Sprite>("Sprites/Gradients/" + playerData.color) ?? Resources.Load<Sprite>("Sprites/Gradients/golden");
    }
}
