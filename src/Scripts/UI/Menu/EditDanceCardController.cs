/*
 * Drives the dancer card editor panel, used both to create a new profile and to edit the current
 * one. On enable it picks the starting data by mode, rebuilds the reward buttons in seven
 * customization panels and slides the panel into view. At the end of that frame it raises a
 * selection event for each category. ChangeCustomization handles those events and later button
 * clicks: it stores the chosen code names and redraws the avatar, colours, background, stars and
 * feedback previews. SaveCard validates the name, puts the choices into a PlayerCard and asks
 * DataPersistanceManager to save, and SaveData then copies that card into the game data once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditDanceCardController : MonoBehaviour, IDataPersistance
{
    // Profile info
    [SerializeField] private string playerCardName;
    /// <summary>
    /// Code names chosen in the editor, set by ChangeCustomization and ChangeAvatar; SaveCard
    /// copies them into the PlayerCard it builds.
    /// </summary>
    [SerializeField] private string avatarSelected;
    [SerializeField] private string backgroundSelected;
    [SerializeField] private string feedbackStyleSelected;
    [SerializeField] private string starStyleSelected;
    [SerializeField] private string colorSelected;
    [SerializeField] private string aliasSelected;
    [SerializeField] private string musicSelected;
    
    // Customization panels
    [SerializeField] private GameObject aliasesPanel;
    [SerializeField] private GameObject colorPanel;
    [SerializeField] private GameObject avatarPanel;
    [SerializeField] private GameObject backgroundPanel;
    [SerializeField] private GameObject stylePanel;
    [SerializeField] private GameObject starPanel;
    [SerializeField] private GameObject musicPanel;
    
    // Cards menu
    [SerializeField] private GameObject dancerCardsMenu;

    private string previousName = "";

    /// <summary>
    /// Profile data the buttons and previews are built from: defaults in create mode,
    /// StateDataController.currentGameData in edit mode.
    /// </summary>
    GameData gameData = new();
    
    [SerializeField] private TMP_InputField inputName;
    
    // Create/Edit mode
    [SerializeField] public string mode;

    /// <summary>
    /// Maps each avatar key in StateDataController.avatars to its position in that enumeration,
    /// filled once in Awake.
    /// </summary>
    Dictionary<string, int> avatarsId = new();

    /// <summary>
    /// When true, a successful create also raises DoCreateCard; CloseMenu resets it to false.
    /// </summary>
    [SerializeField] public bool isFirstProfile;

    [SerializeField] private TextMeshProUGUI textPlayerName;
    [SerializeField] private TextMeshProUGUI textAlias;
    
    // Save button
    [Header("Button Actions")]
    [SerializeField] private GameObject buttonSave;
    [SerializeField] private GameObject buttonCancel;
    [SerializeField] private GameObject buttonDelete;

    // Button for rewards
    [Header("Button Prefabs")]
    [SerializeField] private GameObject aliasButtonPrefab;
    [SerializeField] private GameObject avatarButtonPrefab;
    [SerializeField] private GameObject unlockableButtonPrefab;
    
    private Sequence sequencePattern;

    [Header("Dialog Windows")] 
    [SerializeField] private GameObject dialogWindowsDelete;
    [SerializeField] private GameObject dialogWindowsInfo;

    [Header("Avatars")]
    [SerializeField] private GameObject avatarHolder;

    [Header("Customization Data")] 
    [SerializeField] private CustomizationData customizationData;
    [Header("Colors")]

    [SerializeField] private ColorData currentColorData;
    [SerializeField] private UIGradient gradientColorProfile;
    [SerializeField] private UIGradient gradientPlatformLight;
    [SerializeField] private Image bubbleStars;

    [Header("Background")] 
    [SerializeField] private BackgroundData currentBackgroundData;
    
    [SerializeField] private Image backgroundFar;
    [SerializeField] private Image backgroundMedium;

    [Header("Stars Preview")] 
    [SerializeField] private Transform starsHolder;
    [SerializeField] private StarStyle currentStarStyle;

    [Header("Feedback Preview")] 
    [SerializeField] private Transform feedbackPreviewHolder;
    [SerializeField] private ScoringStyle currentScoringStyle;

    private bool animateFeedback;
    /// <summary>
    /// Set together with cardReference by SaveCard, and cleared by SaveData after one copy, so a
    /// save with no new card leaves the data untouched.
    /// </summary>
    private bool cardCreated;
    private PlayerCard cardReference; 
    
    [Header("Rewards Info")]
    [SerializeField] private TextMeshProUGUI textRewardName;
    [SerializeField] private TextMeshProUGUI textRewardDescription;
    [SerializeField] private TextMeshProUGUI textRewardsCount;

    private void OnEnable()
    {
        MenuEvents.current.onSelectCustomizationElement += ChangeCustomization;
        MenuEvents.current.onSidebarButtonClick += OpenMenu;
        MenuEvents.current.OnSectionButtonClick += ButtonSelected;
        MenuEvents.current.OnHoverRewardButton += ShowRewardInfo;
        
        // Starts each opening with the static feedback frame, not the looping preview.
        animateFeedback = false;
        
        // Only "create" and "edit" are handled; any other value leaves gameData and the delete
        // button as they were.
        switch (this.mode)
        {
            case "create":
                // A card being created has nothing to delete, so the delete button is hidden.
                buttonDelete.SetActive(false);
                // Fresh defaults for a new card; every category needs a code name so CreateButtons
                // and SelectData have something to mark as selected.
                gameData = new GameData()
                {
                    alias = "alias_000",
                    avatarName = "manedwulf",
                    backgroundName = "wulfgdl",
                    color = "golden",
                    menuSong = "sommarjobb",
                    feedbackStyle = "legacy",
                    starStyle = "jdnext"
                };
                break;
            case "edit":
                buttonDelete.SetActive(true);
                gameData = StateDataController.currentGameData;
                break;
        }
        
        // Destroy previous instances of button
        DestroyButtons();
        
        // Create big buttons
        CreateButtons();

        // Clears the hover info left from the last time the panel was open.
        textRewardName.text = "";
        textRewardDescription.text = "";

        // Slide Animation
        GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1100);
        // Starts 1100 units below its resting place and eases up to y = 0 over one second.
        GetComponent<RectTransform>().DOAnchorPosY(0, 1).SetEase(Ease.OutQuad);
        MenuEvents.current.DoShowMojo();
        // Filling the preview waits for the end of this frame, after the buttons destroyed by
        // DestroyButtons are really gone.
        StartCoroutine(WaitOneFrameThenRebuild());
    }

    private void OnDisable()
    {
        sequencePattern.Kill();
        // Removes each handler added in OnEnable, so enabling the panel again does not register
        // them twice.
        MenuEvents.current.onSelectCustomizationElement -= ChangeCustomization;
        MenuEvents.current.onSidebarButtonClick -= OpenMenu;
        MenuEvents.current.OnSectionButtonClick -= ButtonSelected;
        MenuEvents.current.OnHoverRewardButton -= ShowRewardInfo;
    }

    // Add listener events to inputs and buttons
    void Start()
    {
        // Listeners are added once per component lifetime here, unlike the event handlers, which
        // are added and removed on every enable and disable.
        inputName.onValueChanged.AddListener(SetName);
        
        buttonSave.GetComponent<Button>().onClick.AddListener(SaveCard);
        buttonDelete.GetComponent<Button>().onClick.AddListener(DeleteProfile);
        buttonCancel.GetComponent<Button>().onClick.AddListener(CancelEdit);
    }
    
    /// <summary>
    /// Clears the old reward buttons from all seven panels before CreateButtons fills them again.
    /// Destroy only takes effect at the end of the frame, so childCount and the child indices stay
    /// valid while the loop runs.
    /// </summary>
    private void DestroyButtons()
    {

        for (int i = 0; i < aliasesPanel.transform.childCount; i++)
        {
            Destroy(aliasesPanel.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < colorPanel.transform.childCount; i++)
        {
            Destroy(colorPanel.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < avatarPanel.transform.childCount; i++)
        {
            Destroy(avatarPanel.transform.GetChild(i).gameObject);
        }
        
        for (int i = 0; i < backgroundPanel.transform.childCount; i++)
        {
            Destroy(backgroundPanel.transform.GetChild(i).gameObject);
        }
        
        for (int i = 0; i < stylePanel.transform.childCount; i++)
        {
            Destroy(stylePanel.transform.GetChild(i).gameObject);
        }
 
        for (int i = 0; i < starPanel.transform.childCount; i++)
        {
            Destroy(starPanel.transform.GetChild(i).gameObject);
        }
        
        for (int i = 0; i < musicPanel.transform.childCount; i++)
        {
            Destroy(musicPanel.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Builds one ButtonReward per unlockable in seven categories: aliases, colors, avatars,
    /// backgrounds, scoring effects, star styles and menu tracks. Each button is marked selected
    /// when its code name matches gameData, marked unlocked when it is in the matching unlocked
    /// list, and given VIP status if it is a VIP reward. The counters feed the "unlocked/total"
    /// label at the end.
    /// </summary>
    private void CreateButtons()
    {
        int totalItems = 0;
        int totalUnlocked = 0;
        // Aliases
        foreach(MenuUnlockable menuUnlockable in customizationData.GetAliases())
        {
            GameObject btn = Instantiate(aliasButtonPrefab, aliasesPanel.transform);
            // Aliases use their own prefab and SetRewardAlias, which takes no description or
            // image.
            btn.GetComponent<ButtonReward>().SetRewardAlias("alias", menuUnlockable.codeName, menuUnlockable.title, menuUnlockable.price, menuUnlockable.unlocked);

            // The counter goes up here for items flagged unlocked in the asset, and again below
            // for items in the profile's unlocked list, so an item that is both adds two.
            if (menuUnlockable.unlocked)
            {
                totalUnlocked++;
            }

            // Default
            if (gameData.alias == menuUnlockable.codeName)
            {
                btn.GetComponent<ButtonReward>().SetSelectedReward();
            }

            if (gameData.unlockedAliases.Contains(menuUnlockable.codeName))
            {
                totalUnlocked++;
                btn.GetComponent<ButtonReward>().SetUnlocked();
            }

            if (menuUnlockable.vipReward)
            {
                // The current VIP check result is handed to the button, which decides how to show
                // it.
                btn.GetComponent<ButtonReward>().SetVIPStatus(StateDataController.CheckForVipStatus());
            }
            
            totalItems++;
        }
        
        // Colors
        foreach (MenuUnlockable menuUnlockable in customizationData.GetColors())
        {
            GameObject btn = Instantiate(unlockableButtonPrefab, colorPanel.transform);
            btn.GetComponent<ButtonReward>().SetRewardData("color", menuUnlockable.codeName, menuUnlockable.title, menuUnlockable.description, menuUnlockable.price, menuUnlockable.unlocked, menuUnlockable.image);
            
            if (menuUnlockable.unlocked)
            {
                totalUnlocked++;
            }
            
            // Default
            if (gameData.color == menuUnlockable.codeName)
            {
                btn.GetComponent<ButtonReward>().SetSelectedReward();
            }

            if (gameData.unlockedColors.Contains(menuUnlockable.codeName))
            {
                btn.GetComponent<ButtonReward>().SetUnlocked();
                totalUnlocked++;
            }
            
            if (menuUnlockable.vipReward)
            {
                btn.GetComponent<ButtonReward>().SetVIPStatus(StateDataController.CheckForVipStatus());
            }
            
            totalItems++;
        }
        
        // Avatars
        foreach (MenuUnlockable menuUnlockable in customizationData.GetAvatars())
        {
            GameObject btn = Instantiate(avatarButtonPrefab, avatarPanel.transform);
            btn.GetComponent<ButtonReward>().SetRewardData("avatar", menuUnlockable.codeName, menuUnlockable.title, menuUnlockable.description, menuUnlockable.price, menuUnlockable.unlocked, menuUnlockable.image);

            if (menuUnlockable.unlocked)
            {
                totalUnlocked++;
            }
            
            // Default
            if (gameData.avatarName == menuUnlockable.codeName)
            {
                btn.GetComponent<ButtonReward>().SetSelectedReward();
            }

            if (gameData.unlockedAvatars.Contains(menuUnlockable.codeName))
            {
                btn.GetComponent<ButtonReward>().SetUnlocked();
                totalUnlocked++;
            }

            if (menuUnlockable.vipReward)
            {
                btn.GetComponent<ButtonReward>().SetVIPStatus(StateDataController.CheckForVipStatus());
            }
            
            totalItems++;
        }
        
        foreach (MenuUnlockable menuUnlockable in customizationData.GetBackgrounds())
        {
            GameObject btn = Instantiate(unlockableButtonPrefab, backgroundPanel.transform);
            btn.GetComponent<ButtonReward>().SetRewardData("background", menuUnlockable.codeName, menuUnlockable.title, menuUnlockable.description, menuUnlockable.price, menuUnlockable.unlocked, menuUnlockable.image);
            
            if (menuUnlockable.unlocked)
            {
                totalUnlocked++;
            }
            
            // Default
            if (gameData.backgroundName == menuUnlockable.codeName)
            {
                btn.GetComponent<ButtonReward>().SetSelectedReward();
            }

            if (gameData.unlockedBackgrounds.Contains(menuUnlockable.codeName))
            {
                btn.GetComponent<ButtonReward>().SetUnlocked();
                totalUnlocked++;
            }

            if (menuUnlockable.vipReward)
            {
                btn.GetComponent<ButtonReward>().SetVIPStatus(StateDataController.CheckForVipStatus());
            }
            
            totalItems++;
        }
        
        foreach (MenuUnlockable menuUnlockable in customizationData.GetScoringEffects())
        {
            GameObject btn = Instantiate(unlockableButtonPrefab, stylePanel.transform);
            btn.GetComponent<ButtonReward>().SetRewardData("scoring-effect", menuUnlockable.codeName, menuUnlockable.title, menuUnlockable.description, menuUnlockable.price, menuUnlockable.unlocked, menuUnlockable.image);
            
            if (menuUnlockable.unlocked)
            {
                totalUnlocked++;
            }
            
            // Default
            if (gameData.feedbackStyle == menuUnlockable.codeName)
            {
                btn.GetComponent<ButtonReward>().SetSelectedReward();
            }
            
            if (gameData.unlockedScoringEffects.Contains(menuUnlockable.codeName))
            {
                btn.GetComponent<ButtonReward>().SetUnlocked();
                totalUnlocked++;
            }

            if (menuUnlockable.vipReward)
            {
                btn.GetComponent<ButtonReward>().SetVIPStatus(StateDataController.CheckForVipStatus());
            }
            
            totalItems++;
        }
        
        foreach (MenuUnlockable menuUnlockable in customizationData.GetStarStyles())
        {
            GameObject btn = Instantiate(unlockableButtonPrefab, starPanel.transform);
            btn.GetComponent<ButtonReward>().SetRewardData("star-style", menuUnlockable.codeName, menuUnlockable.title, menuUnlockable.description, menuUnlockable.price, menuUnlockable.unlocked, menuUnlockable.image);

            if (menuUnlockable.unlocked)
            {
                totalUnlocked++;
            }
            
            // Default
            if (gameData.starStyle == menuUnlockable.codeName)
            {
                btn.GetComponent<ButtonReward>().SetSelectedReward();
            }
            
            if (gameData.unlockedStarStyles.Contains(menuUnlockable.codeName))
            {
                btn.GetComponent<ButtonReward>().SetUnlocked();
                totalUnlocked++;
            }

            if (menuUnlockable.vipReward)
            {
                btn.GetComponent<ButtonReward>().SetVIPStatus(StateDataController.CheckForVipStatus());
            }
            
            totalItems++;
        }
        
        foreach (MenuUnlockable menuUnlockable in customizationData.GetMenuTracks())
        {
            GameObject btn = Instantiate(unlockableButtonPrefab, musicPanel.transform);
            btn.GetComponent<ButtonReward>().SetRewardData("menu-track", menuUnlockable.codeName, menuUnlockable.title, menuUnlockable.description, menuUnlockable.price, menuUnlockable.unlocked, menuUnlockable.image);

            if (menuUnlockable.unlocked)
            {
                totalUnlocked++;
            }
            
            // Default
            if (gameData.menuSong == menuUnlockable.codeName)
            {
                btn.GetComponent<ButtonReward>().SetSelectedReward();
            }
            
            if (gameData.unlockedTracks.Contains(menuUnlockable.codeName))
            {
                btn.GetComponent<ButtonReward>().SetUnlocked();
                totalUnlocked++;
            }

            if (menuUnlockable.vipReward)
            {
                btn.GetComponent<ButtonReward>().SetVIPStatus(StateDataController.CheckForVipStatus());
            }
            
            totalItems++;
        }

        // Shows the tally as "unlocked/total", for example "12/40".
        textRewardsCount.text = totalUnlocked + "/" + totalItems.ToString();

        // The count turns yellow only when the two numbers are equal, for example 40/40; otherwise
        // it stays white.
        if (totalUnlocked == totalItems)
        {
            textRewardsCount.color = Color.yellow;
        } else
        {
            textRewardsCount.color = Color.white;
        }
    }

    /// <summary>
    /// Empties the preview: removes the avatar instances, resets the colours to golden and clears
    /// the name and alias labels.
    /// </summary>
    private void HideCardData()
    {
        // Destroy Avatar
        int totalChildAvatar = avatarHolder.transform.childCount;
        for (int i = 0; i < totalChildAvatar; i++)
        {
            Destroy(avatarHolder.transform.GetChild(i).gameObject);
        }
        
        ChangeColor("golden");
        this.textPlayerName.text = "";
        this.textAlias.text = "";
    }

    /// <summary>
    /// Fills the editor once the frame has ended. Setting inputName.text also fires onValueChanged,
    /// so SetName copies the name into the preview label.
    /// </summary>
    IEnumerator WaitOneFrameThenRebuild()
    {
        yield return new WaitForEndOfFrame();

        if (this.mode == "edit")
        {
            var profileData = StateDataController.currentGameData;

            this.inputName.text = profileData.playerName;
            
            SelectData();
        }
        else
        {
            this.inputName.text = "";
            
            // Empty strings fall back to the default "jdnext" stars and "legacy" feedback;
            // SelectData then draws them again from gameData.
            ShowStars("");
            ShowFeedback("");
            
            SelectData();
        }
    }

    /// <summary>
    /// Closes the editor: it resets the cards menu, reports the selected profile if there is one,
    /// and slides the panel 1100 units down over one second. The GameObject is deactivated only
    /// when the tween completes, and that runs OnDisable.
    /// </summary>
    public void CloseMenu()
    {
        isFirstProfile = false;
        
        // reset
        dancerCardsMenu.GetComponent<DancerCardsMenu>().RestartMenu();
        // With no selected profile id, no profile change is reported.
        if (StateDataController.selectedProfileId != null)
        {
            GlobalCallbacks.SetOnProfileChange(StateDataController.selectedProfileId);
        }
        
        GetComponent<RectTransform>().DOAnchorPosY(-1100, 1).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Shared handler for dialog buttons that only need to play the dialog's sound and close it.
    /// </summary>
    void ConfirmWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    /// <summary>
    /// Asks before throwing away changes; it reuses the delete dialog prefab with new texts.
    /// Confirming closes the editor without saving, and cancelling only closes the dialog.
    /// </summary>
    void CancelEdit()
    {
        GameObject dialogObject = Instantiate(this.dialogWindowsDelete, transform);
        DialogWindowComponent dialog = dialogObject.GetComponent<DialogWindowComponent>();
        
        dialog.textMessage.text = "<b><color=#FFFF00>Discard unsaved changes?</color></b> \n If you proceed, you will lose all the changes you've made.";
        dialog.buttonConfirm.onClick.AddListener(() => ConfirmCancel(dialog));
        dialog.textButtonConfirm.text = "Discard Changes";
        dialog.buttonCancel.onClick.AddListener(() => ConfirmWindow(dialog));
        dialog.textButtonCancel.text = "Keep Editing";
    }

    void ConfirmCancel(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
        CloseMenu();
    }

    // Save player name and avatar
    public void SaveCard()
    {
        bool isCardSaved = false;
        
        DancerCardsMenu dancerCardsMenu = this.dancerCardsMenu.GetComponent<DancerCardsMenu>();

        if (this.inputName.text == "")
        {
            GameObject dialogObject = Instantiate(this.dialogWindowsInfo, transform);
            DialogWindowComponent dialog = dialogObject.GetComponent<DialogWindowComponent>();
            
            dialog.textMessage.text = "Player Name cannot be empty";
            dialog.buttonConfirm.onClick.AddListener(() => ConfirmWindow(dialog));
        } else if (this.inputName.text.Length > 16)
        {
            GameObject dialogObject = Instantiate(this.dialogWindowsInfo, transform);
            DialogWindowComponent dialog = dialogObject.GetComponent<DialogWindowComponent>();
            
            dialog.textMessage.text = "Your player name must be a maximum 16 characters";
            dialog.buttonConfirm.onClick.AddListener(() => ConfirmWindow(dialog));
        }
        else
        {
            // The uniqueness check runs only when the typed name differs from playerCardName, so a
            // card that keeps its own name is not reported as a duplicate of itself.
            if (this.inputName.text != playerCardName)
            {
                var nameIsRepeated = false;
                // Check if we already have a username
                foreach (var profile in StateDataController.profilesGameData)
                {
                    if (this.inputName.text == profile.Value.playerName)
                    {
                        GameObject dialogObject = Instantiate(this.dialogWindowsInfo, transform);
                        DialogWindowComponent dialog = dialogObject.GetComponent<DialogWindowComponent>();
            
                        dialog.textMessage.text = "A Dancer Card with this name already exists";
                        dialog.buttonConfirm.onClick.AddListener(() => ConfirmWindow(dialog));

                        nameIsRepeated = true;
                    }
                }

                if (!nameIsRepeated)
                {
                    switch (this.mode)
                    {
                        case "edit":
                            PlayerCard card = new PlayerCard()
                            {
                                username = this.inputName.text,
                                avatarName = this.avatarSelected,
                                backgroundName = this.backgroundSelected,
                                colorName = this.colorSelected,
                                feedbackStyleName = this.feedbackStyleSelected,
                                starStyleName = this.starStyleSelected,
                                playerAlias = this.aliasSelected,
                                musicName = musicSelected
                            };
                
                            // cardReference and cardCreated are what SaveData reads, so both are
                            // set before SaveGame is called.
                            this.playerCardName = this.inputName.text;
                            this.cardReference = card;
                            cardCreated = true;
                            DataPersistanceManager.instance.SaveGame();
                            // The chosen menu track is also kept in PlayerPrefs under
                            // "lastMenuSong", separate from the profile data.
                            PlayerPrefs.SetString("lastMenuSong", musicSelected);
                
                            isCardSaved = true;
                            break;
                        
                        case "create":
                            PlayerCard cardCreate = new PlayerCard()
                            {
                                username = this.inputName.text,
                                avatarName = this.avatarSelected,
                                backgroundName = this.backgroundSelected,
                                colorName = this.colorSelected,
                                feedbackStyleName = this.feedbackStyleSelected,
                                starStyleName = this.starStyleSelected,
                                musicName = musicSelected,
                                playerAlias = this.aliasSelected
                            };
                
                            this.playerCardName = this.inputName.text;
                            this.cardReference = cardCreate;
                            this.cardCreated = true;
                            
                            // Create mode calls NewGame before SaveGame.
                            DataPersistanceManager.instance.NewGame();
                            DataPersistanceManager.instance.SaveGame();
                            PlayerPrefs.SetString("lastMenuSong", musicSelected);
                
                            // Only a first profile raises the create card event.
                            if (isFirstProfile)
                            {
                                MenuEvents.current.DoCreateCard();
                            }

                            isCardSaved = true;
                            break;
                    }
                }
            } else
            {
                // Name unchanged: saves directly in either mode, skipping the duplicate check.
                PlayerCard card = new PlayerCard()
                {
                    username = this.inputName.text,
                    avatarName = this.avatarSelected,
                    backgroundName = this.backgroundSelected,
                    colorName = this.colorSelected,
                    feedbackStyleName = this.feedbackStyleSelected,
                    starStyleName = this.starStyleSelected,
                    musicName = musicSelected,
                                playerAlias = this.aliasSelected

                };
                
                this.playerCardName = this.inputName.text;   
                this.cardReference = card;
                this.cardCreated = true;
                
                DataPersistanceManager.instance.SaveGame();
                PlayerPrefs.SetString("lastMenuSong", musicSelected);
                
                isCardSaved = true;
            }
            
            // Show confirmation
            if (isCardSaved)
            {
                GameObject dialogObject = Instantiate(this.dialogWindowsInfo, transform);
                DialogWindowComponent dialog = dialogObject.GetComponent<DialogWindowComponent>();
            
                dialog.textMessage.text = "Profile Saved!";
                dialog.buttonConfirm.onClick.AddListener(() =>
                {
                    ConfirmWindow(dialog);
                    CloseMenu();
                });
            }
        }
    }
    
    /// <summary>
    /// Nothing is read on load; the editor takes its starting data in OnEnable.
    /// </summary>
    public void LoadData(GameData data) { }

    /// <summary>
    /// Copies the pending card into the game data only while cardCreated is set, then clears the
    /// flag. Each saved card is written once, and other saves pass through unchanged.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        if (this.cardCreated == true)
        {
            Debug.Log("SAVING: " + this.playerCardName);
            data.playerName = this.cardReference.username;
            data.avatarName = this.cardReference.avatarName;
            data.backgroundName = this.cardReference.backgroundName;
            data.color = this.cardReference.colorName;
            data.alias = this.cardReference.playerAlias;
            data.feedbackStyle = this.cardReference.feedbackStyleName;
            data.starStyle = this.cardReference.starStyleName;
            data.menuSong = this.cardReference.musicName;
            this.cardCreated = false;
        }
    }

    /// <summary>
    /// Records the avatar and swaps the preview model. The DOTween sequence runs its callbacks in
    /// the order appended, so the old avatars are destroyed before the new prefab is added under
    /// avatarHolder.
    /// </summary>
    private void ChangeAvatar(string avatarName)
    {
        avatarSelected = avatarName;
        
        Sequence mySequence = DOTween.Sequence();
        
        mySequence.AppendCallback(DisableAvatars);
        GameObject selectedAvatar = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/" + avatarName);
        // A code name with no prefab under Resources falls back to the "manedwulf" avatar, so the
        // holder is never left empty.
        if (selectedAvatar == null)
        {
            selectedAvatar = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/manedwulf");
        }

        mySequence.AppendCallback(() => { Instantiate(selectedAvatar, avatarHolder.transform); });
    }

    // Disable all avatars
    private void DisableAvatars()
    {
        // The child count is read before the loop; because Destroy is deferred, GetChild(i) still
        // finds every original child.
        int totalChildAvatar = avatarHolder.transform.childCount;
        for (int i = 0; i < totalChildAvatar; i++)
        {
            Destroy(avatarHolder.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Raises a selection event for each of the seven categories from gameData.
    /// ChangeCustomization, subscribed in OnEnable, handles them and stores the code names SaveCard
    /// will use, even when the user changes nothing.
    /// </summary>
    private void SelectData()
    {

        MenuEvents.current.DoSelectCustomizationElement("alias", gameData.alias);
        MenuEvents.current.DoSelectCustomizationElement("color", gameData.color);
        MenuEvents.current.DoSelectCustomizationElement("avatar", gameData.avatarName);
        MenuEvents.current.DoSelectCustomizationElement("background", gameData.backgroundName);
        MenuEvents.current.DoSelectCustomizationElement("star-style", gameData.starStyle);
        MenuEvents.current.DoSelectCustomizationElement("scoring-effect", gameData.feedbackStyle);
        MenuEvents.current.DoSelectCustomizationElement("menu-track", gameData.menuSong);
        
        // The scoring effect event above only swaps currentScoringStyle, so ShowFeedback below is
        // what redraws the static feedback frame.
        ChangeAvatar(gameData.avatarName);
        
        this.textPlayerName.text = this.inputName.text;
        
        ShowStars(gameData.starStyle);
        ShowFeedback(gameData.feedbackStyle);
    }

    /// <summary>
    /// Loads a StarStyle from Resources and rebuilds the four star slots. starsHolder must have at
    /// least four children, each a slot holding one preview. An empty name means "jdnext"; an
    /// unknown name leaves the current preview as it is.
    /// </summary>
    private void ShowStars(string starStyle)
    {
        if (starStyle == "")
        {
            starStyle = "jdnext";
        }
        
        StarStyle style = Resources.Load<StarStyle>("Customization/StarStyles/" + starStyle);
        
        if (style != null)
        {
            this.currentStarStyle = style;
            
            // Destroy Stars for preview
            int totalChildrenStarStyle = starsHolder.childCount;
            for (int i = 0; i < totalChildrenStarStyle; i++)
            {
                // The grandchildren are cleared, which keeps the slot objects themselves for the
                // new stars.
                int totalChildrenStarStylePanel = starsHolder.GetChild(i).childCount;

                for (int j = 0; j < totalChildrenStarStylePanel; j++)
                {
                    Destroy(starsHolder.GetChild(i).GetChild(j).gameObject);
                }
            }
            
            // Instantiate stars
            Instantiate(this.currentStarStyle.star, starsHolder.GetChild(0).transform);
            Instantiate(this.currentStarStyle.superstar, starsHolder.GetChild(1).transform);
            Instantiate(this.currentStarStyle.megastar, starsHolder.GetChild(2).transform);
            Instantiate(this.currentStarStyle.ultrastar, starsHolder.GetChild(3).transform);
        }
    }

    /// <summary>
    /// Loads a ScoringStyle from Resources by code name; an empty name means "legacy", and a
    /// missing asset leaves the current style and preview unchanged.
    /// </summary>
    private void ShowFeedback(string scoringStyle)
    {
        if (scoringStyle == "")
        {
            scoringStyle = "legacy";
        }
        
        ScoringStyle style = Resources.Load<ScoringStyle>("Customization/ScoringStyles/" + scoringStyle);
        
        if (style != null)
        {
            this.currentScoringStyle = style;
            this.ShowStaticFeedback();
        }
    }

    /// <summary>
    /// Replaces the feedback preview with a still frame of the style's perfect prefab.
    /// </summary>
    private void ShowStaticFeedback()
    {
        // Instantiate static feedback
        int totalChildrenFeedback = feedbackPreviewHolder.childCount;
        for (int i = 0; i < totalChildrenFeedback; i++)
        {
            Destroy(feedbackPreviewHolder.GetChild(i).gameObject);
        }
                
        Animator animator = Instantiate(this.currentScoringStyle.perfect, feedbackPreviewHolder).GetComponent<Animator>();
        // Starts "Score_animation" at 0.3 normalized time, 30% into the clip, and speed 0 freezes
        // it on that pose.
        animator.Play("Score_animation", 0, 0.3f);
        animator.speed = 0;
    }

    /// <summary>
    /// Index of the last section button handled; it starts at 0, so a first click on section 0 is
    /// ignored.
    /// </summary>
    private int lastMenu = 0;
    /// <summary>
    /// Switches the feedback preview between looping and still when the section changes. Index 4
    /// starts the loop; any other index stops it and puts the still frame back. A repeated click on
    /// the same index does nothing, so the loop is never started twice.
    /// </summary>
    void ButtonSelected(string idSection, int buttonIndex)
    {
        if (lastMenu == buttonIndex)
        {
            return;
        }
        // Preview mode
        if (buttonIndex == 4)
        {
            animateFeedback = true;

            if (feedbackPreviewHolder.childCount > 0)
            {
                // Removes the still frame so it does not overlap the looping feedback.
                Destroy(feedbackPreviewHolder.GetChild(0).gameObject);
            }

            feedbackLoopRoutine = StartCoroutine(ShowFeedbackLoop());
        }
        else
        {
            animateFeedback = false;
            if (feedbackLoopRoutine != null)
            {
                // StopCoroutine ends the loop at once; clearing animateFeedback alone would only
                // end it after the current six-second cycle.
                StopCoroutine(feedbackLoopRoutine);
            }

            ShowStaticFeedback();
        }

        lastMenu = buttonIndex;
    }

    private Coroutine feedbackLoopRoutine;
    /// <summary>
    /// Cycles through six prefabs of the current scoring style, one each second. Each instance is
    /// destroyed after one second, so about one is on screen at a time. The loop reads
    /// currentScoringStyle for every instance, so a style change shows up in the next step.
    /// </summary>
    IEnumerator ShowFeedbackLoop()
    {
        while (animateFeedback)
        {
            // animateFeedback is checked only here, at the start of each six-second cycle.
            Destroy(Instantiate(this.currentScoringStyle.x, feedbackPreviewHolder).gameObject, 1);
            yield return new WaitForSeconds(1f);
            Destroy(Instantiate(this.currentScoringStyle.ok, feedbackPreviewHolder).gameObject, 1);
            yield return new WaitForSeconds(1f);
            Destroy(Instantiate(this.currentScoringStyle.good, feedbackPreviewHolder).gameObject, 1);
            yield return new WaitForSeconds(1f);
            Destroy(Instantiate(this.currentScoringStyle.super, feedbackPreviewHolder).gameObject, 1);
            yield return new WaitForSeconds(1f);
            Destroy(Instantiate(this.currentScoringStyle.perfect, feedbackPreviewHolder).gameObject, 1);
            yield return new WaitForSeconds(1f);
            Destroy(Instantiate(this.currentScoringStyle.yeah, feedbackPreviewHolder).gameObject, 1);
            yield return new WaitForSeconds(1f);
        }
    }

    // Open another menu items
    void OpenMenu(string menuId)
    {
        switch (menuId)
        {
            case "back":
                dancerCardsMenu.GetComponent<DancerCardsMenu>().RestartMenu();
                break;
        }
        
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Numbers the avatars 0, 1, 2 and so on in the order StateDataController.avatars enumerates
    /// them. Dictionary.Add throws if a key repeats.
    /// </summary>
    private void Awake()
    {
        int index = 0;
        foreach (KeyValuePair<string, string> avatar in StateDataController.avatars)
        {
            this.avatarsId.Add(avatar.Key, index);

            index++;
        }
    }

    /// <summary>
    /// Handles a selection for one category: it stores the code name in the matching field and
    /// updates the preview. Colour, background and avatar changes run as DOTween callbacks, and
    /// those read the fields when they run.
    /// </summary>
    void ChangeCustomization(string rewardType, string rewardCode)
    {

        Sequence mySequence = DOTween.Sequence();
        switch (rewardType)
        {
            case "alias":
                aliasSelected = rewardCode;
                // The alias label shows the asset's title, not its code name; an unknown code
                // leaves the label as it was.
                MenuUnlockable alias = Resources.Load<MenuUnlockable>("GameData/Aliases/" + rewardCode);
                if (alias != null)
                {
                    this.textAlias.text = alias.title;
                }

                break;
            case "color":
                this.colorSelected = rewardCode;
                mySequence.AppendCallback(() => ChangeColor(colorSelected));
                break;
            case "background":
                this.backgroundSelected = rewardCode;
                mySequence.AppendCallback(() => ChangeBackground(backgroundSelected));
                break;
            case "avatar":
                avatarSelected = rewardCode;
                mySequence.AppendCallback(DisableAvatars);
                GameObject selectedAvatar = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/" + rewardCode);
                if (selectedAvatar == null)
                {
                    selectedAvatar = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/manedwulf");
                }

                mySequence.AppendCallback(() => { Instantiate(selectedAvatar, avatarHolder.transform); });
                break;
            case "scoring-effect":
                feedbackStyleSelected = rewardCode;
                // Only the style is swapped here; the still preview keeps the old frame until
                // ShowStaticFeedback or ShowFeedback runs again.
                ScoringStyle scoringStyle = Resources.Load<ScoringStyle>("Customization/ScoringStyles/" + feedbackStyleSelected);
                if (scoringStyle != null)
                {
                    this.currentScoringStyle = scoringStyle;
                }
                
                break;
            case "star-style":
                starStyleSelected = rewardCode;
                
                ShowStars(starStyleSelected);
                
                break;
            case "menu-track":
                // The track is only stored; SaveCard writes it into the card and into PlayerPrefs.
                musicSelected = rewardCode;
                break;
        }
    }

    private void DeleteProfile()
    {
        // Raises the delete request for the selected profile id; the delete itself is handled by
        // the event's subscribers.
        MenuEvents.current.DeleteProfile(StateDataController.selectedProfileId);
    }

    /// <summary>
    /// Applies a ColorData to both gradients and to the star bubble, falling back to "golden" when
    /// the name is not found.
    /// </summary>
    void ChangeColor(string colorName)
    {
        var colorData = Resources.Load<ColorData>("Customization/Colors/" + colorName);
        if (colorData != null)
        {
            this.currentColorData = colorData;
        } else
        {
            this.currentColorData = Resources.Load<ColorData>("Customization/Colors/golden");
        }
        
        // Change profile data
        gradientColorProfile.m_color1 = this.currentColorData.gadientMainBright;
        gradientColorProfile.m_color2 = this.currentColorData.gadientMainDark;
        // The dark end's alpha is set to 0, so both gradients fade from the bright colour to
        // transparent.
        gradientColorProfile.m_color2.a = 0;

        // Turning the component off and on after writing the fields runs its OnDisable and
        // OnEnable with the new colours already in place.
        gradientColorProfile.enabled = false;
        gradientColorProfile.enabled = true;
        
        //platform
        gradientPlatformLight.m_color1 = this.currentColorData.gadientMainBright;
        gradientPlatformLight.m_color2 = this.currentColorData.gadientMainDark;
        gradientPlatformLight.m_color2.a = 0;

        gradientPlatformLight.enabled = false;
        gradientPlatformLight.enabled = true;
        
        bubbleStars.color = this.currentColorData.gadientMainBright;
    }

    /// <summary>
    /// Applies a BackgroundData to the far and medium layers, falling back to "wulfgdl" when the
    /// name is not found.
    /// </summary>
    void ChangeBackground(string backgroundName)
    {
        var backgroundData = Resources.Load<BackgroundData>("Customization/Backgrounds/"+backgroundName);
        if (backgroundData != null)
        {
            this.currentBackgroundData = backgroundData;
        } else
        {
            this.currentBackgroundData = Resources.Load<BackgroundData>("Customization/Backgrounds/wulfgdl");
        }
        
        // A layer with no sprite is made fully transparent instead of being disabled. A layer with
        // a sprite is set to opaque white, so the sprite shows untinted.
        if (this.currentBackgroundData.backgroundFar != null)
        {
            this.backgroundFar.color = Color.white;
            this.backgroundFar.sprite = this.currentBackgroundData.backgroundFar;
        }
        else
        {
            this.backgroundFar.color = new Color(1, 1, 1, 0);
        }
        
        if (this.currentBackgroundData.backgroundMedium != null)
        {
            this.backgroundMedium.color = Color.white;
            this.backgroundMedium.sprite = this.currentBackgroundData.backgroundMedium;
        } else
        {
            this.backgroundMedium.color = new Color(1, 1, 1, 0);
        }
    }
    
    /// <summary>
    /// Keeps the preview name label in step with the input field as the user types.
    /// </summary>
    void SetName(string text)
    {
        this.textPlayerName.text = text;
    }

    /// <summary>
    /// Sets the name SaveCard treats as this card's own; keeping it unchanged skips the duplicate
    /// name check.
    /// </summary>
    public void SetPlayerCard(string playerName)
    {
        this.playerCardName = playerName;
    }

    /// <summary>
    /// Fills the reward info labels when a reward button raises its hover event; OnEnable clears
    /// them again.
    /// </summary>
    private void ShowRewardInfo(string name, string description)
    {
        textRewardName.text = name;
        textRewardDescription.text = description;
    }
}
