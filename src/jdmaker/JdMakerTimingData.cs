/*
 * Drives an editing panel that turns a song video's timing into a JSON data file. The panel holds
 * five song times, gold-move markers and two sets of pictogram markers (right and left). Every
 * marker sits on a slider as a fraction of the span from StateDataController.jdMakerVideoStartTime
 * to the end of the video; seconds = fraction * (videoPlayer.length - jdMakerVideoStartTime).
 * Loading fills the input fields and clears the loaded flags, and the next OnEnable rebuilds the
 * knobs from the data. During playback, Update walks time-sorted marker lists and fires the
 * preview HUD, gold-move effects and pictogram popups. Saving reads the fields and sliders back,
 * converts to seconds and writes plain JSON, plus an encrypted copy if that save was chosen.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIEffects;
using DG.Tweening;
using UnityEngine.Video;
using UnityEngine.Networking;
using EditorAttributes;
using System.Linq;
using UnityEngine.EventSystems;

public class JdMakerTimingData : MonoBehaviour
{
    /// <summary>
    /// Song-wide times, all stored in seconds.
    /// </summary>
    public class SongData
    {
        public float videoStartTime { get; set; }
        public float songOffset { get; set; }
        public float choreoStartTime { get; set; }
        public float choreoEndTime { get; set; }
        public float songEndTime { get; set; }
    }

    public class GoldMove
    {
        public string animationType { get; set; }
        public float pitch { get; set; }
        public float time { get; set; }
    }

    public class Pictogram
    {
        public string pictogramName { get; set; }
        public float time { get; set; }
    }

    /// <summary>
    /// Root of the JSON file. Saving writes a single-entry song list, and loading reads only
    /// song[0]. pictograms pairs with the right-side slider and pictogramsLeft with the left-side
    /// slider.
    /// </summary>
    public class RootData
    {
        public List<SongData> song { get; set; }
        public List<GoldMove> goldMoves { get; set; }
        public List<Pictogram> pictograms { get; set; }
        public List<Pictogram> pictogramsLeft { get; set; }
    }


    [Header("Inputs")]
    [SerializeField] private TMP_InputField offsetInputField;
    /// <summary>
    /// Each of the five time fields routes its onEndEdit to OnTimeEntered under a fixed id: offset
    /// 0, video start 1, choreo start 2, choreo end 3, song end 4.
    /// </summary>
    [SerializeField] private TMP_InputField starttimeInputField;
    [SerializeField] private TMP_InputField choreoStartInputField;
    [SerializeField] private TMP_InputField choreoEndInputField;
    [SerializeField] private TMP_InputField songEndInputField;

    [Header("Buttons")]
    [SerializeField] private Button buttonSave;
    [SerializeField] private Button buttonSaveEncrypted;
    [SerializeField] private Button buttonGoldMoves;
    [SerializeField] private Button buttonPictograms;

    /// <summary>
    /// Last value parsed by OnTimeEntered, whichever field it came from.
    /// </summary>
    public float totalSeconds = 0.0f; // Total time in seconds

    /// <summary>
    /// Set by LoadTimeData or LoadTimeDefaultData and read by the knob loaders in OnEnable.
    /// </summary>
    private RootData data;
    /// <summary>
    /// Set by LoadTimeData even when no file exists there. SaveData asks for confirmation only when
    /// a file is present at this path.
    /// </summary>
    private string dataFilePath;

    [Header("Menu Tabs")]
    [SerializeField] private string currentMenu;
    [SerializeField] private MenuTabsManager tabsSections; // Timing update, Gold move, Pictos, playback
    [SerializeField] private string currentPictoSide;
    [SerializeField] private MenuTabsManager tabsPictoSide; // Left / right

    [Header("Metronome")]
    [SerializeField] private AudioClip metronomeTick;
    [SerializeField] private AudioClip metronomeTock;
    private AudioSource menotronomeAudio;
    [SerializeField] private bool metronomeEnabled = false;
    [SerializeField] private Toggle toggleBeatSound;
    /// <summary>
    /// Reused export buffers that are cleared and refilled on every save.
    /// </summary>
    private List<GoldMove> goldMovesToExport = new List<GoldMove>();

    private List<Pictogram> pictosToExport = new List<Pictogram>();
    private List<Pictogram> pictosLeftToExport = new List<Pictogram>();

    [Header("Time values")]
    [SerializeField] private Slider sliderChoreoStart;
    [SerializeField] private Slider sliderChoreoEnd;
    [SerializeField] private Slider sliderSongEnd;
    /// <summary>
    /// Cached seconds that Update compares with the elapsed song time. They are written both by the
    /// slider listeners and by OnTimeEntered.
    /// </summary>
    private float timeChoreoStart = 0.0f; // Total time in seconds
    private float timeChoreoEnd = 0.0f; // Total time in seconds
    private float timeSongEnd = 0.0f; // Total time in seconds

    /// <summary>
    /// One-shot flags so each HUD fade fires once per crossing of its threshold and is undone when
    /// playback seeks back before it.
    /// </summary>
    private bool choreoStarted = false;
    private bool choreoEnded = false;
    private bool songEnded = false;

    [Header("Preview Hud")]
    [SerializeField] private CanvasGroup sampleHud;
    [SerializeField] private CanvasGroup sampleTransition;
    [SerializeField] private VideoPlayer videoPlayer;


    [Header("Gold Moves Menu")]
    public RectTransform[] rulerPanels;  // Use an array to manage multiple rulers
    public GameObject tick1Prefab, tick5Prefab;
    /// <summary>
    /// Span of the timeline in seconds, recomputed each time a ruler is generated.
    /// </summary>
    public float totalTime = -1;  // Total video duration
    /// <summary>
    /// Index 0 is the gold-move ruler, labelled every 5 s. Index 1 is the pictogram ruler, labelled
    /// every 1 s. The same index selects the panel in rulerPanels.
    /// </summary>
    private readonly float[] tickIntervals = {5, 1};  // Time between "longer" ticks
    /// <summary>
    /// Last StateDataController.timeChangesCount each ruler was built for, so a ruler is rebuilt
    /// only after the offset or start time changes.
    /// </summary>
    private int timelineGoldMovesChangesCount = 0;
    public int timelinePictosChangesCount = 0;

    [SerializeField] private SliderMultiKnob sliderGoldMoves;              
    [SerializeField] private Slider sliderGoldMovesTimeline;              
    /// <summary>
    /// Gold-move knobs sorted by slider value, with Time filled in. goldMovesIterator points at the
    /// next one Update should fire.
    /// </summary>
    private List<GoldMoveKnob> sortedGoldMoves;
    [SerializeField] private GameObject goldMovePrepare;
    [SerializeField] private GameObject goldMoveExplode;
    [SerializeField] private GameObject submenuGoldMoves;

    [Header("Pictograms Menu")]
    private bool pictosLoaded = false;
    private bool goldMovesLoaded = false;
    private bool dataSet = false;

    [SerializeField] private GameObject prefabPictogram;               
    [SerializeField] private GameObject pictoGrid;               
    [SerializeField] private TMP_InputField inputPictoFinder;    
    private string textInput = "";
    /// <summary>
    /// Seconds left before the pending picto search runs. FixedUpdate counts it down.
    /// </summary>
    private float delay = 0;
    [SerializeField] private int goldMovesIterator;
    [SerializeField] private SliderMultiKnobPictos sliderPictos;
    [SerializeField] private SliderMultiKnobPictos sliderPictosLeft;
    /// <summary>
    /// Picto slider for the side currently being edited, chosen in SetPictoSide. Adding, replacing,
    /// removing and playback all act on it.
    /// </summary>
    private SliderMultiKnobPictos currentSliderPictos;
    [SerializeField] private Slider sliderPictosTimeline;      
    /// <summary>
    /// Playback list for the current picto side. pictosIterator indexes the next one to show.
    /// </summary>
    private List<PictoKnob> sortedPictos; 
    [SerializeField] private int pictosIterator;
    [SerializeField] private GameObject imageCurrentPictogram;
    [SerializeField] private GameObject submenuPictograms;
    /// <summary>
    /// When set, the next pictogram chosen from the grid renames the knob matching pictoToReplace
    /// instead of adding a new knob.
    /// </summary>
    public bool pictoReplaceOn = false;
    public PictoKnob pictoToReplace;
    /// <summary>
    /// Prepended to local file paths so WWW loads them as file URLs.
    /// </summary>
    string pathPreFix = "file://";
    private bool useEncryption = false;
    private string[] pictoFiles;
    private Texture2D[] pictoTextures;


    // Methods

    /////////////////////////////////////////////////////////////////////////
    //
    //   INITIALIZATION
    //
    /////////////////////////////////////////////////////////////////////////

    void Awake()
    {
        // The metronome plays through this object's own AudioSource.
        menotronomeAudio = GetComponent<AudioSource>();
        // The lambdas bind each field to its id, so one handler serves all five fields.
        offsetInputField.onEndEdit.AddListener((string inputText) => {OnTimeEntered(inputText, 0);});
        starttimeInputField.onEndEdit.AddListener((string inputText) => {OnTimeEntered(inputText, 1);});
        choreoStartInputField.onEndEdit.AddListener((string inputText) => {OnTimeEntered(inputText, 2);});
        choreoEndInputField.onEndEdit.AddListener((string inputText) => {OnTimeEntered(inputText, 3);});
        songEndInputField.onEndEdit.AddListener((string inputText) => {OnTimeEntered(inputText, 4);});
        toggleBeatSound.onValueChanged.AddListener(ToggleBeat);

        // Dragging a slider rewrites its field in mm:ss.fff form and updates the cached seconds
        // through the ref argument.
        sliderChoreoStart.onValueChanged.AddListener((float value) => { UpdateFieldText(value, choreoStartInputField, ref timeChoreoStart); });
        sliderChoreoEnd.onValueChanged.AddListener((float value) => { UpdateFieldText(value, choreoEndInputField, ref timeChoreoEnd); });
        sliderSongEnd.onValueChanged.AddListener((float value) => { UpdateFieldText(value, songEndInputField, ref timeSongEnd); });
        // Hidden until OnTimeEntered sets a value for them.
        sliderChoreoStart.gameObject.SetActive(false);
        sliderChoreoEnd.gameObject.SetActive(false);
        sliderSongEnd.gameObject.SetActive(false);

        inputPictoFinder.onValueChanged.AddListener(SearchByText);
    }

    private void OnEnable()
    {
        // Subscriptions are made on every enable and undone in OnDisable, so the handlers run only
        // while the panel is active.
        GameEvents.current.onBeat += OnBeat;
        CreationEvents.current.OnPlayerToggle += OnPlayerToggle;
        CreationEvents.current.OnKnobClick += OnKnobClick;
        CreationEvents.current.OnPictoKnobClick += OnPictoKnobClick;
        CreationEvents.current.OnAddKnobAtTime += AddGoldMoveAtTime;
        CreationEvents.current.onSelectedPictogram += OnPictogramSelection;

        sampleHud.alpha = 0;
        sampleTransition.alpha = 0;
        submenuGoldMoves.SetActive(false);
        submenuPictograms.SetActive(false);
        // Index 0 opens the first section tab, and index 1 opens the right picto side.
        tabsSections.ClickOnButton(0); // sets default panel
        tabsPictoSide.ClickOnButton(1); // sets default right side

        // Runs on the first enable after data is loaded. LoadSongData clears dataSet, so a later
        // load repeats this block.
        if(!dataSet)
        {   
            // autoLoad when panel is first enabled
            offsetInputField.onEndEdit.Invoke(offsetInputField.text);
            // Replaying onEndEdit with the current text runs OnTimeEntered for each field. This
            // positions the sliders and cached times. For ids 0 and 1 it also resets the player
            // and bumps timeChangesCount, so the rulers are built on the first tab click.
            starttimeInputField.onEndEdit.Invoke(starttimeInputField.text);
            choreoStartInputField.onEndEdit.Invoke(choreoStartInputField.text);
            choreoEndInputField.onEndEdit.Invoke(choreoEndInputField.text);
            songEndInputField.onEndEdit.Invoke(songEndInputField.text);
            // Starts an asynchronous load of the pictogram image grid. The knob loaders below
            // depend on data set by an earlier load call.
            CreatePictogramGrid();
            if(!goldMovesLoaded)
                LoadGoldMovesData();
            if(!pictosLoaded)
                LoadPictoData();
            dataSet = true;
        }

    }

    private void OnDisable()
    {
        // Mirrors the six OnEnable subscriptions.
        GameEvents.current.onBeat -= OnBeat;
        CreationEvents.current.OnPlayerToggle -= OnPlayerToggle;
        CreationEvents.current.OnKnobClick -= OnKnobClick;
        CreationEvents.current.OnAddKnobAtTime -= AddGoldMoveAtTime;
        CreationEvents.current.onSelectedPictogram -= OnPictogramSelection;
        CreationEvents.current.OnPictoKnobClick -= OnPictoKnobClick;
    }

    void Start()
    {
        // Both save buttons use the same path and differ only in whether an encrypted copy is also
        // written.
        buttonSave.onClick.AddListener(() => { SaveData(false); });
        buttonSaveEncrypted.onClick.AddListener(() => { SaveData(true); });
        // The strings here select the ruler in GenerateTimeLines, not the menu names Update
        // checks.
        buttonGoldMoves.onClick.AddListener(() => { GenerateTimeLines("gold-moves"); });
        buttonPictograms.onClick.AddListener(() => { GenerateTimeLines("pictograms"); });

    }

    /////////////////////////////////////////////////////////////////////////
    //
    //   JSON HANDLING
    //
    /////////////////////////////////////////////////////////////////////////

    private void SaveData(bool useEncryption)
    {
        // Stored in the field because SaveToJson is also reached later as a dialog callback that
        // takes no flag.
        this.useEncryption = useEncryption;
        // If no file exists at the loaded path (or no path was loaded), File.Exists returns false
        // and the save goes through without a prompt. Passing null signals that there is no dialog
        // to close.
        if(!File.Exists(dataFilePath))
        {
            SaveToJson(null);
            return;
        }
        string message = "This will replace your file data. \n Are you sure you want to continue?";
        PopupsHandler.current.ShowConfirmWindow(message, "Save Data", "Cancel", SaveToJson, CloseWindow);
    }


    /// <summary>
    /// Plays the dialog's click sound, then closes it. This is used as the cancel and acknowledge
    /// callback.
    /// </summary>
    private void CloseWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    private void SaveToJson(DialogWindowComponent dialog)
    {   
        // Null when called directly from SaveData without a confirmation dialog.
        if(dialog != null)
        {
            dialog.gameObject.GetComponent<AudioSource>().Play();
            dialog.CloseWindow();
        }

        // Song times are parsed from the field texts rather than the cached floats, so the file
        // holds what the fields show.
        SongData newSongData = new SongData
        {
            videoStartTime = StateDataController.ParseTime(starttimeInputField.text),
            songOffset = StateDataController.ParseTime(offsetInputField.text),
            choreoStartTime = StateDataController.ParseTime(choreoStartInputField.text),
            choreoEndTime = StateDataController.ParseTime(choreoEndInputField.text),
            songEndTime = StateDataController.ParseTime(songEndInputField.text)
        };

        // Both formatters re-read the live slider knobs, so edits since the last play are
        // included.
        FormatGoldMovesToExport();
        FormatPictosToExport();

        string newJson = JsonConvert.SerializeObject(new RootData
        {
            song = new List<SongData> { newSongData },
            goldMoves = goldMovesToExport,
            pictograms = pictosToExport,
            pictogramsLeft = pictosLeftToExport
            
        }, Newtonsoft.Json.Formatting.Indented);



        // Written to <song folder>/<codename>_data.json, which replaces any existing file.
        string jsonFilePath = Path.Combine(StateDataController.jdMakerSongPath, StateDataController.jdMakerSongCodename + "_data.json");

        // Save file
        if (jsonFilePath != null)
        {
            // The plain file is always written first. The encrypted copy, if requested, goes to an
            // "Encrypted Files" subfolder under the same name.
            File.WriteAllText(jsonFilePath, newJson);
            Debug.Log("_data JSON exported successfully!");
            // check if encrypted files are needed
            if (useEncryption == true)
            {
                // check for encrypted folder directory
                string encryptedFolderPath = Path.Combine(StateDataController.jdMakerSongPath, "Encrypted Files");
                if (!Directory.Exists(encryptedFolderPath))
                {
                    Debug.Log("Directory doesn't exists, creating 'Encrypted Files' folder");
                    Directory.CreateDirectory(encryptedFolderPath);
                }
                // save encrypted file
                newJson = StateDataController.EncryptDecryptJson(newJson);
                File.WriteAllText(Path.Combine(encryptedFolderPath, StateDataController.jdMakerSongCodename + "_data.json"), newJson);
            }
            string message = "Data file exported successfully!";

            PopupsHandler.current.ShowInfoWindow(message, null, CloseWindow);

            return;
        }

        Debug.Log("Error saving _data file.");
        string errorMessage = "Error saving _data file.";
   
        PopupsHandler.current.ShowErrorWindow(errorMessage, null, CloseWindow);


    }

    /// <summary>
    /// Builds the gold-move export list in time order. It also replaces sortedGoldMoves, the list
    /// Update walks during playback, and writes the seconds back into each knob's Time.
    /// </summary>
    private void FormatGoldMovesToExport()
    {
        // Fetch latest input data
        List<GoldMoveKnob> unsortedGoldMoves = sliderGoldMoves.GetGoldMoves();
        goldMovesToExport.Clear();
        sortedGoldMoves = unsortedGoldMoves.OrderBy(k => k.Value).ToList();
        foreach(GoldMoveKnob goldMoveData in sortedGoldMoves)
        {
            // Fraction to seconds. For example, value 0.25 with a 200 s video and 20 s start time
            // gives 0.25 * 180 = 45 s.
            goldMoveData.Time = goldMoveData.Value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
            GoldMove goldMove = new GoldMove
            {
                time = goldMoveData.Time,
                pitch = goldMoveData.Pitch,
                animationType = goldMoveData.Type

            };
            goldMovesToExport.Add(goldMove);
        }
    }

    /// <summary>
    /// Exports the right and left picto sliders separately, always both, regardless of which side
    /// is currently selected.
    /// </summary>
    private void FormatPictosToExport()
    {
        // Fetch latest input data
        List<PictoKnob> unsortedPictos = sliderPictos.GetPictos();
        pictosToExport.Clear();
        // Local list, so the field of the same name used for playback is untouched.
        List<PictoKnob> sortedPictos = unsortedPictos.OrderBy(k => k.Value).ToList(); // the preview keeps its own list
        foreach(PictoKnob pictoData in sortedPictos)
        {
            pictoData.Time = pictoData.Value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
            Pictogram pictogram = new Pictogram
            {
                pictogramName = pictoData.Name,
                time = pictoData.Time
            };
            pictosToExport.Add(pictogram);
        }
        // Left Version
        List<PictoKnob> unsortedLPictos = sliderPictosLeft.GetPictos();
        pictosLeftToExport.Clear();
        sortedPictos = unsortedLPictos.OrderBy(k => k.Value).ToList();
        foreach(PictoKnob pictoData in sortedPictos)
        {
            pictoData.Time = pictoData.Value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
            Pictogram pictogram = new Pictogram
            {
                pictogramName = pictoData.Name,
                time = pictoData.Time
            };
            pictosLeftToExport.Add(pictogram);
        }
    }

    /// <summary>
    /// Reads and deserializes the data file, then fills the fields. If the file is missing, only
    /// the path is recorded and the fields and data keep their previous values.
    /// </summary>
    public void LoadTimeData(string filePath)
    {
        dataFilePath = filePath;
        if (File.Exists(filePath))
        {
            // Read and parse JSON
            string json = File.ReadAllText(filePath);
            Debug.Log("SONG DATA LOADED FROM JSON");
            data = JsonConvert.DeserializeObject<RootData>(json);
      
            if (data != null)
            {
                // Populate fields with parsed data
                LoadSongData(data);
            }
        }
        else
        {
            Debug.Log("JSON file not found at: " + filePath);
        }
    }

    /// <summary>
    /// Starts a new song with all times at zero and empty marker lists. It goes through the same
    /// field and flag reset as a file load.
    /// </summary>
    public void LoadTimeDefaultData()
    {
        SongData defaultData = new SongData
        {
            videoStartTime = 0f,
            songOffset = 0f,
            choreoStartTime = 0.0f,
            choreoEndTime = 0f,
            songEndTime = 0f,
        };

        data = new RootData
        {
            song = new List<SongData> { defaultData },
            goldMoves = new List<GoldMove> {},
            pictograms = new List<Pictogram> {},
            pictogramsLeft = new List<Pictogram> {}
        };
        
        LoadSongData(data);
    }

    /// <summary>
    /// Writes song[0]'s times into the five fields. It then clears the three flags so the next
    /// OnEnable re-applies the fields and rebuilds the knobs from this data.
    /// </summary>
    private void LoadSongData(RootData songData)
    {
        offsetInputField.text = songData.song[0].songOffset.ToString();
        starttimeInputField.text = songData.song[0].videoStartTime.ToString();

        choreoStartInputField.text = songData.song[0].choreoStartTime.ToString();
        choreoEndInputField.text = songData.song[0].choreoEndTime.ToString();
        songEndInputField.text = songData.song[0].songEndTime.ToString();
        pictosLoaded = false;
        goldMovesLoaded = false;
        dataSet = false;

        Debug.Log("Song Data Loaded");
    }

    /////////////////////////////////////////////////////////////////////////
    //
    //  TIMBELINES GENERATION
    //
    /////////////////////////////////////////////////////////////////////////

    private void GenerateTimeLines(string menuName)
    {
        // A ruler is regenerated only if an offset or start-time change has happened since it was
        // last built. Otherwise the existing ticks are kept.
        switch (menuName)
        {
            case "gold-moves":
                if(timelineGoldMovesChangesCount != StateDataController.timeChangesCount)
                {
                    StartCoroutine(GenerateTimeLinesCoroutine(0));
                    // Recorded right after starting the coroutine, so a second click during
                    // generation does not start another one.
                    timelineGoldMovesChangesCount = StateDataController.timeChangesCount;
                }
                break;
            case "pictograms":
                if(timelinePictosChangesCount != StateDataController.timeChangesCount)
                {
                    StartCoroutine(GenerateTimeLinesCoroutine(1));
                    timelinePictosChangesCount = StateDataController.timeChangesCount;
                }
                break;
        }

    }

    private IEnumerator GenerateTimeLinesCoroutine(int index)
    {
        // Timeline span in seconds after trimming the video start. Every pixel position below is
        // proportional to it.
        totalTime = (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);

        // Old ticks are removed first so a rebuild does not stack on the previous ruler.
        foreach (Transform child in rulerPanels[index])
        {
            Destroy(child.gameObject);
        }

        float pixelsPerSecond;
        int tickCount;
        int tickPerSecond;

        // Gold-move ruler: one small tick per second and a labelled tick every 5 s. For example,
        // 1800 px wide and 180 s gives 10 px/s, 181 small ticks and 37 labelled ticks.
        if(index == 0)
        {
            // video preview pixels / length in seconds
            pixelsPerSecond = rulerPanels[index].rect.width / totalTime;
            // how many second ticks
            tickCount = Mathf.FloorToInt(totalTime / tickIntervals[index]); 
            tickPerSecond = Mathf.FloorToInt(totalTime);
        }
        else
        {
            // Pictogram ruler: the value is really pixels per tenth of a second, and there are ten
            // small ticks per second. For example, 1800 px and 180 s gives 1 px per tick, 1801
            // small ticks and 181 labelled ticks, one per second.
            pixelsPerSecond = rulerPanels[index].rect.width / (totalTime * 10f);
            tickCount = Mathf.FloorToInt(totalTime / tickIntervals[index]); 
            tickPerSecond = Mathf.FloorToInt(totalTime) * 10;

        }
        
        // The loop is inclusive, so a tick also sits at the last whole second (or tenth).
        for (int i = 0; i <= tickPerSecond; ++i)
        {        
            float xPosition = i * pixelsPerSecond;  // Original X position

            // Instantiate tick mark at calculated X position
            GameObject tickMark = Instantiate(tick1Prefab, rulerPanels[index]);
            RectTransform tickRect = tickMark.GetComponent<RectTransform>();
            tickRect.anchoredPosition = new Vector2(xPosition, 0);
            // Yields a frame every 50 small ticks, starting at i = 0, to spread the instantiation
            // cost over frames.
            if(i % 50 == 0)
                yield return null;

        }
        for (int i = 0; i <= tickCount; ++i)
        {
            float timeStamp = i * tickIntervals[index];  // Time for this tick
            float xPosition;  

            // The pictogram scale was divided by 10 above, so it is multiplied back here to place
            // labels at whole seconds.
            if(index != 0)
                xPosition = timeStamp * pixelsPerSecond * 10;  // Original X position
            else
                xPosition = timeStamp * pixelsPerSecond;  // Original X position

            // Instantiate tick mark at calculated X position
            GameObject tickMark = Instantiate(tick5Prefab, rulerPanels[index]);
            RectTransform tickRect = tickMark.GetComponent<RectTransform>();
            tickRect.anchoredPosition = new Vector2(xPosition, 0);

            // Time label for longer ticks
            TMP_Text label = tickMark.GetComponentInChildren<TextMeshProUGUI>();
            // Labels show mm:ss. For example, 65 s reads 01:05.
            label.SetText(FormatTimeSeconds(timeStamp));

            // Yields every 10 labelled ticks, which cost more because of their text.
            if(i % 10 == 0)
                yield return null;

        }
    }

    /////////////////////////////////////////////////////////////////////////
    //
    //   MENUS HANDLING
    //
    /////////////////////////////////////////////////////////////////////////

    public void EnableMenu(string menuName)
    {
        // Selects which branch of Update runs during playback. The expected values are "timing",
        // "gold_moves" and "pictograms".
        currentMenu = menuName;
    }

    public void SetPictoSide(string side)
    {
        currentPictoSide = side;
        // Any side other than "left" or "right" keeps the previous slider.
        switch(side)
        {
            case "left":
                currentSliderPictos = sliderPictosLeft;
                break;
            case "right":
                currentSliderPictos = sliderPictos;
                break;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    //
    //   VIDEO RELATED
    //
    /////////////////////////////////////////////////////////////////////////

    void Update()
    {
        // Previews run only while the video plays. Pausing freezes all flags and iterators.
        if(!videoPlayer.isPlaying)
            return;

        switch(currentMenu)
        {
            case "timing":
                // Fades the HUD in once when playback passes the choreo start. For example, with a
                // start of 10 s, crossing from 9.9 to 10.0 triggers a 0.5 s fade.
                if(StateDataController.elapsedSongTime >= timeChoreoStart && !choreoStarted)
                {
                    sampleHud.DOFade(1, 0.5f);
                    choreoStarted = true;
                } 
                // After a seek back before the start, the HUD is hidden instantly and both flags
                // are cleared so the fades can fire again.
                if(StateDataController.elapsedSongTime < timeChoreoStart)
                {
                    if(choreoStarted)
                    {   
                        sampleHud.DOFade(0, 0);
                        choreoStarted = false;
                    }
                    if(choreoEnded)
                    {   
                        sampleHud.DOFade(0, 0);
                        choreoEnded = false;
                    }
                }
                if(StateDataController.elapsedSongTime >= timeChoreoEnd && !choreoEnded)
                {
                    sampleHud.DOFade(0, 0.5f);
                    choreoEnded = true;
                }
                // A seek from past the end back into the choreo window shows the HUD instantly
                // instead of waiting for a start crossing that has already passed.
                if(choreoEnded && StateDataController.elapsedSongTime >= timeChoreoStart && StateDataController.elapsedSongTime < timeChoreoEnd)
                {
                    sampleHud.DOFade(1, 0);
                    choreoEnded = false;
                }
                if(StateDataController.elapsedSongTime >= timeSongEnd && !songEnded)
                {   
                    sampleTransition.DOFade(1, 1f);
                    songEnded = true;
                }
                // A seek back before the song end hides the end transition so it can fade in
                // again.
                if(songEnded && StateDataController.elapsedSongTime < timeSongEnd)
                {   
                    sampleTransition.DOFade(0, 0);
                    songEnded = false;
                }
                break;
            case "gold_moves":
                    
                // At most one gold move fires per frame, in time order. The iterator only moves
                // forward until FormatGoldMoves resets it.
                if(sortedGoldMoves != null && sortedGoldMoves.Count > goldMovesIterator)
                {
                    GoldMoveKnob currentGoldMove = sortedGoldMoves[goldMovesIterator];

                    // The timeline slider's fraction becomes seconds on the same scale as the knob
                    // Time values.
                    if(sliderGoldMovesTimeline.value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime) > currentGoldMove.Time)
                    {
                        switch(currentGoldMove.Type)
                        {
                            case "prepare":
                                // Switching the object off before switching it on makes it go
                                // through activation again, so whatever it plays on enable
                                // restarts even if the previous move was still showing.
                                if(goldMovePrepare.activeSelf == true)
                                    goldMovePrepare.SetActive(false);
                                goldMovePrepare.SetActive(true);
                                break;
                            case "explode":
                                if(goldMoveExplode.activeSelf == true)
                                    goldMoveExplode.SetActive(false);
                                goldMoveExplode.SetActive(true);
                                float pitch = 1f;
                                // A stored pitch of 0 is treated as normal pitch, 1.
                                if(currentGoldMove.Pitch != 0)
                                    pitch = currentGoldMove.Pitch;
                                AudioSource clapAudio = goldMoveExplode.GetComponent<AudioSource>();
                                if (clapAudio != null)
                                    clapAudio.pitch = pitch;
                                break;
                        }
                        goldMovesIterator++;
                    }
                }
                
                break;
            case "pictograms":
                // Shows each pictogram once, in order, as the playhead passes it, and pops it from
                // half size to full over 0.3 s.
                if(sortedPictos != null && sortedPictos.Count > pictosIterator)
                {
                    PictoKnob currentPicto = sortedPictos[pictosIterator];

                    if(sliderPictosTimeline.value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime) > currentPicto.Time)
                    {
                        imageCurrentPictogram.SetActive(true);
                        imageCurrentPictogram.GetComponent<Image>().sprite = currentPicto.Sprite;
                        imageCurrentPictogram.transform.localScale = new Vector2(0.5f, 0.5f);
                        imageCurrentPictogram.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
                        pictosIterator++;
                    }
                }
                break;
        }
    }

    void FixedUpdate()
    {
        // Input delay
        if(currentMenu == "pictograms")
        {
            if (delay > 0)
            {
                delay -= Time.fixedDeltaTime;
                if(delay <= 0)
                {
                    FilterObjectsByName(textInput);
                }
            }
        }
    }

    private void ToggleBeat(bool value)
    {
        metronomeEnabled = value;
    }


    /// <summary>
    /// Converts a slider fraction to seconds. It writes the formatted text to the field and the
    /// seconds to the caller's cached variable.
    /// </summary>
    private void UpdateFieldText(float value, TMP_InputField inputField, ref float timeVar)
    {
        float newSecValue = value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
        inputField.text = FormatTimeInput(newSecValue);
        timeVar = newSecValue;
    }

    private void OnBeat(int beatId)
    {   
        // The tick plays only when the metronome is enabled and its toggle is active in the
        // hierarchy.
        if(metronomeEnabled && toggleBeatSound.IsActive())
        {   
            // Beats 0 to 2 play the tick and beat 3 plays the tock. Any other id is silent.
            switch(beatId)
            {
                case 0:
                case 1:
                case 2:
                    menotronomeAudio.clip = metronomeTick;
                    menotronomeAudio.Play();
                    break;
                case 3:
                    menotronomeAudio.clip = metronomeTock;
                    menotronomeAudio.Play();
                    break;
            }
            
        }
    }

    /// <summary>
    /// Handles the end of editing in any of the five fields, using the id bound in Awake.
    /// </summary>
    private void OnTimeEntered(string input, int id)
    {
        totalSeconds = StateDataController.ParseTime(input);
        switch(id)
        {   
            case 0:
            case 1:
                // Changing the offset or video start resets the player. It also bumps the shared
                // change counter that makes both rulers rebuild on their next tab click.
                CreationEvents.current.ResetPlayer();
                Debug.Log("TIME CHANGED TO: " + input + ", FROM INPUT: " + id);
                StateDataController.timeChangesCount++;
                break;
            case 2:
                sliderChoreoStart.gameObject.SetActive(true);
                // Setting the slider fires its listener, which rewrites the field in mm:ss.fff
                // form. The slider clamps the value to its own limits, so a time past the end
                // shows at the slider's end.
                sliderChoreoStart.value = (float)(totalSeconds / (videoPlayer.length - StateDataController.jdMakerVideoStartTime));
                // Assigned after the slider so the cached time keeps the exact parsed value, not
                // the one recomputed from the slider.
                timeChoreoStart = totalSeconds;
                break;
            case 3:
                sliderChoreoEnd.gameObject.SetActive(true);
                sliderChoreoEnd.value = (float)(totalSeconds / (videoPlayer.length - StateDataController.jdMakerVideoStartTime));
                timeChoreoEnd = totalSeconds;
                break;
            case 4:
                sliderSongEnd.gameObject.SetActive(true);
                sliderSongEnd.value = (float)(totalSeconds / (videoPlayer.length - StateDataController.jdMakerVideoStartTime));
                timeSongEnd = totalSeconds;
                break;
        }
    }

    private void OnPlayerToggle(bool play)
    {
        // On play, both playback lists are rebuilt from the current knobs, and their iterators
        // skip anything already behind the playhead. Pausing does nothing.
        if(play)
        {
            imageCurrentPictogram.SetActive(false);
            FormatGoldMoves();
            FormatPictogramList();
        }
    }
    /////////////////////////////////////////////////////////////////////////
    //
    //   GOLD MOVES HANDLING
    //
    /////////////////////////////////////////////////////////////////////////

    private void LoadGoldMovesData()
    {
  
        // Rebuilds the gold-move knobs from data, converting seconds to slider fractions. For
        // example, 45 s with a 180 s span gives 0.25. Any existing knobs are removed first so a
        // reload does not duplicate them.
        Debug.Log("Generating Gold Moves: " + data.goldMoves?.Count + "Data" + data.goldMoves);
        SliderMultiKnob goldMoves = sliderGoldMoves.GetComponent<SliderMultiKnob>();
        goldMoves.RemoveAllKnobs();
        if(data.goldMoves != null)
        {
            foreach (GoldMove goldMove in data.goldMoves)
            {   
                float newValue = (float)(goldMove.time / (videoPlayer.length - StateDataController.jdMakerVideoStartTime));
                // A pitch of 0 loads as 1.0, the same default used during playback.
                float pitch = goldMove.pitch != 0 ? goldMove.pitch : 1.0f;
                goldMoves.AddKnob(newValue, pitch, goldMove.animationType);
            }
        }
        // Stops OnEnable from reloading the knobs until LoadSongData clears the flag.
        goldMovesLoaded = true;
    }

    [Button]
    public void AddGoldMove()
    {
        SliderMultiKnob goldMoves = sliderGoldMoves.GetComponent<SliderMultiKnob>();
        goldMoves.AddKnob(sliderGoldMovesTimeline.value, 1.0f, "explode");
    }

    /// <summary>
    /// Removes the first slider knob whose goldMoveKnob matches the argument. Returns false and
    /// leaves the slider unchanged if none matches.
    /// </summary>
    public bool RemoveGoldMove(GoldMoveKnob goldMoveKnob) {
        SliderMultiKnob goldMoves = sliderGoldMoves.GetComponent<SliderMultiKnob>();
        SliderKnobGoldMove knobToRemove = goldMoves.knobs.FirstOrDefault(k => k.goldMoveKnob == goldMoveKnob);
        if (knobToRemove != null) {
            Debug.Log("Knob found: " + knobToRemove.name);
            goldMoves.RemoveKnob(knobToRemove);
            return true;
        } else {
            Debug.Log("No knob with that value.");
            return false;
        }
    } 

      /// <summary>
      /// Event handler that takes a time in seconds and converts it to a slider fraction before
      /// adding the knob.
      /// </summary>
      public void AddGoldMoveAtTime(string type, float timeValue)
    {
        float newValue = (float)(timeValue / (videoPlayer.length - StateDataController.jdMakerVideoStartTime));
        SliderMultiKnob goldMoves = sliderGoldMoves.GetComponent<SliderMultiKnob>();
        goldMoves.AddKnob(newValue, 1.0f, type);
    }

    /// <summary>
    /// Prepares gold-move playback by sorting knobs by slider value and computing their seconds. It
    /// then starts the iterator past every move already behind the playhead. For example, knobs at
    /// 5, 12 and 30 s with the playhead at 15 s put the iterator at 2, so only the 30 s move fires.
    /// </summary>
    private void FormatGoldMoves()
    {
        // Fetch latest input data
        List<GoldMoveKnob> unsortedGoldMoves = sliderGoldMoves.GetGoldMoves();
        sortedGoldMoves = unsortedGoldMoves.OrderBy(k => k.Value).ToList();
        foreach(GoldMoveKnob goldMoveData in sortedGoldMoves)
        {
            goldMoveData.Time = goldMoveData.Value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
        }
        goldMovesIterator = 0;
        if(sortedGoldMoves.Count > 0)
        {
            while(goldMovesIterator < sortedGoldMoves.Count && sliderGoldMovesTimeline.value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime) > sortedGoldMoves[goldMovesIterator].Time)
            {
                goldMovesIterator++;
            }
        }
    }

    /// <summary>
    /// Logs every gold move in time order with its seconds, pitch and type. It is exposed as an
    /// inspector button and changes no state.
    /// </summary>
    [Button]
    public void ShowGoldMoves()
    {
        // Fetch latest input data
        List<GoldMoveKnob> unsortedGoldMoves = sliderGoldMoves.GetGoldMoves();
        List<GoldMoveKnob> sortedGoldMoves = unsortedGoldMoves.OrderBy(k => k.Value).ToList();

        foreach(GoldMoveKnob goldMoveData in sortedGoldMoves)
        {
            float goldMoveTime = goldMoveData.Value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
            Debug.Log("Time: " + goldMoveTime + ", Pitch: " + goldMoveData.Pitch + ", Type: " + goldMoveData.Type);
        }
    }

    /// <summary>
    /// Opens the gold-move submenu at the clicked knob and hands it that knob's data to edit.
    /// </summary>
    private void OnKnobClick(Transform knobTransform, GoldMoveKnob goldMoveData)
    {
        submenuGoldMoves.transform.position = knobTransform.position;
        submenuGoldMoves.SetActive(true);
        submenuGoldMoves.GetComponent<GoldMovesMenu>().SetKnobData(goldMoveData);
    }

    /////////////////////////////////////////////////////////////////////////
    //
    //   PICTOGRAM HANDLING
    //
    /////////////////////////////////////////////////////////////////////////

    private void OnPictoKnobClick(Transform knobTransform, PictoKnob pictoData)
    {
        submenuPictograms.transform.position = knobTransform.position;
        submenuPictograms.SetActive(true);
        submenuPictograms.GetComponent<PictogramsMenu>().SetKnobData(pictoData);
    }
    /// <summary>
    /// Clears the picto button grid and, if the song's pictograms folder has any files, starts
    /// loading its PNG files into new buttons.
    /// </summary>
    private void CreatePictogramGrid()
    {
        if(pictoGrid.transform.childCount > 0)
        {
            for(int i = 0 ; i < pictoGrid.transform.childCount ; i++)
            {  
                // Destroy takes effect at the end of the frame, so childCount stays fixed while
                // this loop runs.
                Destroy(pictoGrid.transform.GetChild(i).gameObject);
            }
        }
        Debug.Log("Generating Picto buttons from path: " + StateDataController.jdMakerSongPath + "/pictograms");

        // The check counts files of any type, but only *.png files are loaded below.
        if(Directory.Exists(Path.Combine(StateDataController.jdMakerSongPath, "pictograms")) && Directory.EnumerateFiles(Path.Combine(StateDataController.jdMakerSongPath, "pictograms")).Count() > 0)
        {
            
            pictoFiles = Directory.GetFiles(Path.Combine(StateDataController.jdMakerSongPath, "pictograms"), "*.png");
            Debug.Log("Pictogram count: " + pictoFiles.Length);
            StartCoroutine(LoadImages());
        }
        
    }
    
    /// <summary>
    /// Loads each PNG in turn, waiting for each request to finish. It then makes a sprite and a
    /// grid button named after the file without its extension.
    /// </summary>
    private IEnumerator LoadImages()
    {   
        pictoTextures = new Texture2D[pictoFiles.Length];
        int count = 0;
        foreach (string pictoFile in pictoFiles)
        {   

            string path = pathPreFix + pictoFile;
            WWW www = new WWW (path);
            yield return www;

            Texture2D texture = new Texture2D (256, 256, TextureFormat.RGBA32, false);
            // LoadImageIntoTexture resizes the texture to the image's own size, so 256x256 is only
            // the starting size.
            www.LoadImageIntoTexture (texture);
            pictoTextures[count] = texture;

            // add picto buttons to grid
            GameObject pictoButton = Instantiate(prefabPictogram, pictoGrid.transform);
            pictoButton.GetComponent<ButtonPictogram>().SetPictogramName(Path.GetFileNameWithoutExtension(pictoFile));
            Sprite pictoSprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(texture.width / 2, texture.height / 2));
            pictoButton.GetComponent<ButtonPictogram>().SetPictogramImage(pictoSprite);

            count++;
        }
        // The grid's layout is rebuilt after all buttons exist.
        StartCoroutine(WaitOneFrameThenRebuild());
    }

    private IEnumerator WaitOneFrameThenRebuild()
    {
        // Waits until the end of the frame so the new or toggled buttons exist before the layout
        // is forced.
        yield return new WaitForEndOfFrame(); // Wait 1 frame
        // The grid is rebuilt first, then its parent, so the parent uses the grid's updated size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(pictoGrid.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(pictoGrid.transform.parent.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Rebuilds both picto sliders from data. Each side's knobs are cleared first, and seconds are
    /// converted to slider fractions the same way as for gold moves.
    /// </summary>
    private void LoadPictoData()
    {
        /// right side pictos
        SliderMultiKnobPictos pictos = sliderPictos.GetComponent<SliderMultiKnobPictos>();
        pictos.RemoveAllKnobs();
        /// left side pictos
        SliderMultiKnobPictos pictosLeft = sliderPictosLeft.GetComponent<SliderMultiKnobPictos>();
        pictosLeft.RemoveAllKnobs();
        if(data.pictograms != null)
        {   
            foreach (Pictogram picto in data.pictograms)
            {
                float newValue = (float)(picto.time / (videoPlayer.length - StateDataController.jdMakerVideoStartTime));
                pictos.AddKnob(newValue, picto.pictogramName);
            }
        }

        if(data.pictogramsLeft != null)
        {
            foreach (Pictogram picto in data.pictogramsLeft)
            {
                float newValue = (float)(picto.time / (videoPlayer.length - StateDataController.jdMakerVideoStartTime));
                pictosLeft.AddKnob(newValue, picto.pictogramName);
            }
        }
        pictosLoaded = true;
    }
    /// <summary>
    /// Handles a click in the picto grid. In replace mode it renames the matching knob on the
    /// current side and leaves replace mode. Otherwise it adds a knob with that name at the
    /// timeline playhead.
    /// </summary>
    private void OnPictogramSelection(string pictoName)
    {
        // Replace Picto
        if(pictoReplaceOn)
        {
            SliderKnobPicto knobToReplace = currentSliderPictos.GetComponent<SliderMultiKnobPictos>().knobs.FirstOrDefault(k => k.pictoKnob == pictoToReplace);
            if (knobToReplace != null) {
                Debug.Log("Knob found: " + knobToReplace.name);
                knobToReplace.SetName(pictoName);
            } else {
                Debug.Log("No knob with that value.");
            }
            pictoReplaceOn = false;
            return;
        }
        // New Picto
        currentSliderPictos.GetComponent<SliderMultiKnobPictos>().AddKnob(sliderPictosTimeline.value, pictoName);
    }

    /// <summary>
    /// Only stores the text and restarts the 1 s debounce. FixedUpdate runs the actual filter.
    /// </summary>
    private void SearchByText(string text)
    {
        textInput = text;
        // Start the delay timer
        delay = 1f;
    }

    /// <summary>
    /// Shows grid buttons whose name contains the text and hides the rest. Inactive buttons are
    /// included so earlier hidden ones can reappear. The match is case-sensitive, and an empty
    /// string shows every button.
    /// </summary>
    public void FilterObjectsByName(string nameToFind)
    {   
        // Get all children of the transform
        ButtonPictogram[] pictoButtons = pictoGrid.GetComponentsInChildren<ButtonPictogram>(true);

        // Filter activable objects based on the name
        IEnumerable<ButtonPictogram> objectsToActivate = pictoButtons.Where(pb => pb.pictogramName.Contains(nameToFind));
        IEnumerable<ButtonPictogram> objectsToDeactivate = pictoButtons.Where(pb => pb.pictogramName.Contains(nameToFind) == false);

        // Activate those that contain the name
        foreach (var obj in objectsToActivate)
        {
            obj.gameObject.SetActive(true);
        }
        // Deactivate those that don't contain the name
        foreach (var obj in objectsToDeactivate)
        {
            obj.gameObject.SetActive(false);
        }
        StartCoroutine(WaitOneFrameThenRebuild());

    }

    /// <summary>
    /// Picto counterpart of FormatGoldMoves, but only for the current side's slider. Playback
    /// previews one side at a time.
    /// </summary>
    private void FormatPictogramList()
    {
        List<PictoKnob> unsortedPictos = currentSliderPictos.GetPictos();
        sortedPictos = unsortedPictos.OrderBy(k => k.Value).ToList();
        foreach(PictoKnob pictoData in sortedPictos)
        {
            pictoData.Time = pictoData.Value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
        }
        pictosIterator = 0;
        if(sortedPictos.Count > 0)
        {
            // Skips pictograms already behind the playhead so resuming mid-timeline does not
            // replay them.
            while(pictosIterator < sortedPictos.Count && sliderPictosTimeline.value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime) > sortedPictos[pictosIterator].Time)
            {
                pictosIterator++;
            }
        }
    }

    /// <summary>
    /// Applies the shine effect to the knob on the current side that matches pictoToReplace.
    /// Nothing happens if none matches.
    /// </summary>
    public void AddShiningEffect()
    {
        SliderKnobPicto knoToAddEffect = currentSliderPictos.GetComponent<SliderMultiKnobPictos>().knobs.FirstOrDefault(k => k.pictoKnob == pictoToReplace);
        if (knoToAddEffect != null) {
            Debug.Log("Knob found: " + knoToAddEffect.name);
            knoToAddEffect.AddShineEffect();
        } else {
            Debug.Log("No knob with that value.");
        }
    }

    /// <summary>
    /// Removes the matching knob from the current side only. Returns whether one was found.
    /// </summary>
    public bool RemovePictogram(PictoKnob pictoKnob) {
        SliderMultiKnobPictos pictos = currentSliderPictos.GetComponent<SliderMultiKnobPictos>();
        SliderKnobPicto knoToRemove = pictos.knobs.FirstOrDefault(k => k.pictoKnob == pictoKnob);
        if (knoToRemove != null) {
            Debug.Log("Knob found: " + knoToRemove.name);
            pictos.RemoveKnob(knoToRemove);
            return true;
        } else {
            Debug.Log("No knob with that value.");
            return false;
        }
    } 

    /////////////////////////////////////////////////////////////////////////
    //
    //   HELPERS
    //
    /////////////////////////////////////////////////////////////////////////

    private string FormatTimeInput(float totalSeconds)
    {
        // Formats seconds as mm:ss.fff. For example, 125.25 gives minutes 2, seconds 5 and
        // milliseconds 250, so "02:05.250".
        int minutes = Mathf.FloorToInt(totalSeconds / 60);
        int seconds = Mathf.FloorToInt(totalSeconds % 60);
        int milliseconds = Mathf.FloorToInt((totalSeconds * 1000) % 1000);
        return string.Format("{0:D2}:{1:D2}.{2:D3}", minutes, seconds, milliseconds);
    }

    /// <summary>
    /// Same as FormatTimeInput without the milliseconds. It is used for the ruler labels.
    /// </summary>
    private string FormatTimeSeconds(float totalSeconds)
    {
        int minutes = Mathf.FloorToInt(totalSeconds / 60);
        int seconds = Mathf.FloorToInt(totalSeconds % 60);
 
        return string.Format("{0:D2}:{1:D2}", minutes, seconds);
    }
}
