/*
 * Runs the dance-creator screen. It walks the user through picking a root folder and a lowercase
 * alphanumeric codename to create a project folder, or loads an existing folder whose name fits
 * that format. It then unlocks the project tabs and hands the project path to the song-data and
 * files-and-assets menus. While the video plays, Update derives song time from the video position
 * minus the start offset and fires a beat event whenever the beat index changes, using the BPM
 * given to SetBPM. Creation events reset or pause the player and toggle menu music; these handlers
 * are attached in OnEnable and removed in OnDisable, and song time and the video player are
 * published through StateDataController.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class MenuJDMaker : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textSongCodename;
    /// <summary>
    /// Codename of the current project, set when a project is created or loaded and returned by
    /// GetProjectCodename.
    /// </summary>
    [SerializeField] private string songCodename;
    [SerializeField] private int coachesCount;
    
    [Header("Sidebar Buttons")]
    [SerializeField] private Button buttonCreateProject;
    [SerializeField] private Button buttonLoadProject;
    [SerializeField] private Button buttonLyrics;
    [SerializeField] private GameObject buttonOpenProjectFolder;
    [SerializeField] private GameObject buttonAssets;
    [SerializeField] private GameObject buttonSongData;
    
    [Header("Directory Window")]
    [SerializeField] private GameObject windowCreateDirectory;
    [SerializeField] private Button buttonDirectoryClose;
    [SerializeField] private Button buttonCodenameClose;
    [SerializeField] private Button buttonSelectRoot;
    [SerializeField] private Button buttonDirectoryNext;
    [SerializeField] private TMP_InputField inputDirectoryRoot;
    [SerializeField] private TextMeshProUGUI textDirectoryError;
    /// <summary>
    /// Root folder accepted by CheckDirectory; CheckProjectDirectory combines it with the typed
    /// codename, so it must be set before the codename window is used.
    /// </summary>
    private string pathRoot;
    
    [Header("Song Code Name Window")]
    [SerializeField] private GameObject windowSongCodename;
    [SerializeField] private TMP_InputField inputSongCodename;
    [SerializeField] private Button buttonCodenameCreate;
    [SerializeField] private Button buttonCodenameBack;
    [SerializeField] private TextMeshProUGUI textSongCodenameError;

    /// <summary>
    /// Full project folder: root plus codename for a new project, or the chosen folder for a loaded
    /// one; null until one of those succeeds.
    /// </summary>
    private string pathProject;
    
    [Header("JD Maker Menus")]
    [SerializeField] private JdMakerSongData menuSongData;
    [SerializeField] private GameObject menuJDInfo;
    [SerializeField] private JdMakerFilesAndAssets menuFilesAndAssets;
    
    [Header("Video Player")]
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private AudioSource musicPlayer;
    [SerializeField] private float videoStartTime = 0f; // Video start offset
    [SerializeField] private float songOffset = 0f; // Song offset (audio advances video)
    [SerializeField] private TMP_InputField inputVideoStartTime;
    [SerializeField] private TMP_InputField inputSongOffset;
    /// <summary>
    /// Video time minus videoStartTime, so it is negative while the video sits before the start
    /// offset.
    /// </summary>
    [SerializeField] private double elapsedSongTime;
    [SerializeField] private AudioSource menuMusic;
    
    /// <summary>
    /// Set by SetBPM; while it is zero or below, Update fires no beat events.
    /// </summary>
    private int bpm;
    /// <summary>
    /// Starts at -1 so that reaching beat index 0 counts as a change and fires the first beat.
    /// </summary>
    private int lastBeatIndex = -1;
    private float secondsPerBeat;
    
    [Header("Other Menus")]
    [SerializeField] private TextMeshProUGUI textTimeBeat;
    [SerializeField] private GameObject panelWindows;
    

    /// <summary>
    /// The back button both closes the windows and reopens the directory window, returning the user
    /// to the first step of project creation.
    /// </summary>
    private void Start()
    {
        videoPlayer.prepareCompleted += OnVideoPrepared; // Subscribe when video is ready
        StateDataController.jdMakerVideoPlayer = videoPlayer; // Reference for later
        
        textSongCodename.text = "";
        buttonCreateProject.onClick.AddListener(OpenCreateProjectMenu);
        buttonLoadProject.onClick.AddListener(OpenLoadProjectMenu);
        buttonLyrics.onClick.AddListener(OpenLyrics);
        
        buttonDirectoryClose.onClick.AddListener(CloseWindows);
        buttonSelectRoot.onClick.AddListener(OpenDirectoryWindow);
        buttonDirectoryNext.onClick.AddListener(CheckDirectory);
        inputDirectoryRoot.onValueChanged.AddListener(EnableDirectoryNextButton);
        buttonCodenameBack.onClick.AddListener(() => { CloseWindows(); OpenCreateProjectMenu(); });
        inputSongCodename.onValueChanged.AddListener(CheckCodename);
        buttonCodenameCreate.onClick.AddListener(CheckProjectDirectory);
        buttonCodenameClose.onClick.AddListener(CloseWindows);
    }
    
    private void OnDestroy()
    {
        videoPlayer.prepareCompleted -= OnVideoPrepared;
    }

    private void OnEnable()
    {
        CreationEvents.current.OnPlayerReset += ResetPlayer;
        CreationEvents.current.OnPlayerPause += OnPlayerPause;
        CreationEvents.current.OnMenuMusicToggle += ToggleMenuMusic;
        
        // Each time the menu becomes active, any half-finished creation dialog is hidden again.
        CloseWindows();
    }

    private void OnDisable()
    {
        CreationEvents.current.OnPlayerReset -= ResetPlayer;
        CreationEvents.current.OnPlayerPause -= OnPlayerPause;
        CreationEvents.current.OnMenuMusicToggle -= ToggleMenuMusic;
    }

    private void Update()
    {
        // Song time stops updating while the video is not playing; OnPlayerPause sets it once at
        // the moment of pausing.
        if (!videoPlayer.isPlaying) return;

        elapsedSongTime = videoPlayer.time - videoStartTime;
        StateDataController.elapsedSongTime = elapsedSongTime;

        if (bpm > 0)
        {
            secondsPerBeat = 60f / bpm;
            // With bpm 120, secondsPerBeat is 0.5; at an elapsed time of 3.2 s and a songOffset of
            // 0.2, the index is floor(3.0 / 0.5) = 6.
            int currentBeatIndex = Mathf.FloorToInt(((float)elapsedSongTime - songOffset) / secondsPerBeat);

            if (currentBeatIndex != lastBeatIndex)
            {
                // Index 6 sends beat 2 of a four-beat measure; before the offset the index is
                // negative, and the C# remainder keeps the sign, so -3 % 4 is -3.
                int beatInMeasure = currentBeatIndex % 4;
                GameEvents.current.DoBeat(beatInMeasure); // Fire your beat event
                lastBeatIndex = currentBeatIndex;
            }
        }
    }
    
    /// <summary>
    /// Next stays disabled until a folder is picked; a picked folder is validated at once through
    /// CheckDirectory, with no need to press Next.
    /// </summary>
    private void OpenDirectoryWindow()
    {
        buttonDirectoryNext.interactable = false;
        string[] path = StandaloneFileBrowser.OpenFolderPanel("Select Root Folder", "", false);
        
        if (path.Length > 0) // if not empty (if cancelled is empty)
        {
            inputDirectoryRoot.text = path[0];
            CheckDirectory();
        }
    }

    /// <summary>
    /// Any edit clears the previous error and allows Next only for non-empty text; whether the
    /// folder exists is checked later in CheckDirectory.
    /// </summary>
    private void EnableDirectoryNextButton(string directoryText)
    {
        textDirectoryError.text = "";
        
        if (directoryText.Length > 0)
        {
            buttonDirectoryNext.interactable = true;
        }
        else
        {
            buttonDirectoryNext.interactable = false;
        }
    }
    
    /// <summary>
    /// Strips everything but ASCII letters and digits, then lowercases, so "My Song!" becomes
    /// "mysong"; Create is enabled only when something is left.
    /// </summary>
    private void CheckCodename(string rawInput)
    {
        // Remove all characters that are NOT a-z or 0-9
        string clean = Regex.Replace(rawInput, "[^a-zA-Z0-9]", "").ToLower();

        // Push cleaned version back into the input only if it's different
        if (clean != rawInput)
        {
            inputSongCodename.text = clean;
        }
        
        textSongCodenameError.text = "";
        
        if (clean.Length > 0)
        {
            buttonCodenameCreate.interactable = true;
        }
        else
        {
            buttonCodenameCreate.interactable = false;
        }
    }

    /// <summary>
    /// Only an existing folder is stored as pathRoot and moves the user on to the codename step;
    /// otherwise the error stays until the path text changes.
    /// </summary>
    private void CheckDirectory()
    {
        string path = inputDirectoryRoot.text;
        
        if (Directory.Exists(path))
        {
            pathRoot = path;
            OpenCodeNameWindow();
        }
        else
        {
            textDirectoryError.text = "Selected Directory does not exist";
        }
    }
    
    private void CheckProjectDirectory()
    {
        // For example, root C:/Songs and codename mysong give C:/Songs/mysong; the typed codename
        // has already been cleaned by CheckCodename.
        string path = Path.Combine(pathRoot, inputSongCodename.text);
        
        // A new project needs a folder that does not exist yet; the label, codename and path are
        // committed only after this check passes.
        if (!Directory.Exists(path))
        {
            // config project dir
            textSongCodename.text = inputSongCodename.text;
            songCodename = inputSongCodename.text;
            pathProject = path;
            
            CreateProjectFolder();
        }
        else
        {
            textSongCodenameError.text = "Project with this codename already exists in the same path";
        }
    }

    /// <summary>
    /// Creates the folder, hides both the dialog and its backing panel, unlocks the tabs, then lets
    /// the assets menu inspect the new folder.
    /// </summary>
    private void CreateProjectFolder()
    {
        Directory.CreateDirectory(pathProject);
        panelWindows.SetActive(false);
        windowSongCodename.SetActive(false);
        EnableMenus();
        menuFilesAndAssets.CheckFiles();
    }
    
    /// <summary>
    /// Enables the three project tabs, then invokes the assets tab's click so it opens as if
    /// pressed, and hides the info menu.
    /// </summary>
    private void EnableMenus()
    {
        buttonOpenProjectFolder.GetComponent<ButtonTab>().EnableButton();
        buttonAssets.GetComponent<ButtonTab>().EnableButton();
        buttonSongData.GetComponent<ButtonTab>().EnableButton();
        buttonAssets.GetComponent<Button>().onClick.Invoke();
        menuJDInfo.SetActive(false);
    }

    private void OpenCodeNameWindow()
    {
        windowCreateDirectory.SetActive(false);
        windowSongCodename.SetActive(true);
        // Create stays disabled until CheckCodename sees a non-empty codename.
        buttonCodenameCreate.interactable = false;
        inputSongCodename.text = "";
    }

    private void CloseWindows()
    {
        panelWindows.SetActive(false);
        windowCreateDirectory.SetActive(false);
        windowSongCodename.SetActive(false);
    }
    
    private void OpenCreateProjectMenu()
    {
        panelWindows.SetActive(true);
        windowCreateDirectory.SetActive(true);
    }
    
    /// <summary>
    /// A folder counts as a project only if its own name matches the codename format used when
    /// creating; its full path becomes pathProject and its name the codename.
    /// </summary>
    private void OpenLoadProjectMenu()
    {
        string[] path = StandaloneFileBrowser.OpenFolderPanel("Select Project Folder", "", false);
        
        if (path.Length > 0) // file selected (if cancelled is empty)
        {
            inputDirectoryRoot.text = path[0];
            
            string directoryName = new DirectoryInfo(path[0]).Name; // name of selected folder
            
            if (IsValidLowercaseAlphanumeric(directoryName)) // if it has the correct format
            {
                // config project dir
                pathProject = path[0];
                songCodename = directoryName;
                textSongCodename.text = songCodename;
                
                EnableMenus();
                
                // get data from song configs file and assign its values to texts and inputs
                menuSongData.SetSongData(pathProject);
                
                // check the files inside the project directory
                menuFilesAndAssets.CheckFiles();
                
                // can open dancers and create jd info, because data exists already and no file modifications are needed until new video is loaded
                if (JDMakerMovements.current != null)
                    JDMakerMovements.current.dataCreated = false;
                
                // discord details and state
                StateDataController.activity = "Creating something new!";
                // Resets the activity status shared through StateDataController.
                StateDataController.activityDetails = "";
                StateDataController.currentSong = "";
            }
            else
            {
                string text = "No project was found in the selected folder";
                
                // The popup's single button runs CloseWindow, leaving the current project state
                // untouched.
                PopupsHandler.current.ShowInfoWindow(text, null, CloseWindow);
            }
        }
    }
    
    /* ------------------- OTHERS ------------------ */
    
    private void OpenLyrics()
    {
        // Confirming runs OpenKmake, which opens an external lyrics editor in the browser;
        // cancelling only closes the dialog.
        string text = "You can create your lyrics file using Kmake Blue (by Rowan.T)\n Do you want to open Kmake Blue in your Internet Browser?";
        
        PopupsHandler.current.ShowConfirmWindow(
            text,
            "Open Kmake Blue",
            "Cancel",
            OpenKmake,
            CloseWindow);
    }

    // Call this when pressing "apply"
    private void ResetPlayer()
    {
        // Pauses first, then reads both offsets through StateDataController.ParseTime. The video
        // is seeked to the start offset and the music to zero, so song time starts again at zero.
        CreationEvents.current.PausePlayer();
        
        videoStartTime = StateDataController.ParseTime(inputVideoStartTime.text);
        songOffset = StateDataController.ParseTime(inputSongOffset.text);
        
        StateDataController.jdMakerVideoStartTime = videoStartTime;
        
        videoPlayer.time = videoStartTime; // Set the video to the calculated start time
        musicPlayer.time = 0;
        
        elapsedSongTime = 0; // reset songtime
        StateDataController.elapsedSongTime = 0;
    }
    
    private void OnPlayerPause()
    {
        // Update stops while the video is paused, so the frozen song time is captured here.
        elapsedSongTime = videoPlayer.time - videoStartTime;
        StateDataController.elapsedSongTime = elapsedSongTime; // set songtime to what the player should be at
    }
    
    // only called when creating a new video player
    private void OnVideoPrepared(VideoPlayer video)
    {
        Debug.Log("Video loaded");
    }
    
    private void CloseWindow(DialogWindowComponent dialog)
    {
        // Each dialog passed here must carry an AudioSource, which plays its click sound before
        // the dialog closes.
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }
    
    private void OpenKmake(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
        Application.OpenURL("https://lyrics-editor.example/");
    }
    
    /// <summary>
    /// Needs at least one character, all of them a–z or 0–9: "mysong2" passes, while "MySong" and
    /// "" fail.
    /// </summary>
    public bool IsValidLowercaseAlphanumeric(string input)
    {
        return Regex.IsMatch(input, @"^[a-z0-9]+$");
    }
    
    public string GetProjectPath()
    {
        return pathProject;
    }

    public void SetCoachesCount(int count)
    {
        coachesCount = count;
    }

    /// <summary>
    /// Stores the BPM used by Update and shows the beat length, so 120 shows "0.5 seconds"; 0 gives
    /// infinity from float division rather than an error.
    /// </summary>
    public void SetBPM(int value)
    {
        bpm = value;
        var secondsPerBeat = 60f / bpm;
        textTimeBeat.text = secondsPerBeat.ToString() + " seconds";
    }

    public int GetCoachesCount()
    {
        return coachesCount;
    }

    public string GetProjectCodename()
    {
        return songCodename;
    }
    
    /// <summary>
    /// Pauses and resumes rather than stopping, so the menu track carries on from where it was.
    /// </summary>
    private void ToggleMenuMusic(bool state)
    {
        if (state)
            menuMusic.UnPause();
        else
            menuMusic.Pause();
    }
}
