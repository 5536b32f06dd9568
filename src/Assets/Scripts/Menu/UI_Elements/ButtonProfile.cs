/*
 * Displays the current profile's name, avatar and colour gradient from the saved game data. It
 * refreshes on every enable and whenever GlobalCallbacks.Callback_ChangeProfile fires.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonProfile : MonoBehaviour
{
    [SerializeField]
    Image imageAvatar, imageGradient;
    [SerializeField]
    TMP_Text textPlayerName;

    private void OnEnable()
    {
        SetProfileInfo();
    }
    // Start is called before the first frame update
    void Start()
    {
        GlobalCallbacks.Callback_ChangeProfile += ChangeData;
    }

    private void OnDestroy()
    {
        GlobalCallbacks.Callback_ChangeProfile -= ChangeData;
    }

    /// <summary>
    /// The player id is ignored; the current game data is read again instead.
    /// </summary>
    private void ChangeData(string playerId)
    {
        SetProfileInfo();
    }

    /// <summary>
    /// Sprites are looked up in Resources by the saved names; a missing avatar falls back to
    /// "default" and a missing gradient to "golden".
    /// </summary>
    public void SetProfileInfo(){
        GameData data = (GameData)DataPersistanceManager.instance.GetCurrentGameData();
        
        textPlayerName.text = data.playerName;

        Sprite avatarSprite = Resources.Load<Sprite>("Sprites/Avatar Profiles/" + data.avatarName);

        if(avatarSprite != null){
            imageAvatar.sprite = avatarSprite;
        }else{
            imageAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatar Profiles/default");
        }

        Sprite gradientSprite = Resources.Load<Sprite>("Sprites/Gradients/" + data.color);
        if(gradientSprite != null){
            imageGradient.sprite = gradientSprite;
        }else{
            imageGradient.sprite = Resources.Load<Sprite>("Sprites/Gradients/golden");
        }
    }
}
