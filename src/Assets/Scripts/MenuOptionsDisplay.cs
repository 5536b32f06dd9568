/*
 * Builds and persists the display settings menu: window mode, refresh rate, resolution, FPS
 * counter, video map resolution and effects quality. Start attaches a handler to each dropdown,
 * takes Screen.resolutions once, and then fills each dropdown, restoring choices from PlayerPrefs
 * where they exist. The refresh rate and resolution lists are linked: the resolutions offered are
 * only those at the selected rate. Choosing a new rate therefore rebuilds the resolution list.
 * Handlers apply a choice to Screen, QualitySettings, Application or a RenderTexture and record it
 * in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class MenuOptionsDisplay : MonoBehaviour
{
    /// <summary>
    /// Labels for the window-mode dropdown; SetFullscreen reads the chosen label back from this
    /// list by index.
    /// </summary>
    List<string> modesOptions = new List<string>();

    [Header("Full screen")]
    [SerializeField]
    TMP_Dropdown
       dropdownFullscreen;

    [Header("Resolutions")]
    Resolution[]
       resolutions;

    [SerializeField]
    TMP_Dropdown
       dropdownResolution;

    /// <summary>
    /// Resolutions offered in the resolution dropdown; its indices line up one-to-one with the
    /// dropdown options, which SetResolution relies on.
    /// </summary>
    List<Resolution>
       filteredResolutions;

    [Header("Refresh Rate")]
    [SerializeField]
    TMP_Dropdown
       dropdownRefreshRate;

    /// <summary>
    /// Distinct refresh rates. The dropdown options come from this set's enumeration order, and
    /// SetRefreshRate and UpdateResolutionsList look rates up by position in that same order, so
    /// the set must not change between building and lookup.
    /// </summary>
    HashSet<double>
       filteredRefRate;

    List<string>
       yesNoOptions = new List<string>();
    [Header("Show FPS")]
    [SerializeField]
    TMP_Dropdown
       dropdownShowFps;

    [SerializeField]
    GameObject
        textFps;

    List<string>
       mapResolutionOptions = new List<string>();
    [Header("Map Resolution")]
    [SerializeField]
    TMP_Dropdown
       dropdownMapResolution;

    [SerializeField]
    RenderTexture
        videoMapTexture;

    List<string>
        effectsOptions = new List<string>();

    [Header("Effects Quality")]
    [SerializeField]
    TMP_Dropdown
        dropdownEffectsQuality;

    double currentRefreshRate;
    /// <summary>
    /// Kept across calls, so if no listed resolution matches the screen, the previous index
    /// (initially 0) is reused.
    /// </summary>
    int currentResolutionIndex = 0;
    int currentRefreshRateIndex = 0;
    void Start()
    {

        // Listeners are attached before the Update methods assign dropdown values, so any
        // assignment that changes a value also runs its handler and writes to PlayerPrefs.
        dropdownResolution.onValueChanged.AddListener(SetResolution);
        dropdownRefreshRate.onValueChanged.AddListener(SetRefreshRate);
        dropdownFullscreen.onValueChanged.AddListener(SetFullscreen);
        dropdownShowFps.onValueChanged.AddListener(SetFpsView);
        dropdownMapResolution.onValueChanged.AddListener(SetMapResolution);
        dropdownEffectsQuality.onValueChanged.AddListener(SetEffectsQuality);

        resolutions = Screen.resolutions;
        filteredResolutions = new List<Resolution>();
        filteredRefRate = new HashSet<double>();

        UpdateFullscreenOptions();
        // Also rebuilds the resolution list, which depends on the refresh rate selected there.
        UpdateRefreshRateList();
        UpdateShowFpsOptions();
        UpdateMapResolutionOptions();
        UpdateEffectsOptions();
    }

    private void UpdateMapResolutionOptions()
    {
        mapResolutionOptions.Add("1080p");
        mapResolutionOptions.Add("720p");
        mapResolutionOptions.Add("480p");
        mapResolutionOptions.Add("360p");

        dropdownMapResolution.ClearOptions();
        dropdownMapResolution.AddOptions(mapResolutionOptions);

        // The saved value is a label; a string matching none of the cases leaves the dropdown
        // value unchanged.
        if (PlayerPrefs.HasKey("mapResolution"))
        {
            switch (PlayerPrefs.GetString("mapResolution"))
            {
                case "1080p":
                    dropdownMapResolution.value = 0;
                    break;

                case "720p":
                    dropdownMapResolution.value = 1;
                    break;
                case "480p":
                    dropdownMapResolution.value = 2;
                    break;
                case "360p":
                    dropdownMapResolution.value = 3;
                    break;
            }
        }
        else
        {
            dropdownMapResolution.value = 0;
        }

        dropdownMapResolution.RefreshShownValue();
    }

    private void UpdateEffectsOptions()
    {
        effectsOptions.Add("Fancy");
        effectsOptions.Add("Fast");

        dropdownEffectsQuality.ClearOptions();
        dropdownEffectsQuality.AddOptions(effectsOptions);

        if (PlayerPrefs.HasKey("effectsQuality"))
        {
            // Any stored value other than 0 selects "Fast" (index 1), which is also the default
            // when nothing is stored.
            if (PlayerPrefs.GetInt("effectsQuality") == 0)
            {
                dropdownEffectsQuality.value = 0;
            }
            else
            {
                dropdownEffectsQuality.value = 1;
            }
        }
        else
        {
            dropdownEffectsQuality.value = 1;
        }

        dropdownEffectsQuality.RefreshShownValue();
    }

    private void UpdateShowFpsOptions()
    {
        yesNoOptions.Add("No");
        yesNoOptions.Add("Yes");

        dropdownShowFps.ClearOptions();
        dropdownShowFps.AddOptions(yesNoOptions);

        // Any nonzero stored value counts as "Yes"; with nothing stored the counter is off.
        if (PlayerPrefs.HasKey("showFps"))
        {
            if (PlayerPrefs.GetInt("showFps") == 0)
            {
                dropdownShowFps.value = 0;
            }
            else
            {
                dropdownShowFps.value = 1;
            }
        }
        else
        {
            dropdownShowFps.value = 0;
        }


        dropdownShowFps.RefreshShownValue();
    }

    private void UpdateFullscreenOptions()
    {
        modesOptions.Clear();
        modesOptions.Add("Full Screen");
        modesOptions.Add("Windowed");
        

        dropdownFullscreen.ClearOptions();
        dropdownFullscreen.AddOptions(modesOptions);

        //Check which Full Screen mode the Player Prefs has
        if (PlayerPrefs.HasKey("windowMode"))
        {
            // Only an exact "Full Screen" string selects index 0; any other stored string selects
            // Windowed.
            if (PlayerPrefs.GetString("windowMode") == "Full Screen")
            {
                dropdownFullscreen.value = 0;
            }else{
                dropdownFullscreen.value = 1;
            }
        }else{
            dropdownFullscreen.value = 0;
        }
        dropdownFullscreen.RefreshShownValue();
    }

    void UpdateRefreshRateList()
    {
        currentRefreshRate = Screen.currentResolution.refreshRateRatio.value;

        dropdownRefreshRate.ClearOptions();

        filteredRefRate.Clear();

        for (int i = 0; i < resolutions.Length; i++)
        {
            // Screen.resolutions lists each size once per rate, so many entries share a rate; only
            // the first of each is kept.
            if (!filteredRefRate.Contains(resolutions[i].refreshRateRatio.value))
            {
                filteredRefRate.Add(resolutions[i].refreshRateRatio.value);
            }
        }

        var refreshRateStrings = new List<string>();
        var counter = 0;

        foreach (double refreshRate in filteredRefRate)
        {
            var refreshStringData = refreshRate.ToString() + " Hz";
            refreshRateStrings.Add(refreshStringData);

            // Marks the rate the monitor runs at now, so the dropdown opens on it.
            if (refreshRate == Screen.currentResolution.refreshRateRatio.value)
            {
                currentRefreshRateIndex = counter;
            }
            counter++;
        }

        dropdownRefreshRate.AddOptions(refreshRateStrings);

        dropdownRefreshRate.value = currentRefreshRateIndex;

        dropdownRefreshRate.RefreshShownValue();

        UpdateResolutionsList();
    }

    void UpdateResolutionsList()
    {
        dropdownResolution.ClearOptions();

        filteredResolutions.Clear();

        // Reads the rate at the dropdown's selected position; ElementAtOrDefault yields 0 for a
        // position past the end, and then no resolution matches.
        currentRefreshRate = filteredRefRate.ElementAtOrDefault(dropdownRefreshRate.value);

        for (int i = 0; i < resolutions.Length; i++)
        {
            // Keeps only widescreen sizes with width/height of at least 1.6: 1440x900 (1.6) and
            // 1920x1080 (about 1.78) pass, 1280x1024 (1.25) does not.
            if ((float)resolutions[i].width / resolutions[i].height >= 1.6f)
            {
                if (resolutions[i].refreshRateRatio.value == currentRefreshRate)
                {
                    filteredResolutions.Add(resolutions[i]);
                }
            }
        }

        var resolutionStrings = new List<string>();
        var counter = 0;

        foreach (Resolution filteredRes in filteredResolutions)
        {
            var resolutionData = filteredRes.width.ToString() + "x" + filteredRes.height.ToString();

            resolutionStrings.Add(resolutionData);

            // Compares against the current window size, not the monitor's, to choose the initial
            // selection.
            if (filteredRes.width ==  Screen.width && filteredRes.height == Screen.height)
            {
                currentResolutionIndex = counter;
            }
            counter++;
        }

        dropdownResolution.AddOptions(resolutionStrings);

        dropdownResolution.value = currentResolutionIndex;

        dropdownResolution.RefreshShownValue();
    }

    void SetResolution(int resolutionIndex)
    {
       Resolution resolution = filteredResolutions[resolutionIndex];
       // Keeps the current full-screen flag, so only the size changes.
       Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
       PlayerPrefs.SetInt("resolutionWidth", resolution.width);
       PlayerPrefs.SetInt("resolutionHeigh", resolution.height);
    }

    void SetRefreshRate(int refreshIndex)
    {
        var refreshRate = filteredRefRate.ElementAt(refreshIndex);
        // vSync is turned off because Unity ignores targetFrameRate while vSyncCount is above 0.
        QualitySettings.vSyncCount = 0;


        // The cast truncates, so 59.94 Hz becomes a 59 fps cap.
        Application.targetFrameRate = (int)refreshRate;

        PlayerPrefs.SetInt("refreshRate", (int) refreshRate);
        Debug.Log("Frame rate set to: "+ ((int)refreshRate).ToString());

        // The resolution list depends on the chosen rate, so it is rebuilt after each change.
        UpdateResolutionsList();
    }
    
   void SetFullscreen(int optionIndex)
   {
        // Maps the index back to its label, so the same string drives the mode choice and the
        // saved value.
        string newFullscreenModes = modesOptions[optionIndex];

        if (newFullscreenModes == "Full Screen")
        {
            Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
        }else{
            Screen.fullScreenMode = FullScreenMode.Windowed; 
        }
       

       PlayerPrefs.SetString("windowMode", newFullscreenModes);
   }

    void SetFpsView(int optionIndex)
    {
        switch (optionIndex)
        {
            case 0:
                textFps.SetActive(false);
                break;

            case 1:
                textFps.SetActive(true);
                break;
        }
      
        // Stores the index directly, matching the 0/1 test in UpdateShowFpsOptions.
        PlayerPrefs.SetInt("showFps", optionIndex);
    }


    private void SetEffectsQuality(int optionIndex)
    {
        // Only records the choice; nothing in this method applies it.
        PlayerPrefs.SetInt("effectsQuality", optionIndex);
    }

    private void SetMapResolution(int optionIndex)
    {
        int resWidth = 0;
        int resHeigth = 0;

        // Each option is a 16:9 size, e.g. index 1 gives 1280x720, and the saved label matches the
        // case names UpdateMapResolutionOptions reads back.
        switch (optionIndex)
        {
            case 0:
                PlayerPrefs.SetString("mapResolution", "1080p");
                resWidth = 1920;
                resHeigth = 1080;
                break;

            case 1:
                PlayerPrefs.SetString("mapResolution", "720p");
                resWidth = 1280;
                resHeigth = 720;
                break;

            case 2:
                PlayerPrefs.SetString("mapResolution", "480p");
                resWidth = 854;
                resHeigth = 480;
                break;

            case 3:
                PlayerPrefs.SetString("mapResolution", "360p");
                resWidth = 640;
                resHeigth = 360;
                break;
        }

        // Without an assigned texture, only the preference is saved.
        if (videoMapTexture)
        {
            // Unity requires a created RenderTexture to be released before its size changes; it is
            // recreated at the new size when next used.
            videoMapTexture.Release();
            videoMapTexture.width = resWidth;
            videoMapTexture.height = resHeigth;
        }
    }
}
