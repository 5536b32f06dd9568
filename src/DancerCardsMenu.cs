/*
 * Drives the dancer-card screen. It builds one profile bar per entry in
 * StateDataController.profilesGameData and shows the selected profile's avatar, background, color,
 * name, alias, stats and reward icons. It also opens the create, edit, profiles and delete
 * windows. A selection from MenuEvents.onSelectedCard is persisted through DataPersistanceManager,
 * saved and reloaded, then the card is re-skinned and RestartMenu rebuilds the bar list. A
 * deletion goes through a confirm dialog and then an info dialog, after which the first entry from
 * GetAllProfilesGameData is selected and the list is rebuilt. The event subscriptions made in
 * Start are removed in OnDestroy, so MenuEvents.current must be available at both points.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class DancerCardsMenu : MonoBehaviour
{
    
    /// <summary>
    /// Parent of the profile bars; its last child is a fixed element that ClearItemList keeps and
    /// that new bars are inserted in front of.
    /// </summary>
    [SerializeField] GameObject profileBarsHolder;
    [SerializeField] GameObject profileBarPrefab;
    [SerializeField] RectTransform layoutDancerCards;
    /// <summary>
    /// Key into profilesGameData of the card being shown; it is overwritten by CreateNewCards,
    /// SelectCard and ShowSelectedCard.
    /// </summary>
    [SerializeField] string selectedCard;

    [Header("Menus")]
    [SerializeField] GameObject menuEdit;
    [SerializeField] GameObject menuProfiles;

    [Header("Buttons")]
    [SerializeField] GameObject buttonEdit;
    [SerializeField] GameObject buttonNewCard;
    [SerializeField] GameObject buttonNewCardWindow;
    [SerializeField] GameObject buttonChangeProfile;

    [Header("Dialog Windows")]
    [SerializeField] GameObject dialogWindowsDelete;
    [SerializeField] GameObject dialogWindowsInfo;
    [SerializeField] Transform popupsHolder;

    [Header("Avatars")]
    [SerializeField] GameObject avatarHolder;
    [SerializeField] TextMeshProUGUI playerName;
    [SerializeField] TextMeshProUGUI playerAlias;
    [SerializeField] TextMeshProUGUI totalStars;
    [SerializeField] TextMeshProUGUI totalSongs;
    [SerializeField] TextMeshProUGUI totalCalories;

    [Header("Colors")]
    [SerializeField] ColorData currentColorData;
    [SerializeField] UIGradient gradientCardOutlineLeft;
    [SerializeField] UIGradient gradientCardOutlineRight;
    [SerializeField] TextMeshProUGUI textCard;
    [SerializeField] Material materialProfileTint;
    [SerializeField] Image cardBackground;
    [SerializeField] Image avatarBackground;

    [Header("Rewards")]
    [SerializeField] Image rewardColor;
    [SerializeField] Image rewardScoring;
    [SerializeField] Image rewardStars;
    [SerializeField] Image rewardMusic;
    /// <summary>
    /// Shown on each reward icon whose title is null or has no matching asset.
    /// </summary>
    [SerializeField] Sprite spriteDefault;

    [Header("Background")]
    [SerializeField] BackgroundData currentBackgroundData;
    [SerializeField] Image backgroundFar;
    [SerializeField] Image backgroundMedium;
    [SerializeField] Image backgroundClose;

    /// <summary>
    /// Wires all the listeners before the first CreateNewCards call. Both new-card buttons open the
    /// same create flow.
    /// </summary>
    private void Start() 
    {
        MenuEvents.current.onSelectedCard += SelectCard;
        // The sidebar event refreshes only the stats, and only for the dancer-cards menu (see
        // UpdateData).
        MenuEvents.current.onSidebarButtonClick += UpdateData;
        MenuEvents.current.OnDeleteProfile += DeleteCard;
        buttonEdit.GetComponent<Button>().onClick.AddListener(EditCard);
        buttonNewCard.GetComponent<Button>().onClick.AddListener(NewCard);
        buttonNewCardWindow.GetComponent<Button>().onClick.AddListener(NewCard);
        buttonChangeProfile.GetComponent<Button>().onClick.AddListener(OpenProfilesWindow);

        CreateNewCards();
    }

    private void OpenProfilesWindow()
    {
        menuProfiles.SetActive(true);
    }

    /// <summary>
    /// Each time the menu becomes active, the edit and profiles sub-windows start closed, and Edit
    /// is offered only when at least one profile exists.
    /// </summary>
    private void OnEnable()
    {
        menuEdit.SetActive(false);
        menuProfiles.SetActive(false);
        if (StateDataController.profilesCount > 0)
        {
            buttonEdit.SetActive(true);
        }
        else
        {
            buttonEdit.SetActive(false);
        }
        
    }

     private void OnDestroy()
    {
        MenuEvents.current.onSelectedCard -= SelectCard;
        MenuEvents.current.onSidebarButtonClick -= UpdateData;
        MenuEvents.current.OnDeleteProfile -= DeleteCard;
    }

    /// <summary>
    /// SelectCard and CloseMenuWithNewCards both end here. The Edit button ends up active only if
    /// profilesCount is above zero, because the check after the first SetActive decides its final
    /// state.
    /// </summary>
    public void RestartMenu()
    {
        
        buttonEdit.SetActive(true);
        Debug.Log("Data profiles: " + StateDataController.profilesGameData.Count.ToString());
        if (StateDataController.profilesCount > 0)
        {
            buttonEdit.SetActive(true);
        }
        else
        {
            buttonEdit.SetActive(false);
        }
        CreateNewCards();
    }

    /// <summary>
    /// Clears hasSelectedDancerCard, removes the old bars, then adds one bar per profile in the
    /// dictionary's enumeration order. If no key equals selectedProfileId, selectedCard keeps its
    /// previous value, and that value is still passed to ShowSelectedCard.
    /// </summary>
    private void CreateNewCards()
    {
        StateDataController.hasSelectedDancerCard = false;
        ClearItemList();

        foreach (var kvp in StateDataController.profilesGameData)
        {
            Debug.Log("Key: " + kvp.Key + ", Value: " + kvp.Value + ", Name: " + kvp.Value.playerName);
            GameObject cardNew;
            cardNew = Instantiate(profileBarPrefab, profileBarsHolder.transform);
            // A new bar is instantiated as the last child, then moved one place up so the fixed
            // element stays last. Example: [A, B, Fixed] plus C gives [A, B, Fixed, C]; childCount
            // is 4, index 2, result [A, B, C, Fixed].
            cardNew.transform.SetSiblingIndex(profileBarsHolder.transform.childCount - 2);
            cardNew.GetComponent<ButtonProfileBar>().SetCardInfo(kvp.Value, kvp.Key);
            // Only the bar whose key equals StateDataController.selectedProfileId is highlighted
            // and stored as selectedCard.
            if (kvp.Key == StateDataController.selectedProfileId)
            {
                cardNew.GetComponent<ButtonProfileBar>().SelectThisProfile();
                selectedCard = kvp.Key;
            }
        }

        ShowSelectedCard(selectedCard);
        StartCoroutine(WaitOneFrameThenRebuild());
    }

    /// <summary>
    /// Waits for the end of the frame, after the deferred Destroy calls from ClearItemList have
    /// run, then forces the layout to recompute with only the new bars.
    /// </summary>
    private IEnumerator WaitOneFrameThenRebuild()
{
    yield return new WaitForEndOfFrame();
    LayoutRebuilder.ForceRebuildLayoutImmediate(layoutDancerCards);
}

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount does not change during the loop
    /// and every index stays valid. If the holder has only the fixed child, nothing is destroyed.
    /// </summary>
    public void ClearItemList()
    {
        // Keep the last child and remove all others
        for (int i = 0; i < profileBarsHolder.transform.childCount - 1; i++)
        {
            Destroy(profileBarsHolder.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Does nothing when there are no profiles. The selected id is persisted, saved and reloaded
    /// before GetCurrentGameData is read for lastMenuSong.
    /// </summary>
    public void SelectCard(string cardId)
    {
        if (StateDataController.profilesGameData.Count == 0)
        {
            return;
        }
        selectedCard = cardId;
        StateDataController.selectedDancerCard = selectedCard;
        DataPersistanceManager.instance.ChangeSelectedProfileId(cardId);
        // save the game anytime before a new menu song got changed
        DataPersistanceManager.instance.SaveGame();
        DataPersistanceManager.instance.LoadGame();


        PlayerPrefs.SetString("lastMenuSong", DataPersistanceManager.instance.GetCurrentGameData().menuSong);
        // ChangeCard re-skins through a tween sequence. RestartMenu then rebuilds the bars, which
        // calls ShowSelectedCard again.
        ChangeCard(cardId);

        RestartMenu();
    }

    /// <summary>
    /// Applies avatar, background, color, texts and reward icons immediately, without changing the
    /// menu song or firing GlobalCallbacks. It does nothing when there are no profiles.
    /// </summary>
    public void ShowSelectedCard(string cardId)
    {
        if (StateDataController.profilesGameData.Count == 0)
        {
            return;
        }
        selectedCard = cardId;
        StateDataController.selectedDancerCard = selectedCard;
        ChangeAvatar(StateDataController.GetProfileGameData(cardId).avatarName);
        ChangeBackground(StateDataController.GetProfileGameData(cardId).backgroundName);
        ChangeColor(StateDataController.GetProfileGameData(cardId).color);
        ChangePlayerData(cardId);
        SetSelectedRewards();
        
    }

    /// <summary>
    /// Reads all four titles from StateDataController.currentGameData, not from a card id. Each
    /// title loads a MenuUnlockable from its own Resources folder (Colors, ScoringStyles, Stars,
    /// MenuTracks). A null title and a missing asset both leave spriteDefault on the icon.
    /// </summary>
    private void SetSelectedRewards()
    { 
        // reward color
        string selectedColorTitle = StateDataController.currentGameData.color;
        Sprite newColorImage = spriteDefault;

        if (selectedColorTitle != null)
        {
            MenuUnlockable colorObj = Resources.Load<MenuUnlockable>("GameData/Colors/" + selectedColorTitle);
            if (colorObj != null)
            {
                newColorImage = colorObj.image;
            }
        }
        else
        {
            newColorImage = spriteDefault;
        }

        rewardColor.sprite = newColorImage;

        // reward scoring

        string selectedScoringTitle = StateDataController.currentGameData.feedbackStyle;
        Sprite newScoringImage = spriteDefault;

        if (selectedScoringTitle != null)
        {
            MenuUnlockable scoringObj = Resources.Load<MenuUnlockable>("GameData/ScoringStyles/" + selectedScoringTitle);
            if (scoringObj != null)
            {
                newScoringImage = scoringObj.image;
            }
        }
        else
        {
            newScoringImage = spriteDefault;
        }

        rewardScoring.sprite = newScoringImage;

        // reward stars

        string selectedStarTitle = StateDataController.currentGameData.starStyle;
        Sprite newStarImage = spriteDefault;

        Debug.Log("player star style:" + selectedStarTitle);

        if (selectedStarTitle != null)
        {
            MenuUnlockable starObj = Resources.Load<MenuUnlockable>("GameData/Stars/" + selectedStarTitle);
            if (starObj != null)
            {
                newStarImage = starObj.image;
            }
        }
        else
        {
            newStarImage = spriteDefault;
        }

        rewardStars.sprite = newStarImage;

        // reward music

        string selectedMusicTitle = StateDataController.currentGameData.menuSong;
        Sprite newMusicImage = spriteDefault;

        if (selectedMusicTitle != null)
        {
            MenuUnlockable songObj = Resources.Load<MenuUnlockable>("GameData/MenuTracks/" + selectedMusicTitle);
            if (songObj != null)
            {
                newMusicImage = songObj.image;
            }
        }
        else
        {
            newMusicImage = spriteDefault;
        }

        rewardMusic.sprite = newMusicImage;
    }

    /// <summary>
    /// Queues the re-skin steps as callbacks on a DOTween sequence with no tweens between them, so
    /// they run in the listed order when DOTween plays the sequence. Each callback re-reads the
    /// profile by cardId when it runs. Unlike ShowSelectedCard, this also switches the menu song
    /// and notifies GlobalCallbacks, but it does not touch the reward icons.
    /// </summary>
    private void ChangeCard(string cardId)
    {
        var sequence = DOTween.Sequence();

        sequence.AppendCallback(() =>
        {
            ChangeAvatar(StateDataController.GetProfileGameData(cardId).avatarName);
        });

        sequence.AppendCallback(() =>
        {
            ChangeBackground(StateDataController.GetProfileGameData(cardId).backgroundName);
        });

        sequence.AppendCallback(() =>
        {
            ChangeColor(StateDataController.GetProfileGameData(cardId).color);
        });

        sequence.AppendCallback(() =>
        {
            MenuEvents.current.ChangeMenuSong("menu-track", StateDataController.GetProfileGameData(cardId).menuSong);
        });

        sequence.AppendCallback(() =>
        {
            GlobalCallbacks.SetOnProfileChange(cardId);
        });

        sequence.AppendCallback(() =>
        {
            ChangePlayerData(cardId);
        });
    }

    /// <summary>
    /// Replaces the animated avatar under avatarHolder and the static avatar sprite. When no prefab
    /// or sprite exists for avatarName, the manedwulf assets are used instead. Because Destroy is
    /// deferred, the old and new avatars are both children until the frame ends.
    /// </summary>
    private void ChangeAvatar(string avatarName)
    {
        DisableAvatars();

        GameObject selectedAvatarObject = Resources.Load<GameObject>("Sprites/Avatars/Prefabs/" + avatarName);
        if (selectedAvatarObject != null)
        {
            Instantiate(selectedAvatarObject, avatarHolder.transform);
        }
        else
        {
            Instantiate(Resources.Load<GameObject>("Sprites/Avatars/Prefabs/manedwulf"), avatarHolder.transform);
        }

        Sprite selectedStaticAvatar = Resources.Load<Sprite>("Sprites/Avatars Static/" + avatarName);
        if (selectedStaticAvatar != null) { avatarBackground.sprite = selectedStaticAvatar; } else {avatarBackground.sprite = Resources.Load<Sprite>("Sprites/Avatars Static/manedwulf");};
        
    }

    /// <summary>
    /// Destroys every child of avatarHolder. The cached childCount stays correct because the
    /// destruction only takes effect at the end of the frame.
    /// </summary>
    private void DisableAvatars()
    {
        int childCount = avatarHolder.transform.childCount;
        
        for (int i = 0; i < childCount; i++)
        {
            Destroy(avatarHolder.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Falls back to the golden ColorData when the named one is missing. The bright color goes to
    /// the card text and the outline end; the dark color goes to the card background and the
    /// outline start.
    /// </summary>
    private void ChangeColor(string colorName)
    {
        ColorData selectedColorData = Resources.Load<ColorData>("Customization/Colors/" + colorName);
        if (selectedColorData != null)
        {
            currentColorData = selectedColorData;
        } else {
            currentColorData = Resources.Load<ColorData>("Customization/Colors/golden");
        }

        textCard.color = currentColorData.gadientMainBright;
        cardBackground.color = currentColorData.gadientMainDark;

        gradientCardOutlineLeft.m_color1 = currentColorData.gadientMainDark;
        gradientCardOutlineLeft.m_color2 = currentColorData.gadientMainBright;
        // The colors are assigned before the disable/enable toggle, so each gradient is re-enabled
        // with the new colors already in place.
        gradientCardOutlineLeft.enabled = false;
        gradientCardOutlineLeft.enabled = true;

        gradientCardOutlineRight.m_color1 = currentColorData.gadientMainDark;
        gradientCardOutlineRight.m_color2 = currentColorData.gadientMainBright;
        gradientCardOutlineRight.enabled = false;
        gradientCardOutlineRight.enabled = true;
        
        StateDataController.SeparateAndAssignColors(currentColorData.gadientMainBright,materialProfileTint);

    }

    /// <summary>
    /// Falls back to the wulfgdl BackgroundData. A layer with a sprite is shown opaque white with
    /// that sprite. A layer without one is made fully transparent (alpha 0) and keeps its old
    /// sprite, so data with only a close layer hides the far and medium layers.
    /// </summary>
    private void ChangeBackground(string backgroundName)
    {
        BackgroundData selectedBackgroundData = Resources.Load<BackgroundData>("Customization/Backgrounds/" + backgroundName);
        if (selectedBackgroundData != null)
        {
            currentBackgroundData = selectedBackgroundData;
        } else {
            currentBackgroundData = Resources.Load<BackgroundData>("Customization/Backgrounds/wulfgdl");
        }

        if (currentBackgroundData.backgroundFar != null)
        {
            backgroundFar.color = Color.white;
            backgroundFar.sprite = currentBackgroundData.backgroundFar;
        } else {
            backgroundFar.color = new Color(1f, 1f, 1f, 0f);
        }

        if (currentBackgroundData.backgroundMedium != null)
        {
            backgroundMedium.color = Color.white;
            backgroundMedium.sprite = currentBackgroundData.backgroundMedium;
        } else {
            backgroundMedium.color = new Color(1f, 1f, 1f, 0f);
        }

        if (currentBackgroundData.backgroundClose != null)
        {
            backgroundClose.color = Color.white;
            backgroundClose.sprite = currentBackgroundData.backgroundClose;
        } else {
            backgroundClose.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    /// <summary>
    /// The name goes to both the stats panel and the card text. The alias is treated as a title
    /// key: the text shown is the MenuUnlockable's title, and an alias with no asset shows as
    /// blank.
    /// </summary>
    private void ChangePlayerData(string cardId)
    {
        playerName.text = StateDataController.GetProfileGameData(cardId).playerName;
        textCard.text = StateDataController.GetProfileGameData(cardId).playerName;
        string aliasTitle = StateDataController.GetProfileGameData(cardId).alias;
        MenuUnlockable selectedAlias = Resources.Load<MenuUnlockable>("GameData/Aliases/" + aliasTitle);
        if (selectedAlias != null)
        { 
            aliasTitle = selectedAlias.title;
        } else {
            aliasTitle = "";
        }
        playerAlias.text = aliasTitle;
        UpdateStatsData(cardId);
    }

    /// <summary>
    /// Runs only for the dancer-cards sidebar entry when at least one profile exists. It uses
    /// selectedProfileId rather than selectedCard.
    /// </summary>
    private void UpdateData(string menu)
    {
        if (menu == "dancer-cards" && StateDataController.profilesGameData.Count > 0)
        {
            UpdateStatsData(StateDataController.selectedProfileId);
        }
    }

    private void UpdateStatsData(string cardId)
    {
        totalCalories.text = StateDataController.GetProfileGameData(cardId).caloriesBurned.ToString();
        totalSongs.text = StateDataController.GetProfileGameData(cardId).playedSongs.ToString();
        totalStars.text = StateDataController.GetProfileGameData(cardId).starsEarned.ToString();
    }

    /// <summary>
    /// Sets an empty card and create mode before activating the editor, so both are in place by the
    /// time it becomes active.
    /// </summary>
    private void NewCard()
    {
        menuEdit.GetComponent<EditDanceCardController>().SetPlayerCard("");
        menuEdit.GetComponent<EditDanceCardController>().mode = "create";
        menuEdit.SetActive(true);
    }

    /// <summary>
    /// Passes the displayed name (playerName.text), not the id, to the editor. Then it persists
    /// selectedCard as the selected profile and stores currentGameData's menu song under
    /// lastMenuSong.
    /// </summary>
    private void EditCard()
    {
        menuEdit.GetComponent<EditDanceCardController>().SetPlayerCard(playerName.text);
        menuEdit.GetComponent<EditDanceCardController>().mode = "edit";
        menuEdit.SetActive(true);
        DataPersistanceManager.instance.ChangeSelectedProfileId(selectedCard);
        PlayerPrefs.SetString("lastMenuSong", StateDataController.currentGameData.menuSong);
    }

    /// <summary>
    /// Called by MenuEvents.OnDeleteProfile. It only opens a confirmation dialog under
    /// popupsHolder; nothing is deleted until Confirm is pressed. Each call creates a new dialog
    /// whose listeners capture its own profileId.
    /// </summary>
    public void DeleteCard(string profileId)
    {
        var dialog = Instantiate(dialogWindowsDelete, popupsHolder).GetComponent<DialogWindowComponent>();
        dialog.textMessage.text = "Are you sure you want to DELETE this Profile?";
        dialog.buttonConfirm.onClick.AddListener(() => ConfirmDelete(dialog, profileId));
        dialog.buttonCancel.onClick.AddListener(() => CloseWindow(dialog));
    }

    /// <summary>
    /// Expects the dialog prefab to carry an AudioSource.
    /// </summary>
    void CloseWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    /// <summary>
    /// The name is read from currentGameData before the deletion, so the info message can still
    /// show it. It is the current profile's name, whatever profileId was passed. The info dialog is
    /// parented to this menu, not to popupsHolder.
    /// </summary>
    void ConfirmDelete(DialogWindowComponent dialog, string profileId)
    {
        string profileName = StateDataController.currentGameData.playerName;
        DataPersistanceManager.instance.DeleteProfileData(profileId);
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
        // Call Info dialog
        GameObject obj = Instantiate(dialogWindowsInfo, transform);
        DialogWindowComponent infoDialog = obj.GetComponent<DialogWindowComponent>();
        infoDialog.textMessage.text = profileName + " was deleted";
        infoDialog.buttonConfirm.onClick.AddListener(() => ConfirmWindowDelete(infoDialog));

    }

    /// <summary>
    /// Closing the info dialog also closes the editor and reselects a profile through
    /// CloseMenuWithNewCards.
    /// </summary>
    void ConfirmWindowDelete(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
        menuEdit.GetComponent<EditDanceCardController>().CloseMenu();
        CloseMenuWithNewCards();
    }

    /// <summary>
    /// Selects the first entry in GetAllProfilesGameData's enumeration order, then rebuilds the
    /// menu. If there are no entries, FirstOrDefault returns the default pair, and its Key is
    /// passed on unchanged.
    /// </summary>
    public void CloseMenuWithNewCards()
    {
        var firstPair = DataPersistanceManager.instance.GetAllProfilesGameData().FirstOrDefault();
        string firstKey = firstPair.Key;
        DataPersistanceManager.instance.ChangeSelectedProfileId(firstKey);
        RestartMenu();
    }
}
