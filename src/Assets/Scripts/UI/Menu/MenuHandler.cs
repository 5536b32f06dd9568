/*
 * Coordinates the main menu. It switches screens by name in response to MenuEvents, hiding the
 * screen held in activeMenu before the next one is shown, and picks which sidebar fits the screen.
 * It also opens popups and the download window, and maps the controller's B button to going back.
 * A color chosen from the profile's saved color name is tweened onto two UI materials, and the
 * profile's menu track replaces the music. Event subscriptions are made in Start and removed in
 * OnDestroy, apart from user-data updates, which follow OnEnable and OnDisable; cache files are
 * deleted when the application quits.
 */
using DarkRift;
using DarkRift.Client;
using DarkRift.Client.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Splines;
using MongoDB.Bson;
using TMPro;

public class MenuHandler : MonoBehaviour
{  
    /// <summary>
    /// EnableMenu only ever sets Splash, Welcome, Connection and MainMenu; ShowSidebar reacts to
    /// MainMenu and CoachSelection.
    /// </summary>
    private enum Menu{
        Splash,
        Welcome,
        Connection,
        MainMenu,
        CoachSelection,
        Play,
        Score
    }
    [Tooltip("Put the reference of the menu to enable it")]
    [SerializeField]
    private GameObject splashScreen; 
    [Tooltip("Put the reference of the menu to enable it")]
    [SerializeField]
    private GameObject welcomeScreen;
    [Tooltip("Put the reference of the menu to enable it")]
    [SerializeField]
    private GameObject connectionInfo;
    [Tooltip("Put the reference of the menu to enable it")]
    [SerializeField]
    private GameObject mainMenu;
    [Tooltip("Put the reference of the menu to enable it")]
    [SerializeField]
    private GameObject recapScreen;
    [Tooltip("Put the reference of the menu to enable it")]
    [SerializeField]
    private GameObject menus;
    [SerializeField]
    private GameObject downloadSongsWindow;
    
    [Header("PopUps")]
    [SerializeField]
    private GameObject loginWindow;
    [Header("PopUps")]
    [SerializeField]
    private GameObject userWelcomeWindow;
    [Header("PopUps")]
    [SerializeField]
    private GameObject connectionPanel;
    
    
    [Header("Sidebars")]
    [SerializeField] 
    private GameObject sidebarCompact;
    [SerializeField] 
    private GameObject sidebarComplete;

    /// <summary>
    /// Screen currently shown; SelectMenu hides it before EnableMenu replaces it, and an unknown
    /// name leaves it pointing at the now hidden screen.
    /// </summary>
    [Tooltip("These objects will be put here automatically")]
    [SerializeField]
    private GameObject activeMenu;
    [Tooltip("These objects will be put here automatically")]
    [SerializeField]
    private GameObject lastMenuFromOptions;

    [SerializeField] 
    private Material colorUiMaterial;
    [SerializeField] 
    private Material colorBackgroundReplaceMaterial;

    [SerializeField] 
    private Color defaultColorMenu;
    /// <summary>
    /// Target color for the material tweens; it starts as the default and is replaced by SetColor.
    /// </summary>
    [SerializeField] 
    private Color currentColorMenu;
    [SerializeField] 
    private float colorTransitionTime = 0.4f;

    [SerializeField]
    private Button buttonLogin;
    [SerializeField]
    private Button buttonUser;
    [SerializeField]
    private Button buttonExit;
    

    [SerializeField] 
    private AudioSource menuMusic;
    [SerializeField] 
    private AudioSource musicWait;
    [SerializeField] 
    private AudioSource musicPreview;

    /// <summary>
    /// Name of the last requested menu track, used by ChangeMenuSong to avoid restarting the same
    /// song.
    /// </summary>
    private string lastTrack;
    
    /// <summary>
    /// Tracks which screen is shown so that ShowSidebar can choose a sidebar.
    /// </summary>
    private Menu currentMenu; 
    

    // Start is called before the first frame update
    private void Start()
    {
        MenuEvents.current.onMenuOpen += SelectMenu;
        MenuEvents.current.onGoMenu += GoMenu;
        MenuEvents.current.onContinue += Continue;
        MenuEvents.current.onSongDownload += DownloadSong;
        MenuEvents.current.onJoyconButtonPressed += JoyconButtonPressed;
        MenuEvents.current.onSelectCustomizationElement += ChangeMenuSong;
        MenuEvents.current.OnChangeMenuSong += ChangeMenuSong;
        MenuEvents.current.onOpenPopUp += OpenPopUp;
        
        GlobalCallbacks.Callback_ChangeProfile += ChangePlayerColor;
        
        buttonLogin.onClick.AddListener(OpenLoginWindow);
        buttonExit.onClick.AddListener(ExitGame);

        currentColorMenu = defaultColorMenu;

        // The splash screen is the starting screen.
        activeMenu = splashScreen;
        EnableMenu("splash-screen");

        // Saved game data supplies the profile's music and color; without it the default color is
        // tweened in.
        if (DataPersistanceManager.instance.HasGameData())
        {
            ChangePlayerColor(DataPersistanceManager.instance.GetSelectedProfileId());
        }
        else
        {
            ChangeMenuColor();
        }
    }

    private void OnEnable()
    {
        MenuEvents.current.onLoadUserData += UpdateUserData;
    }
    
    private void OnDisable()
    {
        MenuEvents.current.onLoadUserData -= UpdateUserData;
    }

    private void ExitGame()
    {
        string text = "Are you sure you want to exit?";
        PopupsHandler.current.ShowConfirmWindow(text, "Exit Game",
            "Cancel", ConfirmExit, CloseWindow);
    }

    private void ConfirmExit(DialogWindowComponent dialog)
    {
        // A null dialog skips the sound and close, but the game still quits.
        if (dialog != null)
        {
            dialog.gameObject.GetComponent<AudioSource>().Play();
            dialog.CloseWindow();
        }
        
        Application.Quit();
    }

    private void CloseWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }
    
    private void OnApplicationQuit()
    {
        // clear cache files when application quits
        GlobalFunctions.DeleteCacheFiles();
    }

    private void OnDestroy()
    {
        MenuEvents.current.onMenuOpen -= SelectMenu;
        MenuEvents.current.onGoMenu -= GoMenu;
        MenuEvents.current.onSongDownload -= DownloadSong;
        MenuEvents.current.onJoyconButtonPressed -= JoyconButtonPressed;
        MenuEvents.current.onSelectCustomizationElement -= ChangeMenuSong;
        MenuEvents.current.onContinue -= Continue;
        MenuEvents.current.OnChangeMenuSong -= ChangeMenuSong;
        MenuEvents.current.onOpenPopUp -= OpenPopUp;

        GlobalCallbacks.Callback_ChangeProfile -= ChangePlayerColor;
    }

    #region Select Menu

    /// <summary>
    /// Hides the current screen, then shows the named one.
    /// </summary>
    private void SelectMenu(string name)
    {
        activeMenu.SetActive(false);
        EnableMenu(name);
    }

    #endregion

    #region Menu Color
    
    private void ChangeMenuColor()
    {
        // DOTween moves both materials to the target color over colorTransitionTime, 0.4 s by
        // default.
        colorUiMaterial.DOColor(currentColorMenu, colorTransitionTime);
        colorBackgroundReplaceMaterial.DOColor(currentColorMenu, colorTransitionTime);
    }

    private void SetColor()
    {
        // Each case divides 0–255 channel values by 255, so "blue" becomes (0, 55, 135)/255 at
        // full alpha; an unknown or missing name falls back to defaultColorMenu.
        string currentColor = DataPersistanceManager.instance.GetCurrentGameData().color;

        switch (currentColor)
        {
            case "golden":
                currentColorMenu = new Color(149.0f/255f, 85.0f/255f, 0.0f/255f, 255.0f/255f);
                break;
            case "red":
                currentColorMenu = new Color(149.0f/255f, 20.0f/255f, 0.0f/255f, 255.0f/255f);
                break;
            case "pink":
                currentColorMenu = new Color(135.0f/255f, 0.0f/255f, 86.0f/255f, 255.0f/255f);
                break;
            case "purple":
                currentColorMenu = new Color(79.0f/255f, 0.0f/255f, 135.0f/255f, 255.0f/255f);
                break;
            case "blue":
                currentColorMenu = new Color(0.0f/255f, 55.0f/255f, 135.0f/255f, 255.0f/255f);
                break;
            case "green":
                currentColorMenu = new Color(43.0f/255f, 102.0f/255f, 37.0f/255f, 255.0f/255f);
                break;
            case "cyan":
                currentColorMenu = new Color(0.0f/255f, 109.0f/255f, 149.0f/255f, 255.0f/255f);
                break;
            case "orangepink":
                currentColorMenu = new Color(149.0f/255f,  59.0f/255f, 0.0f/255f, 255.0f/255f);
                break;
            case "tricolor":
                currentColorMenu = new Color(249.0f/255f, 61.0f/255f, 255.0f/255f, 255.0f/255f);
                break;
            default:
                currentColorMenu = defaultColorMenu;
                break;
        }
        
        ChangeMenuColor();
    }

    #endregion

    private void ChangePlayerColor(string playerId)
    {
        // The menu song comes from the given profile's data, while SetColor reads the current game
        // data.
        ChangeMenuSong("menu-track", StateDataController.GetProfileGameData(playerId).menuSong);
        SetColor();
    }

    private void EnableMenu(string menuName)
    {
        // Each known name stores its screen as activeMenu, shows it and records its Menu value;
        // unknown names show nothing.
        switch (menuName)
        {
            case "splash-screen":
                activeMenu = splashScreen;
                splashScreen.SetActive(true);
                currentMenu = Menu.Splash;
                break;
            case "welcome":
                activeMenu = welcomeScreen;
                welcomeScreen.SetActive(true);
                currentMenu = Menu.Welcome;
                break;
            case "connection-info":
                activeMenu = connectionInfo;
                connectionInfo.SetActive(true);
                currentMenu = Menu.Connection;
                break;
            case "main-menu":
                activeMenu = mainMenu;
                mainMenu.SetActive(true);
                currentMenu = Menu.MainMenu;
                break;
        }
        
        ShowSidebar();
    }
    
    private void ShowSidebar(){
        // Screens other than the two listed leave both sidebars as they were.
        switch(currentMenu){
            case Menu.MainMenu:
                sidebarCompact.SetActive(false);
                sidebarComplete.SetActive(true);
                break;
            case Menu.CoachSelection:
                sidebarCompact.SetActive(true);
                sidebarComplete.SetActive(false);
                break;
            default:
            break;
        }
    }
    

    #region go to menu
    private void GoMenu(string actionName, string actionMenuId)
    {
        // "start" goes to the main menu when saved data exists and to the welcome screen
        // otherwise; "next" does nothing, and any unlisted name is treated as a screen name.
        switch (actionName)
        {
            case "start":
                if (DataPersistanceManager.instance.HasGameData())
                {
                    SelectMenu("main-menu");
                }
                else
                {
                    SelectMenu("welcome");
                }
                break;
            case "main-menu":
                SelectMenu(actionName);
                break;
            case "play-song":
                MenuEvents.current.DoPlaySong();
                break;
            case "pause":
                MenuEvents.current.DoPauseGameplay();
                break;
            case "next":
                break;
            case "back":
                MenuEvents.current.GoBack();
                break;
            default:
                SelectMenu(actionName);
                break;
        }
    }
    
    #endregion

    // popups
    
    private void OpenPopUp(string popUpName)
    {
        // Popups open on top of the current screen without changing activeMenu; unknown names are
        // ignored.
        switch (popUpName)
        {
            case "login":
                loginWindow.SetActive(true);
                break;
            case "user-welcome":
                userWelcomeWindow.SetActive(true);
                break;
            case "connection-panel":
                connectionPanel.SetActive(true);
                break;
        }
    }
    
    private void DownloadSong(DownloadManager.SongDataDownload songData)
    {
        // The window is activated before its DownloadingWindow component receives the codename and
        // title to download.
        downloadSongsWindow.SetActive(true);
        downloadSongsWindow.GetComponent<DownloadingWindow>().DownloadSong(
            songData.songCodeName, songData.songTitle);
    }

    private void JoyconButtonPressed(int joyconNumber, string buttonPressed)
    {
        // Only B is handled, from any controller, and it goes through GoMenu's "back" case.
        switch (buttonPressed)
        {
            case "b":
                GoMenu("back", "");
                break;
        }
    }
    
    #region change menu button audio

    private void ChangeMenuSong(string rewardType, string songName)
    {
        // Only "menu-track" rewards change the music; the clip is loaded from Resources at
        // Music/MenuSongs/ plus the song name.
        if (rewardType == "menu-track")
        {
            AudioClip audioClip = Resources.Load<AudioClip>
                ("Music/MenuSongs/" + songName);
            
            // Playback restarts only when the clip exists and differs from lastTrack.
            if (audioClip != null && songName != lastTrack) // only stop startup menu music if song is different
            {
                menuMusic.Stop();
                menuMusic.clip = audioClip;
                menuMusic.Play();
            }

            // Recorded even when the clip failed to load, so a repeat of the same name is skipped.
            lastTrack = songName;
        }
    }

    #endregion

    private void Continue(){
        // Leaves the recap screen and brings back the menus container.
        recapScreen.SetActive(false);
        menus.SetActive(true);
    }

    #region User

    private void OpenLoginWindow()
    {
        // Routed through the event so that OpenPopUp shows the login window.
        MenuEvents.current.DoOpenPopUp("login");
    }

    private void UpdateUserData()
    {
        // Shows either the login button or the user button, depending on whether DBManager reports
        // a logged-in user.
        if (DBManager.LoggedIn)
        {
            buttonLogin.gameObject.SetActive(false);
            buttonUser.gameObject.SetActive(true);
        }
        else
        {
            buttonLogin.gameObject.SetActive(true);
            buttonUser.gameObject.SetActive(false);
        }
    }

    #endregion

}
