/*
 * Shows one player profile card and takes part in card selection. A click raises MenuEvents'
 * selected-card event with profileId, and each subscribed card shows its selected stripe only if
 * the id matches. SetCardInfo fills the name, alias title, avatar and card color from GameData and
 * stores the player key as profileId, so it gives the card the id that selection compares against.
 * Sprites missing from Resources fall back to default ones.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class ButtonPlayerCard : MonoBehaviour
{
    [SerializeField] private Image imageCard;
    [SerializeField] private Image imageAvatar;
    [SerializeField] private TMP_Text textPlayerName;
    [SerializeField] private TMP_Text textTitlePlayer;
    [SerializeField] private GameObject selectedStripe;
    [SerializeField] private string profileId = "";
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(SelectCard);
        // The handler is removed again in OnDestroy, so a destroyed card is no longer called by
        // the event.
        MenuEvents.current.onSelectedCard += SelectThisCard ;
    }
    private void OnDestroy()
    {
        MenuEvents.current.onSelectedCard -= SelectThisCard ;
    }

    public void SelectThisCard()
    {
        selectedStripe.SetActive(true);
    }

    public void SelectThisCard(string profileId)
    {
        if (profileId == this.profileId)
        {
            selectedStripe.SetActive(true);
        }
        else
        {
            selectedStripe.SetActive(false);
        }
    }

    public string GetProfileId()
    {
        return profileId;
    }

    void SelectCard () {
        MenuEvents.current.DoSelectCard(profileId);
    }

    public string GetCardName()
    {
        return textPlayerName.text;
    }

    public void SetData(GameData data) {
    }

    public void SetCardInfo(GameData data, string playerKey) {
        textPlayerName.text = data.playerName;
        // The alias asset is loaded by name from Resources; an alias that doesn't resolve leaves
        // an empty title.
        MenuUnlockable alias = Resources.Load<MenuUnlockable>($"GameData/Aliases/{data.alias}");
        textTitlePlayer.text = (alias != null) ? alias.title : "";
        profileId = playerKey;

        //Load card images
        string avatarName = data.avatarName;
        string colorName = data.color;
        // Avatar and card sprites load by name from Resources; names that don't resolve fall back
        // to the "default" avatar and the "golden" card.
        Sprite avatarSprite = Resources.Load<Sprite>("Sprites/Avatars Static/" + avatarName);

        if (avatarSprite != null)
        {
            imageAvatar.sprite = avatarSprite;
        }
        else
        {
            imageAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatars Static/default");
        }

        Sprite colorSprite = Resources.Load<Sprite>("Sprites/Dancer Cards/Cards/" + colorName);
        if (colorSprite != null)
        {
            imageCard.sprite = colorSprite;
        }
        else
        {
            imageCard.sprite = Resources.Load<Sprite>("Sprites/Dancer Cards/Cards/golden");
        }

    }
    
}
