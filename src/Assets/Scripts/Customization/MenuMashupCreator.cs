/*
 * Drives a mashup editor screen: a song plays against a timeline split into moves of 16 beats
 * each, and each timeline slot can hold a move code name chosen from a library loaded from
 * Resources. OnEnable subscribes to MenuEvents for previewing, selecting, erasing and adding
 * clips, and Start builds the timeline sections and library buttons from the serialized song and
 * BPM. While playing, Update derives the current move from the audio time, swaps the preview video
 * and tweens a marker across the timeline. Saving writes a metadata JSON and a copy of the music
 * file into a per-project folder, and a separate progress file can be XOR-encoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DG.Tweening;
using SFB;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class MenuMashupCreator : MonoBehaviour
{
    #region LOCAL VARIABLES

    [SerializeField] private AudioClip song;

    [SerializeField] private AudioSource audioSource;

    [SerializeField] private VideoPlayer videoPlayer;

    /// <summary>
    /// Beats per minute; replaced from the BPM input when metadata is saved, and it sets both the
    /// move length and the video playback speed.
    /// </summary>
    [SerializeField] private int songBpm;

    /// <summary>
    /// Seconds of audio before move 1 begins; the video starts only once audio time passes this
    /// point.
    /// </summary>
    [SerializeField] private float songOffset;

    /// <summary>
    /// Seconds per timeline move, 16 beats at songBpm; at 120 BPM that is 0.5 * 16 = 8 s.
    /// </summary>
    private float timePerMove;

    [Header("Texts")]
    [SerializeField] private TextMeshProUGUI textStartOffset;
    [SerializeField] private TextMeshProUGUI textSongLength, textSongLengthInSeconds;
    [SerializeField] private TextMeshProUGUI textSongCurrentTime;
    [SerializeField] private TextMeshProUGUI textMoveName;
    [SerializeField] private TextMeshProUGUI textMusicFileName;
    [SerializeField] private TextMeshProUGUI textMoveDifficulty;
    [Header("Input Texts")]
    [SerializeField] private TMP_InputField inputCodeName;
    [SerializeField] private TMP_InputField inputSongName, inputArtist, inputBpm;
    [Header("Buttons")]
    [SerializeField] private GameObject buttonMusicFile;
    [SerializeField] private TextMeshProUGUI textSelectSound;
    [SerializeField] private GameObject buttonPlay, buttonPause;
    [SerializeField] private GameObject buttonSaveMetadata, buttonSaveProgress;
    [SerializeField] private GameObject buttonSectionMoves, buttonSectionSettings;
    [Header("Dialog Windows")]
    [SerializeField] private GameObject dialogWindowsConfirm;
    [SerializeField] private GameObject dialogWindowsInfo;
    [SerializeField] private Transform popupsHolder;

    /// <summary>
    /// Maps a timeline move index to the move code name placed there; assigning the same index
    /// again replaces the entry.
    /// </summary>
    private Dictionary<int, string> selectedMoves = new Dictionary<int, string>();

    /// <summary>
    /// Computed as ceil(songLength / timePerMove); the timeline holds one section more than this
    /// count.
    /// </summary>
    [SerializeField] private int totalMoves;

    [Header("Timeline")]
    [SerializeField] private RectTransform fillBar;

    [SerializeField] private RectTransform barContainer;
    [SerializeField] private RectTransform timelineMarker;
    [SerializeField] private RectTransform containerTimelineButtons;
    [SerializeField] private GameObject timelineButtonPrefab;

    /// <summary>
    /// Both start at 0, so Update reacts only once the computed movement differs from the last one
    /// handled.
    /// </summary>
    private int previousMovement; // Track the last movement
    private int currentMovement;  // Track the current movement

    private float currentTime; // Track the total time

    private bool isPlaying;
    private bool hasData;

    [Header("Settings")]
    [SerializeField] private bool encrypt;
    [SerializeField] private string encryptionKey;

    [SerializeField] private string mashupCodeName;
    [SerializeField] private string songName, artist;
    /// <summary>
    /// Timeline index the next added clip goes to; advanced by one after each assignment.
    /// </summary>
    private int selectedMoveIndex;
    /// <summary>
    /// Code name of the last previewed clip, placed when the select button is pressed.
    /// </summary>
    private string selectedClipCode;
    [SerializeField] private GameObject buttonSelectMove;
    [Header("Moves Library Data")]
    [SerializeField] private GameObject mashupMovePrefab;
    [SerializeField] private RectTransform containerMovesLibrary;

    /// <summary>
    /// Path of the user-chosen music file; empty until one is picked, which the save validation
    /// checks.
    /// </summary>
    [SerializeField] private string originMusicFilePath;

    private float songLength;

    #endregion

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the handlers from running while the
    /// editor is disabled; MenuEvents.current must exist before this component is enabled.
    /// </summary>
    void OnEnable()
    {
        MenuEvents.current.OnShowMovePreview += ShowMovePreview;
        MenuEvents.current.OnSelectMoveIndex += SelectMoveIndex;
        MenuEvents.current.OnEraseClip += EraseMoveIndex;
        MenuEvents.current.OnAddClip += AddClip;
    }

    void OnDisable()
    {
        MenuEvents.current.OnShowMovePreview -= ShowMovePreview;
        MenuEvents.current.OnSelectMoveIndex -= SelectMoveIndex;
        MenuEvents.current.OnEraseClip -= EraseMoveIndex;
        MenuEvents.current.OnAddClip -= AddClip;
    }

    /// <summary>
    /// Clears the clip and releases the render texture so the video area no longer shows the last
    /// frame.
    /// </summary>
    public void RestartVideoImage()
    {
        videoPlayer.clip = null;
        videoPlayer.Stop();
        videoPlayer.targetTexture.Release();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Order matters: the timeline and library use songLength and songBpm, and the final
        // SelectMoveIndex(1) is broadcast after the sections have been created.
        isPlaying = false;

        buttonSelectMove.SetActive(false);

        RestartVideoImage();

        audioSource.clip = song;
        // Requests the clip's audio data before playback starts.
        song.LoadAudioData();

        textMoveName.text = "";
        textMoveDifficulty.text = "";

        textStartOffset.text = songOffset.ToString() + "s";

        songLength = song.length;

        // Convert total length to minutes and seconds
        int totalSeconds = (int)songLength;
        // Example: a 185.7 s song gives 185 whole seconds, shown as 03:05.
        int minutes = totalSeconds / 60;
        int seconds = totalSeconds % 60;

        // Start/End Text

        string lengthText = string.Format("{0:D2}:{1:D2}", minutes, seconds);
        textSongLength.text = "/" + lengthText;
        textSongLengthInSeconds.text = songLength.ToString() + "s";

        buttonPlay.GetComponent<Button>().onClick.AddListener(delegate
        {
            PlaySong();
        });

        buttonPause.GetComponent<Button>().onClick.AddListener(delegate
        {
            PauseSong();
        });

        buttonSelectMove.GetComponent<Button>().onClick.AddListener(delegate
        {
            SetMove();
        });

        buttonSaveProgress.GetComponent<Button>().onClick.AddListener(delegate
        {
            SaveProgress();
        });

        buttonSaveMetadata.GetComponent<Button>().onClick.AddListener(delegate
        {
            SaveMetadata();
        });

        buttonMusicFile.GetComponent<Button>().onClick.AddListener(delegate
        {
            SelectMusicFile();
        });

        textSelectSound.text = "Select Sound (.ogg, .wav, .mp3)";

        inputCodeName.onValidateInput += ValidateCodeName;
        inputCodeName.onValueChanged.AddListener(UpdateFileName);

        inputBpm.onValidateInput += ValidateNumbers;

        inputCodeName.characterLimit = 32;
        inputSongName.characterLimit = 64;
        inputArtist.characterLimit = 64;
        inputBpm.characterLimit = 3;

        // Example: 60/120 * 16 = 8 s per move at 120 BPM; a 100 s song then gives ceil(12.5) = 13
        // moves.
        timePerMove = (60f / songBpm) * 16;

        totalMoves = Mathf.CeilToInt(songLength / timePerMove);

        // The inclusive bound creates totalMoves + 1 sections, the child at position i numbered i
        // + 1, so 13 moves give sections 1 to 14.
        for (int i = 0; i <= totalMoves; i++)
        {
            Instantiate(timelineButtonPrefab, containerTimelineButtons).GetComponent<MashupTimelineSection>().SetMoveIndex(i + 1);
        }

        // Moves the marker to the end of its parent's children so it draws over any earlier
        // siblings.
        timelineMarker.transform.SetAsLastSibling();

        // Load all Movement ScriptableObjects from the Resources folder
        List<MashupMove> allMoves = Resources.LoadAll<MashupMove>("MashupsData/Moves")
            .Where(obj => obj != null) // Filter out any null references
            .OrderBy(obj => obj.title)  // Order by title
            .ToList();

        // Now you have a list of all Movement ScriptableObjects
        foreach (MashupMove move in allMoves)
        {
            GameObject moveButton = Instantiate(mashupMovePrefab, containerMovesLibrary);
            // Thumbnails are looked up as MashupsData/Data/<codeName>/<codeName>_image; a missing
            // sprite loads as null and is passed on as is.
            Sprite moveImage = Resources.Load<Sprite>("MashupsData/Data/" + move.codeName + "/" + move.codeName + "_image");

            // Entries whose prefab lacks ButtonMashupMove are left without data.
            if (moveButton.GetComponent<ButtonMashupMove>())
            {
                moveButton.GetComponent<ButtonMashupMove>().SetMoveData(move.codeName, move.title, move.difficulty, moveImage);
            }
        }

        // Sets the index directly and also broadcasts it, since SelectMoveIndex is subscribed here
        // too.
        selectedMoveIndex = 1;
        MenuEvents.current.SelectMoveIndex(1);
    }

    #region Music File

    /// <summary>
    /// Opens a native single-file picker filtered to sound files; cancelling leaves the previously
    /// chosen path untouched.
    /// </summary>
    private void SelectMusicFile()
    {
        textSelectSound.text = "Change Sound (.ogg, .wav, .mp3)";

        var extensions = new[]
        {
            new ExtensionFilter("Sound Files", "ogg", "wav", "mp3"),
        };
        var paths = StandaloneFileBrowser.OpenFilePanel("Open music file", "", extensions, false);

        if (paths == null || paths.Length == 0)
        {
            return;
        }

        textSelectSound.text = "Change Sound (.ogg, .wav, .mp3)";
        // Only the path is kept here; the file is copied into the project folder when metadata is
        // saved.
        originMusicFilePath = paths[0];

        Debug.Log("File path selected: " + paths[0]);

        // Get file name and extension
        string fileExtension = Path.GetExtension(originMusicFilePath); // Gets the extension (e.g., ".mp3")

        // Create new file name (e.g., "newname.ogg" or any custom name you want)
        string newFileName = inputCodeName.text + "_music" + fileExtension; // Ensure the original extension is retained

        // Set the file name in the input field
        textMusicFileName.text = newFileName;
    }

    #endregion

    #region Music Actions

    /// <summary>
    /// Restarts the marker tween from the current audio time, since PauseSong killed it; the move
    /// select button is hidden while playing.
    /// </summary>
    private void PlaySong()
    {
        isPlaying = true;
        audioSource.Play();
        buttonSelectMove.SetActive(false);
        buttonPause.SetActive(true);
        buttonPlay.SetActive(false);

        // Calculate time for the current movement

        UpdateMarkerPosition();
    }

    /// <summary>
    /// Killing the marker tween leaves the marker where it is, so a later PlaySong continues from
    /// there.
    /// </summary>
    private void PauseSong()
    {
        isPlaying = false;
        audioSource.Pause();
        videoPlayer.Pause();
        timelineMarker.DOKill();
        buttonPause.SetActive(false);
        buttonPlay.SetActive(true);
    }

    /// <summary>
    /// Runs every frame whether playing or not, so the time text, movement check and fill bar
    /// follow the audio time even while paused.
    /// </summary>
    void Update()
    {
        currentTime = audioSource.time;
        // The video starts only while playing and once the audio has passed songOffset.
        if (!videoPlayer.isPlaying && currentTime > songOffset && isPlaying)
        {
            videoPlayer.Play();
        }

        int totalSeconds = (int)currentTime;
        int minutes = totalSeconds / 60;
        int seconds = totalSeconds % 60;

        string currentTimeText = string.Format("{0:D2}:{1:D2}", minutes, seconds);
        textSongCurrentTime.text = currentTimeText;

        // Check for movement change
        string moveText = "";
        int moveDifficulty = 0;
        // Example with a 2 s offset and 8 s moves: 10 s gives ceil(1) = 1, 10.1 s gives
        // ceil(1.0125) = 2, and 1 s gives ceil(-0.125) = 0.
        currentMovement = Mathf.CeilToInt((currentTime - songOffset) / timePerMove);
        // The loading and retargeting below run only when the movement changes, not on every
        // frame.
        if (currentMovement != previousMovement)
        {
            if (selectedMoves.ContainsKey(currentMovement))
            {
                Debug.Log("Current movement: " + currentMovement + ", Movement name: " + selectedMoves[currentMovement]);

                VideoClip selectedVideo = null;

                // The stored code name locates both the move asset and its clip under MashupsData;
                // an unknown name leaves the video clip null and the texts empty.
                var move = Resources.Load<MashupMove>("MashupsData/Moves/" + selectedMoves[currentMovement]);
                if (move != null)
                {
                    selectedVideo = Resources.Load<VideoClip>("MashupsData/Data/" + selectedMoves[currentMovement] + "/" + selectedMoves[currentMovement] + "_clip");
                    moveText = move.title;
                    // Difficulty is stored from 0 and shown from 1, out of 7.
                    moveDifficulty = move.difficulty + 1;
                }
                else
                {
                    Debug.Log("Movement " + selectedMoves[currentMovement] + " not found");
                }

                videoPlayer.clip = selectedVideo;

                // Stretches the clip to the song tempo: a 100 BPM move under a 120 BPM song plays
                // at 1.2; without a move the speed is 1.
                float playbackSpeed = move != null ? (float)songBpm / move.bpm : 1f;
                videoPlayer.playbackSpeed = playbackSpeed;
                videoPlayer.Play();
            }
            else
            {
                Debug.Log("Current movement: " + currentMovement + "NO MOVEMENT SELECTED");
                // An empty slot clears the video so the previous move's frame does not linger.
                RestartVideoImage();
            }

            textMoveName.text = moveText;
            textMoveDifficulty.text = "Difficulty: " + moveDifficulty + "/7";

            // Retargets the marker toward the new movement's section at each change.
            UpdateMarkerPosition();

            previousMovement = currentMovement;
        }

        // Update the bar
        UpdateFillBar(currentTime, songLength);
    }

    #endregion

    #region INTERACTION EVENTS

    /// <summary>
    /// Ignored during playback so a preview cannot replace the running move video; the previewed
    /// code is remembered for the select button, which becomes visible.
    /// </summary>
    private void ShowMovePreview(string clipCode)
    {
        if (!isPlaying)
        {
            VideoClip selectedVideo = null;

            selectedClipCode = clipCode;

            buttonSelectMove.SetActive(true);

            var move = Resources.Load<MashupMove>("MashupsData/Moves/" + clipCode);

            if (move != null)
            {
                selectedVideo = Resources.Load<VideoClip>("MashupsData/Data/" + clipCode + "/" + clipCode + "_clip");

                textMoveName.text = "(PREVIEW) " + move.title;
                int moveDifficulty = move.difficulty + 1;
                textMoveDifficulty.text = "Difficulty: " + moveDifficulty + "/7";
            }

            videoPlayer.clip = selectedVideo;

            float playbackSpeed = move != null ? (float)songBpm / move.bpm : 1f;
            videoPlayer.playbackSpeed = playbackSpeed;
            videoPlayer.Play();
            // Set after Play so the preview starts from the beginning even when the same clip was
            // already loaded.
            videoPlayer.time = 0;
        }
    }

    private void SelectMoveIndex(int index)
    {
        selectedMoveIndex = index;
    }

    /// <summary>
    /// Removing an index that holds no move does nothing.
    /// </summary>
    private void EraseMoveIndex(int index)
    {
        selectedMoves.Remove(index);
    }

    /// <summary>
    /// Places the clip at the selected index, which then advances, and previews it only if playback
    /// is paused.
    /// </summary>
    private void AddClip(string clipCode)
    {
        AddClipToIndex(clipCode);
        ShowMovePreview(clipCode);
    }

    /// <summary>
    /// The select button is hidden from Start until a preview shows it, so a clip code has been
    /// chosen by the time this runs.
    /// </summary>
    private void SetMove()
    {
        AddClipToIndex(selectedClipCode);
    }

    /// <summary>
    /// MenuEvents.SetMove is raised before the entry is stored, then the index advances by one so
    /// repeated adds fill consecutive sections; an existing entry at the index is replaced.
    /// </summary>
    private void AddClipToIndex(string clipCode)
    {
        MenuEvents.current.SetMove(selectedMoveIndex, clipCode);
        selectedMoves[selectedMoveIndex] = clipCode;

        Debug.Log("Added in index: " + selectedMoveIndex + " clip: " + clipCode);

        MenuEvents.current.SelectMoveIndex(selectedMoveIndex + 1);
    }

    #endregion

    #region TIMELINE

    /// <summary>
    /// Example: an 800-wide container at 25 % progress gives newWidth 200, so the right offset
    /// becomes -600; Clamp01 keeps the bar within the container.
    /// </summary>
    void UpdateFillBar(float currentTime, float totalTime)
    {
        // Calculate the progress ratio (0 to 1)
        float progress = Mathf.Clamp01(currentTime / totalTime);

        // Update the width of the child bar to mask the excess part
        float maxWidth = barContainer.rect.width; // Get the container width
        float newWidth = maxWidth * progress; // Set the new width based on progress

        fillBar.offsetMin = new Vector2(0, fillBar.offsetMin.y); // Left bound stays at 0
        fillBar.offsetMax = new Vector2(-(maxWidth - newWidth), fillBar.offsetMax.y); // Update the right bound
    }

    /// <summary>
    /// Tweens the marker toward the right edge of the section at child position currentMovement,
    /// taking as long as remains until that move's time window ends.
    /// </summary>
    void UpdateMarkerPosition()
    {
        float currentMovementTime = 0.0f;

        // Before the first move, the duration is the time left until songOffset.
        if (currentMovement == 0) // If it's the first move in the sequence
        {
            currentMovementTime = songOffset - currentTime;
        }
        else
        {
            // Example: 2 s offset, move 2, 8 s moves, time 10.1 s gives 2 + 16 - 10.1 = 7.9 s.
            currentMovementTime = songOffset + currentMovement * timePerMove - currentTime;
        }

    // Store the initial position & width
    Vector2 initialPosition = containerTimelineButtons
        .transform
        .GetChild(currentMovement)
        .GetComponent<RectTransform>()
        .anchoredPosition;

    // The section's x position plus its width gives its right edge, which is the tween's target x.
    float buttonWidth = containerTimelineButtons
        .transform
        .GetChild(currentMovement)
        .GetComponent<RectTransform>()
        .anchoredPosition.x + 
        containerTimelineButtons
        .transform
        .GetChild(currentMovement)
        .GetComponent<RectTransform>()
        .rect
        .width;

        // Linear easing keeps the marker speed constant so it tracks the audio time.
        timelineMarker.DOAnchorPosX(buttonWidth, currentMovementTime, false).SetEase(Ease.Linear);
    }

    #endregion

    #region SAVE PROJECT


    /// <summary>
    /// Saving all metadata in the project json file
    /// </summary>

    [System.Serializable]
    public class SongData
    {
        /// <summary>
        /// Fields of the .muproject progress file, including the creator's username.
        /// </summary>
        public string creatorUsername;
        public string songName;
        public string mashupCodeName;
        public int bpm;
        public List<MoveEntry> selectedMoves = new List<MoveEntry>();
    }

    /// <summary>
    /// Shape of the &lt;code&gt;_muproject.json metadata file written by CreateJsonOfProject.
    /// </summary>
    public class MashupProjectData
    {
        public string mashupCodeName;
        public string songName;
        public string artist;
        public int bpm;
        public List<MoveEntry> selectedMoves = new List<MoveEntry>();
    }

    /// <summary>
    /// One selectedMoves entry as a key/value pair, since JsonUtility cannot serialize a
    /// Dictionary.
    /// </summary>
    [System.Serializable]
    public class MoveEntry
    {
        public int key;
        public string value;
    }

    /// <summary>
    /// Checks the inputs in list order and stops at the first failure with its message; only after
    /// all pass does it create the folders and save, asking for confirmation if the project folder
    /// already exists.
    /// </summary>
    private void SaveMetadata()
    {
        // A parse failure leaves bpmInt at 0, which the checks below catch.
        int.TryParse(inputBpm.text, out int bpmInt);

        // Create a list of field validations with corresponding messages
        var validations = new List<(Func<bool> validationCheck, string message)>
        {
            (() => string.IsNullOrWhiteSpace(inputCodeName.text), "Song Code field can't be empty."),
            (() => string.IsNullOrWhiteSpace(originMusicFilePath), "Select a music file to continue."),
            (() => string.IsNullOrWhiteSpace(inputSongName.text), "Song Name field can't be empty."),
            (() => string.IsNullOrWhiteSpace(inputArtist.text), "Artist field can't be empty."),
            (() => string.IsNullOrWhiteSpace(inputBpm.text), "BPM field can't be empty."),
            (() => bpmInt == 0, "BPM cannot be 0."),
            (() => bpmInt >= 300, "BPM must be lower number")
        };

        // Order matters: an empty BPM field is reported as empty before the zero check;
        // digits-only input with a 3-character limit caps BPM at 999, and the last check rejects
        // 300 and above.
        foreach (var (validationCheck, message) in validations)
        {
            if (validationCheck())
            {
                ShowDialogWindow(message);
                return;
            }
        }

        // Define directory name, path, and filename
        string directoryName = "Mashup Projects";
        // Projects live under StateDataController.dataPath/Mashup Projects/<code name>.
        string folderPath = Path.Combine(StateDataController.dataPath, directoryName);

        if (!Directory.Exists(folderPath))
        {
            Debug.Log("Directory doesn't exists, creating 'Mashup Projects' folder");
            Directory.CreateDirectory(folderPath);
        }

        string newProjectFolder = Path.Combine(folderPath, inputCodeName.text);

        // Check if directory exists
        if (!Directory.Exists(newProjectFolder))
        {
            Debug.Log("Directory doesn't exists, creating a new project folder");

            Directory.CreateDirectory(newProjectFolder);

            SaveNewProject();
        }
        else
        {
            // When the folder already exists, saving, which overwrites its JSON and music copy,
            // waits for the confirm button.
            ShowConfirmWindow("A project with the same code name already exists. \n Do you want to replace the project?", "CANCEL", "YES, CONTINUE", ConfirmSaveMetadata);
        }
    }

    /// <summary>
    /// Order matters: the inputs are copied into fields and the timeline is resized for the new BPM
    /// before the JSON is written, so the saved moves match the rebuilt timeline; int.Parse relies
    /// on SaveMetadata having validated the BPM text.
    /// </summary>
    private void SaveNewProject()
    {
        mashupCodeName = inputCodeName.text;
        songName = inputSongName.text;
        artist = inputArtist.text;
        songBpm = int.Parse(inputBpm.text);
        UpdateTimeline();

        Debug.Log("SAVING METADATA");

        CreateJsonOfProject();

        hasData = true;

        EnableButtons();

        // Save selected music file
        // Define directory name, path, and filename

        string folderPath = Path.Combine(StateDataController.dataPath, "Mashup Projects", mashupCodeName);

        string fileExtention = Path.GetExtension(originMusicFilePath);
        string newMusicFileName = mashupCodeName  + "_music" + fileExtention;
        // Stores the music as <code>_music<original extension> next to the JSON, replacing any
        // earlier copy.
        CopyAndRenameFile(originMusicFilePath, folderPath, newMusicFileName);

        ShowDialogWindow("Metadata saved");
    }

    /// <summary>
    /// Recomputes the move length and count for the current BPM, then grows or shrinks the section
    /// list to totalMoves + 1 entries.
    /// </summary>
    private void UpdateTimeline()
    {
        timePerMove = (60f / songBpm) * 16;
        totalMoves = Mathf.CeilToInt(songLength / timePerMove);

        MashupTimelineSection[] sections = containerTimelineButtons.GetComponentsInChildren<MashupTimelineSection>(true);
        // Adds sections from the current count up to position totalMoves, numbering each as its
        // position + 1.
        for (int i = sections.Length; i <= totalMoves; i++)
        {
            Instantiate(timelineButtonPrefab, containerTimelineButtons).GetComponent<MashupTimelineSection>().SetMoveIndex(i + 1);
        }
        // Sections past position totalMoves are destroyed together with any move stored at their
        // index, so dropped slots are not saved.
        for (int i = totalMoves + 1; i < sections.Length; i++)
        {
            selectedMoves.Remove(i + 1);
            Destroy(sections[i].gameObject);
        }
        timelineMarker.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Unlocks the moves and settings sidebar sections once metadata has been saved.
    /// </summary>
    private void EnableButtons()
    {
        buttonSectionMoves.GetComponent<ButtonSectionSidebarComponent>().EnableButton();
        buttonSectionSettings.GetComponent<ButtonSectionSidebarComponent>().EnableButton();
    }

    /// <summary>
    /// Confirm callback for overwriting an existing project; it closes the dialog itself, because
    /// the confirm button only invokes the action.
    /// </summary>
    private void ConfirmSaveMetadata(DialogWindowComponent dialog)
    {
        SaveNewProject();

        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }


    /// <summary>
    /// Copies the chosen file into the project folder under a new name, replacing any existing
    /// file; a missing source or an IOException is reported in an info dialog, and only IOException
    /// is caught.
    /// </summary>
    public void CopyAndRenameFile(
        string sourcePath,          // Path of the original file
        string destinationFolder,   // Folder to save the new file
        string newFileName)         // New name for the file (with extension)
    {
        // Check if the source file exists
        if (!File.Exists(sourcePath))
        {
            ShowDialogWindow("Source file does not exist: " + sourcePath);
            return;
        }

        // Combine destination folder and new file name to get the final path
        string destinationPath = Path.Combine(destinationFolder, newFileName);

        try
        {
            // Copy the file to the new location with the new name
            File.Copy(sourcePath, destinationPath, overwrite: true);
        }
        catch (IOException ex)
        {
            ShowDialogWindow("File copy failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Writes the metadata JSON, including the current move placements, to
    /// &lt;code&gt;/&lt;code&gt;_muproject.json; the folder must already exist, which SaveMetadata
    /// ensures.
    /// </summary>
    private void CreateJsonOfProject()
    {
        string projectFilePath = Path.Combine(StateDataController.dataPath, "Mashup Projects", mashupCodeName, mashupCodeName + "_muproject.json");

        // Flattens the dictionary into MoveEntry pairs that JsonUtility can write.
        var selectedMovesList = selectedMoves.Select(kvp => new MoveEntry { key = kvp.Key, value = kvp.Value }).ToList();

        var songData = new MashupProjectData
        {
            mashupCodeName = mashupCodeName,
            songName = songName,
            artist = artist,
            bpm = songBpm,
            selectedMoves = selectedMovesList
        };

        // Convert data to JSON string
        string jsonContent = JsonUtility.ToJson(songData);

        // Write JSON to file
        File.WriteAllText(projectFilePath, jsonContent);
    }

    /// <summary>
    /// Spawns an info popup under popupsHolder whose confirm button only closes it.
    /// </summary>
    private void ShowDialogWindow(string text)
    {
        var newDialogWindow = Instantiate(dialogWindowsInfo, popupsHolder);
        DialogWindowComponent dialog = newDialogWindow.GetComponent<DialogWindowComponent>();

        dialog.textMessage.text = text;

        dialog.buttonConfirm.onClick.AddListener(delegate
        {
            CloseWindow(dialog);
        });
    }

    /// <summary>
    /// Spawns a confirm popup; an empty cancel label keeps the prefab's own text, and confirm runs
    /// action with the dialog, which must then close it.
    /// </summary>
    private void ShowConfirmWindow(string text, string textCancel, string textConfirm, Action<DialogWindowComponent> action)
    {
        var newDialogWindow = Instantiate(dialogWindowsConfirm, popupsHolder);
        DialogWindowComponent dialog = newDialogWindow.GetComponent<DialogWindowComponent>();

        dialog.textMessage.text = text;

        if(textCancel != "")
        {
            dialog.textButtonCancel.text = textCancel;
        }

        dialog.textButtonConfirm.text = textConfirm;

        dialog.buttonCancel.onClick.AddListener(delegate
        {
            CloseWindow(dialog);
        });

        dialog.buttonConfirm.onClick.AddListener(delegate
        {
            action?.Invoke(dialog);
        });
    }

    /// <summary>
    /// Plays the dialog's own click sound before closing it, so the dialog prefab needs an
    /// AudioSource.
    /// </summary>
    private void CloseWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    ///<summary>
    ///Save progress including each movement and its timeline positions
    /// </summary>
    private void SaveProgress()
    {
        // Define directory name, path, and filename
        string directoryName = "Mashup Projects";
        string folderPath = Path.Combine(StateDataController.dataPath, directoryName);

        // Written to the shared Mashup Projects folder, not the project subfolder, as
        // <code>_<8-character id from the username>.muproject.
        string filePath = Path.Combine(folderPath, mashupCodeName + "_" + StateDataController.UsernameToID(DBManager.username, 8) + ".muproject");

        if (!Directory.Exists(folderPath))
        {
            Debug.Log("Directory doesn't exists, creating 'Mashup Projects' folder");
            Directory.CreateDirectory(folderPath);
        }

        var selectedMovesList = selectedMoves.Select(kvp => new MoveEntry { key = kvp.Key, value = kvp.Value }).ToList();

        var songData = new SongData
        {
            creatorUsername = DBManager.username,
            songName = songName,
            bpm = songBpm,
            mashupCodeName = mashupCodeName,
            selectedMoves = selectedMovesList
        };

        // Convert data to JSON string
        string jsonContent = JsonUtility.ToJson(songData);

        // XOR-encoded with encryptionKey when encrypt is set; LoadData reverses this step.
        if (encrypt)
        {
            jsonContent = EncryptDecrypt(jsonContent, encryptionKey);
        }

        // Write JSON to file
        File.WriteAllText(filePath, jsonContent);
    }

    /// <summary>
    /// XORs each character with the key repeated cyclically, so applying it twice with the same key
    /// returns the input and one method both encodes and decodes; the key must not be empty, since
    /// the index is taken modulo its length.
    /// </summary>
    public static string EncryptDecrypt(string data, string key)
    {
        StringBuilder encryptedData = new StringBuilder();
        for (int i = 0; i < data.Length; i++)
        {
            // Encrypt each character by applying an XOR operation with the corresponding key character
            encryptedData.Append((char)(data[i] ^ key[i % key.Length]));
        }
        return encryptedData.ToString();
    }

    /// <summary>
    /// Reads a progress file and, when encrypt is set, reverses the XOR before parsing the text as
    /// SongData.
    /// </summary>
    public SongData LoadData(string path, string encryptionKey)
    {
        // Read the contents of the JSON file
        string jsonContent = File.ReadAllText(path);

        if (encrypt)
        {
            jsonContent = EncryptDecrypt(jsonContent, encryptionKey);
        }

        // Deserialize JSON back into a SongData object
        return JsonUtility.FromJson<SongData>(jsonContent);

    }

    #endregion

    #region INPUT VALIDATIONS + FILE NAME

    // Validation for code name characters
    private char ValidateCodeName(string text, int charIndex, char addedChar)
    {
        // Check if the character is a letter or digit, and convert to lowercase
        if (char.IsLetterOrDigit(addedChar))
        {
            // Accepted characters are lowercased, so typing 'A' enters 'a'; returning '\0' makes
            // the field drop the character.
            return char.ToLower(addedChar);
        }
        return '\0'; // Ignore invalid input
    }

    // Validation for only numbers
    private char ValidateNumbers(string text, int charIndex, char addedChar)
    {
        // Allow only digits
        if (char.IsDigit(addedChar))
        {
            return addedChar;
        }
        return '\0'; // Ignore invalid input
    }

    // Update file name based on input
    private void UpdateFileName(string newText)
    {
        // If no music file has been selected
        if (string.IsNullOrEmpty(originMusicFilePath))
        {
            // Before a file is picked, the name shows the accepted extensions as a placeholder.
            string newMusicFileName = newText + "_music.ogg/wav/mp3";
            textMusicFileName.text = newMusicFileName;
        }
        else
        {
            // Once a file is picked, the name follows the code name with that file's extension,
            // matching the name used when the file is copied.
            string fileExtension = Path.GetExtension(originMusicFilePath); // Gets the extension (e.g., ".mp3")
            string newMusicFileName = newText + "_music" + fileExtension; // Ensure the original extension is retained
            textMusicFileName.text = newMusicFileName;
        }
    }

    #endregion
}
