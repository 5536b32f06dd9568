using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using MongoDB.Bson;

/// <summary>
/// Menu to create the player's dancer card. This menu will automatically load when the player doesn't have any DancerCard saved on the
/// server (is new)
/// </summary>
public class MenuCreateProfile : MonoBehaviour, IDataPersistance
{
    //Private
    /// <summary>
    /// Gets and saves the name selected by the player from InputField.
    /// </summary>
    [SerializeField] private string playerCardName;
    /// <summary>
    /// Saves the currently selected avatar sprite path, it's updated by pressing the customization avatar buttons
    /// </summary>
    [SerializeField] private string avatarSelected;
    /// <summary>
    /// Saves the currently selected color theme path, it's updated by pressing the customization color buttons
    /// </summary>
    [SerializeField] private string colorSelected;
    /// <summary>Saves the currently selected background path, it's updated by pressing the customization background buttons</summary>
    [SerializeField] private string backgroundSelected;
    /// <summary>The holder for the buttons to change the card color variants</summary>
    [SerializeField] private GameObject colorPanel;
    /// <summary>The holder for the buttons to change avatars</summary>
    [SerializeField] private GameObject avatarPanel;
    /// <summary>The holder for the buttons to change backgrounds</summary>
    [SerializeField] private GameObject backgroundPanel;
    /// <summary>The button that when pressed will save the player's card data to the remote server.</summary>
    [SerializeField] private GameObject buttonSave;
    /// <summary>The RectTransform clipzone or image mask of the prefab avatar image.</summary>
    [SerializeField] private RectTransform avatarImage;
    /// <summary>The inputfield where the player writes their name.</summary>
    [SerializeField] private TMP_InputField inputName;
    /// <summary>The text object where the player's set name will be displayed.</summary>
    [SerializeField] private TextMeshProUGUI textPlayerName;
    [SerializeField] private TextMeshProUGUI textAlias;
    /// <summary>The RectTransform where the content displayed by the creation menu is, this rect is used to update it's scroll size when the contents unload or change dynamically</summary>
    [SerializeField] private RectTransform layoutForm;
    /// <summary>The RectTransform that displays the viewport, this also adapts it's size once the content changes as to not mess up with the rendering</summary>
    [SerializeField] private RectTransform layoutViewport;

    [Header("Colors")]
    [SerializeField] private ColorData currentColorData;
    [SerializeField] private Image imageCardOutline;
    [SerializeField] private Image imageCardAlias;
    [SerializeField] private Image imageShine1;
    [SerializeField] private Image imageShine2;
    [SerializeField] private UIGradient gradientCard;

    [Header("Background")]
    [SerializeField] private BackgroundData currentBackgroundData;
    [SerializeField] private Image backgroundFar;
    [SerializeField] private Image backgroundMedium;
    [SerializeField] private Image backgroundClose;

    [Header("Button Prefabs")]
    [SerializeField] private GameObject avatarButtonPrefab;
    [Header("Button Prefabs")]
    [SerializeField] private GameObject aliasButtonPrefab;
    [SerializeField] private GameObject unlockableButtonPrefab;
    [Header("Dialog Windows")]
    [SerializeField] private GameObject dialogWindowsInfo;

    [Header("Avatars")]
    [SerializeField] private GameObject avatarHolder;

    [Header("Menu Behaviour")]
    [SerializeField] private GameObject menuEditCard;
    [Header("Menu Behaviour")]
    [SerializeField] private GameObject menuDownloadInfo;

    [Header("Customization Data")]
    [SerializeField] private CustomizationData customizationData;

    private Dictionary<string, int> avatarsId = new Dictionary<string, int>();

    private bool cardCreated = false;
    private PlayerCard cardReference;

    #region Main Methods

    /// <summary>
    /// Assigns a function to the onSelectCustomization Action on MenuEvents.cs, the script restarts the menu by disabling it's components and sets default customization stytes. Also rebuilds the scroll rect base on UI changes on the scene
    /// </summary>
    void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so each enable cycle holds exactly one
        // subscription and buttons pressed while the menu is hidden do nothing here.
        MenuEvents.current.onSelectCustomizationElement += ChangeCustomization;

        // Resets the menu's position every time it is enabled.
        GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1100);

        // RestartCard runs its own flip on the same transform, in parallel with the flip
        // ChangeAvatar starts below; both swap content at the 0.25s mark.
        RestartCard();

        ChangeAvatar("manedwulf");

        // Background and color apply instantly, without a flip, so the card is already themed when
        // the avatar flip finishes.
        ChangeBackground("wulfgdl");
        ChangeColor("golden");

        SetPlayerData();

        inputName.text = "";

        // Layout sizes aren't final until the frame has been drawn, so the rebuild waits one
        // frame.
        StartCoroutine(WaitOneFrameThenRebuild());
    }

    private void SetPlayerData()
    {

        textPlayerName.text = "";
        // If the alias asset is missing, the alias text is left empty rather than showing the raw
        // code.
        string currentAlias = "alias_000";
        MenuUnlockable unlockable = Resources.Load<MenuUnlockable>("GameData/Aliases/" + currentAlias);

        currentAlias = unlockable != null ? unlockable.title : "";
        textAlias.text = currentAlias;

    }

    private void ChangeBackground(string backgroundName)
    {
        // An unknown background name falls back to "wulfgdl". If that asset is also missing, the
        // null checks below throw.
        BackgroundData bgFetch = Resources.Load<BackgroundData>("Customization/Backgrounds/" + backgroundName);
        if (bgFetch != null)
        {
            currentBackgroundData = bgFetch;
        }
        else
        {
            currentBackgroundData = Resources.Load<BackgroundData>("Customization/Backgrounds/" + "wulfgdl");
        }

        // A missing layer is made fully transparent instead of left alone, so no sprite from a
        // previous background shows through.
        if (currentBackgroundData.backgroundFar != null)
        {
            backgroundFar.color = Color.white;
            backgroundFar.sprite = currentBackgroundData.backgroundFar;
        }
        else
        {
            backgroundFar.color = new Color(1, 1, 1, 0);
        }

        if (currentBackgroundData.backgroundMedium != null)
        {
            backgroundMedium.color = Color.white;
            backgroundMedium.sprite = currentBackgroundData.backgroundMedium;
        }
        else
        {
            backgroundMedium.color = new Color(1, 1, 1, 0);
        }

        if (currentBackgroundData.backgroundClose != null)
        {
            backgroundClose.color = Color.white;
            backgroundClose.sprite = currentBackgroundData.backgroundClose;
        }
        else
        {
            backgroundClose.color = new Color(1, 1, 1, 0);
        }
    }

    /// <summary>
    /// Assigned by an Action event in MenuEvents.cs, function takes into account the type of customization to change.
    /// </summary>
    /// <param name="rewardType">The type of customization to change.</param>
    /// <param name="rewardCode">Either of the three (color, avatar background) customizations.</param>
    private void ChangeCustomization(string rewardType, string rewardCode)
    {
        // Every branch plays the same flip: turn the outline edge-on over 0.25s, snap to -90 so
        // the back half of the turn starts from the other side, swap the content in a callback
        // while the card is edge-on, then turn back to 0 over 0.25s. The change is therefore never
        // seen mid-swap.
        Sequence sequence = DOTween.Sequence();
        switch (rewardType)
        {
            case "color":
                colorSelected = rewardCode;
                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 90, 0), 0.25f));
                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, -90, 0), 0));

                // The callback reads the field when it fires, not rewardCode, so if a second color
                // is picked during the first half-turn, both pending callbacks apply the latest
                // choice.
                sequence.AppendCallback(() =>
                {
                    ChangeColor(colorSelected);
                });

                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 0, 0), 0.25f));
                break;

            case "background":
                backgroundSelected = rewardCode;
                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 90, 0), 0.25f));
                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, -90, 0), 0));

                sequence.AppendCallback(() =>
                {
                    ChangeBackground(backgroundSelected);
                });

                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 0, 0), 0.25f));
                break;

            case "avatar":
                avatarSelected = rewardCode;
                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 90, 0), 0.25f));
                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, -90, 0), 0));

                //By the time the card is rotated 90° all the avatars will be removed
                sequence.AppendCallback(() =>
                {
                    DisableAvatars();
                });

                //First we try to load the avatar as selected by the player in the customization step.
                //if it's not available, load the default one.
                GameObject selectedAvatar;
                // The prefab is resolved now, but only instantiated when the callback fires. An
                // unknown code falls back to "manedwulf"; if that also fails to load, Instantiate
                // gets null.
                GameObject avatarLoaded = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/" + rewardCode);

                if (avatarLoaded != null)
                {
                    selectedAvatar = avatarLoaded;
                }
                else
                {
                    selectedAvatar = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/" + "manedwulf");
                }


                sequence.AppendCallback(() =>
                {
                    Instantiate(selectedAvatar, avatarHolder.transform);
                });
                sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 0, 0), 0.25f));
                break;

            default: break;
        }
    }

    /// <summary>
    /// Rotates every part of the card and resets it's values.
    /// </summary>
    private void RestartCard()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 90, 0), 0.25f));
        sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, -90, 0), 0));

        //By the time the card is rotated 90° all the avatars will be removed
        sequence.AppendCallback(() =>
        {
            HideCardData();
        });

        sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 0, 0), 0.25f));
    }

    /// <summary>
    /// Destroys the avatar instanced on the avatar holder and resets default card values( gold outline,  player card name)
    /// </summary>
    private void HideCardData()
    {
        // Destroy is deferred to the end of the frame, so the child count and indices stay stable
        // while looping. DestroyImmediate here would shift the children and skip every other one.
        for (int i = 0, z = avatarHolder.transform.childCount; i < z; i++)
        {
            Destroy(avatarHolder.transform.GetChild(i).gameObject);
        }

        // Only the outline sprite is reset here; the outline tint set by ChangeColor is kept.
        imageCardOutline.sprite = Resources.Load<Sprite>("Sprites/Dancer Cards/Cards/" + "golden");
        textPlayerName.text = "";
    }

    /// <summary>
    /// Rebuilds the elements in the scroll rect so that they are better "aligned" meaning , the viwport is repositioned and resized to parent layoutgroup size
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitOneFrameThenRebuild()
    {
        yield return new WaitForEndOfFrame();
        // The content is rebuilt first so the viewport rebuild below reads the updated content
        // size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutForm);//This basically updates the elemnts on the scroll view base on the contents size
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutViewport);
        //This basically is needed to update the viewport and contentbox size, so that it matches the parent and no overflow is detected.
    }

    /// <summary>
    /// Hides card editor panel and enables next step
    /// </summary>
    public void Continue()
    {
        menuDownloadInfo.SetActive(true);
        menuEditCard.SetActive(false);
    }

    /// <summary>
    /// Closes confirm dialogs triggered by saving from the player's card
    /// </summary>
    /// <param name="dialog">Specific dialog window attached to the clicked save button invokation</param>
    private void ConfirmWindow(DialogWindowComponent dialog)
    {
        // The sound plays on the dialog's own AudioSource before the window closes.
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    /// <summary>Gather the data the player set for their dancer card and creates a savemodel that when is saved will write the data into the server.</summary>
    /// <remarks>
    /// Data fectched is the player's name, the player's chosen avatar, color. playerAlias, feedbackstyle, standstarstyle, Then saves the data created to the machine's local storage and then tries to save the to the remote server. It is also important to note that his is only run if it's the creation of a new card and not when it's loaded like when the player clicks on a different card event or logs in back into the game.
    /// </remarks>
    public void SaveCard()
    {
        bool didAddInfo = false;

        //CHECK OUT EMPTY TEXT
        if (inputName.text == "")
        {
            // The alert is parented to this menu so it draws above the card editor.
            GameObject alertWindow = Instantiate(dialogWindowsInfo, this.transform);
            var dialog = alertWindow.GetComponent<DialogWindowComponent>();
            dialog.textMessage.text = "Player Name cannot be empty";

            dialog.buttonConfirm.onClick.AddListener(() => { ConfirmWindow(dialog); });
        }
        //CHECK OUT MAXIMUM AMOUNT
        else if (inputName.text.Length > 16)
        {
            GameObject alertWindow = Instantiate(dialogWindowsInfo, this.transform);
            var dialog = alertWindow.GetComponent<DialogWindowComponent>();
            dialog.textMessage.text = "Your player name must be a maximum 16 characters";

            dialog.buttonConfirm.onClick.AddListener(() => { ConfirmWindow(dialog); });
        }
        else
        {
            PlayerCard newDancerCard = new PlayerCard();

            newDancerCard.username = inputName.text;

            newDancerCard.avatarName = avatarSelected;
            newDancerCard.colorName = colorSelected;
            newDancerCard.feedbackStyleName = "legacy";
            newDancerCard.musicName = "sommarjobb";
            // Same alias code that SetPlayerData shows on the preview card, so the saved card
            // matches what was displayed.
            newDancerCard.playerAlias = "alias_000";
            newDancerCard.starStyleName = "jdnext";
            newDancerCard.backgroundName = backgroundSelected;

            playerCardName = inputName.text;
            // SaveData only writes while cardCreated is true, so the card and the flag must be set
            // before SaveGame runs.
            cardReference = newDancerCard;

            cardCreated = true;
            DataPersistanceManager.instance.NewGame();
            DataPersistanceManager.instance.SaveGame();
            // Reports the profile now selected by the persistence manager, after the new data has
            // been saved.
            GlobalCallbacks.SetOnProfileChange(DataPersistanceManager.instance.GetSelectedProfileId());
            didAddInfo = true;
        }

        if (didAddInfo)
        {
            Continue();
        }

    }

    /// <summary>
    /// Required by IDataPersistance; this menu loads nothing.
    /// </summary>
    /// <param name="data"></param>
    public void LoadData(GameData data)
    {
    }
    /// <summary>
    /// Given the chance of creating a new card, the card created data is saved on the gamedata class that is syncronised and saved to the remote server. 
    /// </summary>
    /// <param name="data"></param>
    public void SaveData(ref GameData data)
    {
        // Acts once per created card: the flag is cleared at the end, so later saves of the game
        // leave these fields untouched.
        if (cardCreated)
        {
            Debug.Log("SAVING: " + playerCardName);
            data.playerName = cardReference.username;
            data.avatarName = cardReference.avatarName;
            data.color = cardReference.colorName;
            data.alias = cardReference.playerAlias;
            data.feedbackStyle = cardReference.feedbackStyleName;
            data.menuSong = cardReference.musicName;
            data.backgroundName = cardReference.backgroundName;

            //DEFAULTS, player should not need to modify this
            data.mojo = 0;
            data.starStyle = cardReference.starStyleName;

            cardCreated = false;
        }
    }

    #endregion


    #region Customization Work

    /// <summary>
    /// Instantiates and sets the avatar asset in the creation menu's editable card. It looks for the prefab in the avatars assets folder and places it in the card.
    /// </summary>
    /// <param name="avatarName">Name of the avatar prefab to fetch and instantiate.</param>
    private void ChangeAvatar(string avatarName)
    {
        GameObject selectedAvatar;
        avatarSelected = avatarName;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 90, 0), 0.25f));
        sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, -90, 0), 0));

        //By the time the card is rotated 90° all the avatars will be removed
        sequence.AppendCallback(() =>
      {
          DisableAvatars();
      });

        //First we try to load the avatar as selected by the player in the customization step.
        //if it's not available, load the default one.
        GameObject avatarLoaded = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/" + avatarName);

        if (avatarLoaded != null)
        {
            selectedAvatar = avatarLoaded;
        }
        else
        {
            selectedAvatar = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/" + "manedwulf");
        }

        sequence.AppendCallback(() =>
        {
            Instantiate(selectedAvatar, avatarHolder.transform);
        });

        sequence.Append(imageCardOutline.transform.DORotate(new Vector3(0, 0, 0), 0.25f));
    }

    /// <summary>
    /// Removes a player's avatar instanced on the card
    /// </summary>
    private void DisableAvatars()
    {
        // Safe to index with the cached count because Destroy only removes the children at the end
        // of the frame.
        for (int i = 0, z = avatarHolder.transform.childCount; i < z; i++)
        {
            Destroy(avatarHolder.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Removes the subscription to the onSelectedCustomization action event.
    /// </summary>
    void OnDisable()
    {
        MenuEvents.current.onSelectCustomizationElement -= ChangeCustomization;
    }

    private void Awake()
    {
        // This is to make the General Allocation Action Events for Customizations
        int i = 0;
        // Ids follow the enumeration order of StateDataController.avatars, starting at 0. Add
        // throws if a key appears twice.
        foreach (var avatar in StateDataController.avatars)
        {
            avatarsId.Add(avatar.Key, i);
            i++;
        }

    }
    private void Start()
    {
        // Mirrors every keystroke onto the preview card; the value is only checked when saving.
        inputName.onValueChanged.AddListener(delegate { SetName(inputName.text); });
        buttonSave.GetComponent<Button>().onClick.AddListener(SaveCard);
        // Start runs once per component, so the buttons are built a single time even though
        // OnEnable runs on every reopen.
        CreateButtons();
    }

    private void CreateButtons()
    {
        foreach (MenuUnlockable unlockable in customizationData.GetColors())
        {
            // Only unlocked items get a button; locked ones are never listed in this menu.
            if (unlockable.unlocked)
            {
                GameObject currentButton = Instantiate(unlockableButtonPrefab, colorPanel.transform);
                ButtonMenuUnlockable unlockableButton = currentButton.GetComponent<ButtonMenuUnlockable>();
                // The type string must match a case in ChangeCustomization, or the click is
                // ignored by the default branch.
                unlockableButton.SetRewardData("color", unlockable.codeName, unlockable.title, unlockable.description, unlockable.price, unlockable.unlocked, unlockable.image);
            }
        }


        foreach (MenuUnlockable unlockable in customizationData.GetAvatars())
        {
            if (unlockable.unlocked)
            {
                GameObject currentButton = Instantiate(unlockableButtonPrefab, avatarPanel.transform);
                ButtonMenuUnlockable unlockableButton = currentButton.GetComponent<ButtonMenuUnlockable>();
                unlockableButton.SetRewardData("avatar", unlockable.codeName, unlockable.title, unlockable.description, unlockable.price, unlockable.unlocked, unlockable.image);
            }
        }

        //set background

        foreach (MenuUnlockable unlockable in customizationData.GetBackgrounds())
        {
            if (unlockable.unlocked)
            {
                GameObject currentButton = Instantiate(unlockableButtonPrefab, backgroundPanel.transform);
                ButtonMenuUnlockable unlockableButton = currentButton.GetComponent<ButtonMenuUnlockable>();
                unlockableButton.SetRewardData("background", unlockable.codeName, unlockable.title, unlockable.description, unlockable.price, unlockable.unlocked, unlockable.image);
            }
        }

    }

    /// <summary>
    /// Sets the new name to be displayed and saved on the created card
    /// </summary>
    /// <param name="text"></param>
    private void SetName(string text)
    {
        textPlayerName.text = text;
    }

    /// <summary>
    /// Sets the color of the main elements on the card. Including names and border
    /// </summary>
    /// <param name="colorName">Name of the color to be called as an asset and applied on the card.</param>
    private void ChangeColor(string colorName)
    {
        // An unknown color name falls back to "golden". If that asset is also missing, the
        // assignments below throw.
        ColorData colorFetched = Resources.Load<ColorData>("Customization/Colors/" + colorName);
        if (colorFetched != null)
        {
            currentColorData = colorFetched;
        }
        else
        {
            currentColorData = Resources.Load<ColorData>("Customization/Colors/" + "golden");
        }

        imageCardOutline.color = currentColorData.gadientMainBright;
        imageCardAlias.color = currentColorData.gadientSecondaryDark;
        // Assigning color overwrites alpha, so the fade with duration 0 sets the alpha straight
        // afterwards. Reversing these two lines would lose the transparency.
        imageCardAlias.DOFade(0.5f, 0);

        imageShine1.color = currentColorData.general;
        imageShine1.DOFade(0.4f, 0);

        imageShine2.color = currentColorData.general;
        imageShine2.DOFade(0.4f, 0);

        gradientCard.m_color1 = currentColorData.gadientMainDark;
        gradientCard.m_color2 = currentColorData.gadientMainBright;

        // Turning the component off and on re-runs its OnDisable/OnEnable, so the new gradient
        // colors take effect right away.
        gradientCard.enabled = false;
        gradientCard.enabled = true;


    }
    #endregion

}
