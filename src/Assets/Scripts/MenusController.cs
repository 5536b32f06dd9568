/*
 * Drives the main menu screen: it maps string commands from MenuEvents onto UI panels, shows the
 * chosen panel and slides the old one out. Handlers are subscribed in Start and removed in
 * OnDestroy. StateDataController is the shared state. menuCommand stores the last opened menu so
 * that OnEnable can reopen it a frame later, and selectedActivity blocks that reopening while an
 * activity is chosen. The class also starts the song-info and non-stop shuffle transitions, and it
 * reloads data, confirming each result through an instantiated dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using EditorAttributes;

public class MenusController : MonoBehaviour
{
    [Header("Menus")]
    [SerializeField] GameObject menuOptions;
    [SerializeField] GameObject menuSearch;
    [SerializeField] GameObject menuHome;
    [SerializeField] GameObject menuSongs;
    [SerializeField] GameObject menuSongPacks;
    [SerializeField] GameObject menuDownloader;
    [SerializeField] GameObject menuDancerCards;
    [SerializeField] GameObject menuSettings;
    [SerializeField] GameObject menuJdMaker;
    [SerializeField] GameObject transitionToInfo;
    [SerializeField] GameObject transitionActivity;
    
    [Header("Sidebar")]
    [SerializeField] GameObject sidebarCompact;
    [SerializeField] GameObject sidebarComplete;
    [SerializeField] Button buttonBack;

    /// <summary>
    /// Menu ids run from 1 to 7 in sidebar order, and ChangeMenu subtracts lastMenuId from
    /// currentMenuId to choose the slide direction.
    /// </summary>
    [SerializeField] int currentMenuId;
    [SerializeField] int lastMenuId;
    
    [SerializeField] GameObject currentMenu;
    [SerializeField] GameObject lastMenu;

    [SerializeField] GameObject previewPlayer;
    
    [Header("Reload")]
    [SerializeField] Button buttonReloadData;
    
    [SerializeField] GameObject dialogWindowsInfo;
    [SerializeField] Transform fullscreenPopupsPanel;

    // Start is called before the first frame update
    void Start()
    {
        // Each subscription here has a matching removal in OnDestroy, so a handler added here must
        // also be removed there.
        MenuEvents.current.onSidebarButtonClick += OpenMenu;
        MenuEvents.current.onSetSongToPlay += OpenSongInfo;
        MenuEvents.current.OnActivityStart += StartActivity;
        MenuEvents.current.onEnableSidebar += EnableSidebar;
        MenuEvents.current.OnOpenSearch += OpenSearchMenu;
        MenuEvents.current.onBackPressed += GoBack;
        
        // The on-screen back button and the onBackPressed event share GoBack, so both send the
        // same "back" command.
        buttonBack.onClick.AddListener(GoBack);
        
        buttonReloadData.onClick.AddListener(ReloadData);

        // OpenMenu overwrites this value, so "home" is only used if no menu has been opened before
        // the next OnEnable.
        StateDataController.menuCommand = "home";
    }

    void OnDestroy()
    {
        MenuEvents.current.OnOpenSearch -= OpenSearchMenu;
        MenuEvents.current.onBackPressed -= GoBack;
        MenuEvents.current.onSidebarButtonClick -= OpenMenu;
        MenuEvents.current.onSetSongToPlay -= OpenSongInfo;
        MenuEvents.current.onEnableSidebar -= EnableSidebar;
        MenuEvents.current.OnActivityStart -=  StartActivity;

    }

    private void OnEnable()
    {
        // The stored menu is reopened only when no activity is selected and a command exists, and
        // the dispatch is delayed to the end of the frame instead of being raised inside OnEnable.
        if(StateDataController.selectedActivity == EnumIds.Activity.None && StateDataController.menuCommand != "")
            StartCoroutine(WaitOneFrame());

        StateDataController.activity = "Selecting a song";
        StateDataController.activityDetails = "";
        StateDataController.currentSong = "";
    }

    void OpenSearchMenu()
    {
        menuSearch.SetActive(true);
    }
    
    void GoBack()
    {
        // When the "back" command reaches OpenMenu, it only switches the sidebar to its complete
        // form and leaves the current panel as it is.
        MenuEvents.current.SidebarButtonClick("back");
    }

    private IEnumerator WaitOneFrame()
    {
        yield return new WaitForEndOfFrame();
       
        MenuEvents.current.SidebarButtonClick(StateDataController.menuCommand);
    }

    void OpenMenu(string menuId)
    {
        // An id missing from the switch leaves currentMenu unchanged, but it is still stored in
        // menuCommand and ChangeMenu runs again on the previous panel.
        if (menuId != "back")
        {
            switch (menuId)
            {
                case "home":
                    currentMenu = menuHome;
                    currentMenuId = 1;
                    break;
                case "songs": 
                    currentMenu = menuSongs;
                    currentMenuId = 2;
                    break;
                case "song-packs": 
                    currentMenu = menuSongPacks;
                    currentMenuId = 3;
                    break;
                case "download": 
                    currentMenu = menuDownloader;
                    currentMenuId = 4;
                    break;
                case "dancer-cards": 
                    currentMenu = menuDancerCards;
                    currentMenuId = 5;
                    break;
                case "jd-maker": 
                    currentMenu = menuJdMaker;
                    currentMenuId = 6;
                    break;
                case "settings": 
                    currentMenu = menuSettings;
                    currentMenuId = 7;
                    break;
            }            
            
            StateDataController.menuCommand = menuId;
            
            ChangeMenu();
            
            // The preview is stopped and hidden on every non-back command, including a re-click of
            // the menu already open.
            var previewPlayerController = previewPlayer.GetComponent<PreviewPlayerController>();
            
            previewPlayerController.StopPreview();
            previewPlayer.SetActive(false);
        }
        
        EnableSidebar("complete");
    }

    void ChangeMenu()
    {
        menuOptions.SetActive(true);
        currentMenu.SetActive(true);

        // Reopening the same menu only makes sure it is active, with no animation and no change to
        // lastMenu.
        if (currentMenuId == lastMenuId)
        {
            return;
        }
        
        // For example, going from songs (2) to settings (7) gives 5, which slides "right", and
        // going from settings (7) to home (1) gives -6, which slides "left".
        int animDirection = currentMenuId - lastMenuId;
        string direction = "";

        if (animDirection > 0)
        {
            direction = "right";
        }
        else if (animDirection < 0)
        {
            direction = "left";
        }

        if (animDirection != 0)
        {
            if (currentMenu.GetComponent<MenuPanelAnimations>())
            {
                currentMenu.GetComponent<MenuPanelAnimations>().DoAnimation("in", direction, 1f);
            }

            // The previous panel is captured before lastMenu is overwritten, so the callback below
            // animates the outgoing panel and not the new one.
            GameObject menuDeactivate = lastMenu;

            lastMenuId = currentMenuId;
            lastMenu = currentMenu;
            
            // The out-animation runs as a DOTween sequence callback instead of inline after the
            // in-animation.
            DOTween.Sequence().AppendCallback(() =>
            {
                menuDeactivate.GetComponent<MenuPanelAnimations>().DoAnimation("out", direction, 1f);
            });
        }
    }

    void OpenSongInfo(string songCodeName)
    {
        var dataSongBundle = StateDataController.songs;

        // A code name missing from StateDataController.songs is ignored and no transition opens.
        if (dataSongBundle.ContainsKey(songCodeName))
        {
            transitionToInfo.SetActive(true);
            transitionToInfo.GetComponent<MenuTransitionToInfo>().SetSongData(songCodeName);
        }
    }

    void StartActivity(EnumIds.Activity activity)
    {
        StateDataController.selectedActivity = activity;
        
        // Only NonStopShuffle opens a transition here, and other activities are just recorded in
        // selectedActivity.
        if (activity == EnumIds.Activity.NonStopShuffle)
        {
            string randomSong = GetRandomSong(StateDataController.songCodeNameToAssetBundle);
            // A null result means every key in songCodeNameToAssetBundle is already in
            // nonStopShufflePlayed, so a notice dialog is shown instead of starting.
            if (randomSong == null)
            {
                DialogWindowComponent infoDialog = Instantiate(dialogWindowsInfo, fullscreenPopupsPanel).GetComponent<DialogWindowComponent>();
                infoDialog.textMessage.text = "There are no songs left to shuffle";
                infoDialog.buttonConfirm.onClick.AddListener(() => ConfirmWindowDelete(infoDialog));
                return;
            }
            transitionActivity.SetActive(true);
            
            transitionActivity.GetComponent<MenuTransitionActivity>().SetActivityData(randomSong);
        }
    }

    /// <summary>
    /// Copies the keys, drops the ones whose ToString is in nonStopShufflePlayed and picks
    /// uniformly from the rest. With five keys and two played, it picks from three. It returns
    /// default when none remain.
    /// </summary>
    TKey GetRandomSong<TKey, TValue>(Dictionary<TKey, TValue> dict)
    {
        List<TKey> keys = new List<TKey>(dict.Keys);

        int rand;
        TKey randomSong;

        var played = StateDataController.nonStopShufflePlayed;
        keys.RemoveAll(key => played.Contains(key.ToString()));
        if (keys.Count == 0)
        {
            return default;
        }

        // Played keys were already removed, so the first pick ends the loop.
        do
        {
            rand = Random.Range(0, keys.Count);
            randomSong = keys[rand];
        } while (played.Contains(randomSong.ToString()));

        return keys[rand];
    }
    
    void EnableSidebar(string menuType)
    {
        // An unrecognized menuType leaves both sidebars as they are.
        switch (menuType)
        {
            case "compact":
                sidebarCompact.SetActive(true);
                sidebarComplete.SetActive(false);
                break;
            
            case "complete":
                sidebarCompact.SetActive(false);
                sidebarComplete.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Restores the option menu and the full sidebar without changing which panel is current.
    /// </summary>
    public void OpenLastMenu()
    {
        EnableSidebar("complete");
        menuOptions.SetActive(true);
    }
    
    void ReloadData()
    {
        MenuEvents.current.ReloadSongs();
        MenuEvents.current.ReloadSongPacks();
        
        GameObject dialog = Instantiate(dialogWindowsInfo, fullscreenPopupsPanel);
        DialogWindowComponent infoDialog = dialog.GetComponent<DialogWindowComponent>();
        
        // The message is shown as soon as both reload events have been raised.
        infoDialog.textMessage.text = $"The data has been reloaded";
        infoDialog.buttonConfirm.onClick.AddListener(() => ConfirmWindowDelete(infoDialog));
    }
    
    void ConfirmWindowDelete(DialogWindowComponent dialog)
    {
        // This needs an AudioSource on the dialog's GameObject, and the sound is started before
        // the window closes.
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }
}
