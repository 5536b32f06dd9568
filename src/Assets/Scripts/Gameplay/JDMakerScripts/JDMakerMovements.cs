/*
 * Builds and runs a movement-clip editor over a video timeline. It lays out a beat grid and a time
 * ruler sized to the video length minus StateDataController.jdMakerVideoStartTime, and loads
 * per-coach clip lists and pictogram lists from JSON files in the song folder. Users can add,
 * delete, copy, paste, template and save clips for each coach. During playback Update walks a
 * start-time-sorted clip list for the selected coach: it either shows a label per move or, when
 * recording, collects device input that ReceiveMovement accumulates and writes the averaged motion
 * and peak time onto the clip. It also spawns pictograms 3.5 seconds before their time. OnEnable
 * must run first, because it reads the BPM, offsets and coach count that every position and time
 * calculation depends on.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using System;
using System.Linq;
using TMPro;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class JDMakerMovements : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to whichever instance woke last.
    /// </summary>
    public static JDMakerMovements current;
    /// <summary>
    /// One deserialized root per coach slot. LoadMovementData fills only the first coachesCount
    /// slots.
    /// </summary>
    MovementDataRoot[] movementData = new MovementDataRoot[6];

    /// <summary>
    /// Filled once by LoadPictogramsData. pictogramsLoaded guards FormatPictogramList from touching
    /// it when no file was read.
    /// </summary>
    RootData pictogramsData;
    bool pictogramsLoaded;
    /// <summary>
    /// Sorted copies rebuilt on each play. The two iterators below point at the next pictogram on
    /// each side that has not yet been spawned.
    /// </summary>
    List<Picto> sortedPictos;
    List<Picto> sortedPictosLeft;
    [SerializeField]
    int pictosIterator;
    int pictosIteratorLeft;
    /// <summary>
    /// One pictogram entry: the image name (without .png) and the time in seconds at which it
    /// should reach its mark.
    /// </summary>
    public class Picto
    {
        public string pictogramName { get; set; }
        public float time { get; set; }
    }
    /// <summary>
    /// Deserialized root of the _data.json file. Either list may be absent, and FormatPictogramList
    /// checks each one for null separately.
    /// </summary>
    public class RootData
    {
        public List<Picto> pictograms { get; set; }
        public List<Picto> pictogramsLeft { get; set; }
    }
    [SerializeField]
    GameObject pictogram;

    [Header("Timeline Settings")]
    [SerializeField]
    private TMP_InputField inputBpm;
    [SerializeField]
    private TMP_Dropdown dropdownCoachesCount;
    [SerializeField]
    private TMP_InputField inputStartTime;
    [SerializeField]
    private TMP_InputField inputChoreoStartTime;
    [SerializeField]
    private TMP_InputField inputChoreoEndTime;

    /// <summary>
    /// Used until inputBpm holds a parsable integer. At 120 BPM one beat lasts 0.5 s.
    /// </summary>
    private float bpm = 120;
    public RectTransform timelineContainer;
    public GameObject beatPrefab;
    public GameObject clipPrefab;
    public int totalBeats;
    /// <summary>
    /// startTimeOffset is in seconds and startOffsetWidth is the same offset converted to timeline
    /// pixels by GenerateBeats.
    /// </summary>
    public float startTimeOffset;
    public float startOffsetWidth;
    public float choreoStartTime;
    public float choreoEndTime;

    int coachesCount = 1;

    [SerializeField]
    private GameObject submenuMovements;

    /// <summary>
    /// Seconds per beat, derived from bpm on every read. For example, 120 BPM gives 0.5 and 90 BPM
    /// gives about 0.667.
    /// </summary>
    private float BeatDuration => 60f / bpm;

    public RectTransform rulerPanel;
    public float totalTime;
    [SerializeField]
    VideoPlayer videoPlayer;
    /// <summary>
    /// The labelled ruler ticks are placed tickInterval seconds apart, and the small ticks every
    /// tenth of a second.
    /// </summary>
    float tickInterval = 1f; // Seconds per 5-label
    public GameObject tick1Prefab;
    public GameObject tick5Prefab;

    /// <summary>
    /// timelineChangesCount mirrors StateDataController.timeChangesCount so the ruler is rebuilt
    /// only when that counter moves. dataCreated makes the beat grid and file loads happen once per
    /// instance.
    /// </summary>
    private int timelineChangesCount;
    private bool timelineCreated;
    public bool dataCreated;

    /// <summary>
    /// One container per coach index. Each must carry a RectTransform and a MovementClipsData whose
    /// allClips list tracks the ClipData children placed in it.
    /// </summary>
    [SerializeField]
    GameObject[] clipsData = new GameObject[6];

    /// <summary>
    /// Both widths are set by GenerateBeats, and CreateClip and CreateClipFromTime read them, so
    /// clips created before GenerateBeats has run would get zero width.
    /// </summary>
    float beatWidth;
    float widthBySecond;

    [Header("Coach Selection")]
    [SerializeField]
    MenuTabsManager tabsCoaches;
    public int selectedCoach;
    [SerializeField]
    Button[] buttonsCoaches;

    [Header("Copy System")]
    [SerializeField]
    GameObject buttonCopy;
    [SerializeField]
    GameObject buttonPaste;
    /// <summary>
    /// copyClipsFrom records the coach index chosen as the paste source, and clipsCopied stays true
    /// once any copy has been made.
    /// </summary>
    [SerializeField]
    int copyClipsFrom;
    bool clipsCopied;

    [Header("Template System")]
    [SerializeField]
    Button buttonTemplate;

    /// <summary>
    /// Index into sortedMovements[selectedCoach] of the next move whose start time has not yet been
    /// reached during playback.
    /// </summary>
    int movementIterator;
    [SerializeField]
    Slider sliderTimeline;

    // movements
    private void Awake()
    {
        // Assigned before any Start runs, so other components can reach this instance through
        // current from their own Start.
        current = this;
    }
    /// <summary>
    /// Clip add and click events are subscribed for the object's lifetime and removed in OnDestroy.
    /// Player, device and menu events are tied to OnEnable and OnDisable instead.
    /// </summary>
    void Start()
    {
        CreationEvents.current.OnAddMovementClip += CreateClip;
        CreationEvents.current.OnMovementClipClick += ShowMenu;

        buttonCopy.GetComponent<Button>().onClick.AddListener(CopyClips);
        buttonPaste.GetComponent<Button>().onClick.AddListener(PasteClips);

        saveData.GetComponent<Button>().onClick.AddListener(() => SaveDataToJson(false));
        saveDataEncrypted.GetComponent<Button>().onClick.AddListener(() => SaveDataToJson(true));
        buttonStartRecording.onClick.AddListener(StartMovementRecording);

        buttonTemplate.onClick.AddListener(GenerateTemplate);

        deviceType.onValueChanged.AddListener(ChangeDevice);
        playerPreviewType.onValueChanged.AddListener(ChangePreviewPlayer);

        // The five move-type colours are parsed once here and reused by both the playback label
        // and the recorded feedback.
        colorNormal = ColorClip("#135BEC");
        colorGold = ColorClip("#FFD700");
        colorFinish = ColorClip("#7e00ff");
        colorShake = ColorClip("#ff00a8");
        colorFreestyle = ColorClip("#009334");

        // Each lambda captures its own copy of index. Capturing i directly would make every button
        // call SelectCoach with the loop's final value.
        for (int i = 0; i < buttonsCoaches.Length; i++)
        {
            int index = i;
            buttonsCoaches[i].onClick.AddListener(() => SelectCoach(index));
        }
    }
    Color colorNormal;
    Color colorGold;
    Color colorFinish;
    Color colorShake;
    Color colorFreestyle;

    /// <summary>
    /// The success flag of TryParseHtmlString is ignored, so whatever value the out parameter holds
    /// is returned.
    /// </summary>
    Color ColorClip(string hexColor)
    {
        ColorUtility.TryParseHtmlString(hexColor, out Color newCol);

        return newCol;
    }

    private void OnDestroy()
    {
        CreationEvents.current.OnAddMovementClip -= CreateClip;
        CreationEvents.current.OnMovementClipClick -= ShowMenu;
    }
    void OnDisable()
    {
        // Removes exactly the three handlers that OnEnable adds, so repeated enable and disable
        // cycles do not stack duplicate handlers.
        CreationEvents.current.OnPlayerToggle -= OnPlayerToggle;
        GameDevicesEvents.current.onReceiveMovementData -= ReceiveMovement;
        MenuEvents.current.onShowMovement -= ShowMovement;
    }
    void OnEnable()
    {
        // Resets the panel to the fullscreen preview and coach 1 on every enable, before the
        // timeline settings are read.
        submenuMovements.SetActive(false);
        videoPlayerFullscreen.SetActive(false);
        playerPreviewType.value = 0;
        ChangePreviewPlayer(0);

        tabsCoaches.ClickOnButton(0);
        selectedCoach = 0;

        playerWindow.imageDeviceStatus.sprite = spriteCrossmark;

        CreationEvents.current.OnPlayerToggle += OnPlayerToggle;
        GameDevicesEvents.current.onReceiveMovementData += ReceiveMovement;
        MenuEvents.current.onShowMovement += ShowMovement;

        // Only whole-number text replaces bpm. Input such as "128.5" fails int.TryParse and leaves
        // the previous value in place.
        if (int.TryParse(inputBpm.text, out int bpmResult))
        {
            bpm = bpmResult;
        }

        // The dropdown value is zero-based, so option 0 means one coach.
        coachesCount = dropdownCoachesCount.value + 1;

        startTimeOffset = StateDataController.ParseTime(inputStartTime.text);
        choreoStartTime = StateDataController.ParseTime(inputChoreoStartTime.text);
        choreoEndTime = StateDataController.ParseTime(inputChoreoEndTime.text);

        // Runs after the settings are read. Because the beat grid and clip files load only while
        // dataCreated is false, a BPM or offset entered before a later enable reaches new clips
        // but not the grid already drawn.
        GenerateTimeLine();

        playingMovement = false;

        foreach (var coachButton in buttonsCoaches)
        {
            coachButton.gameObject.SetActive(false);
        }

        // Requires buttonsCoaches to hold at least coachesCount entries. Only the first
        // coachesCount buttons become visible.
        for (int i = 0; i < coachesCount; i++)
        {
            buttonsCoaches[i].gameObject.SetActive(true);
        }

        // Copy and paste only make sense between two coach timelines, so they are shown only when
        // there is more than one coach.
        if(coachesCount > 1)
        {
            buttonCopy.SetActive(true);
            buttonPaste.SetActive(true);
        }
        else
        {
            buttonCopy.SetActive(false);
            buttonPaste.SetActive(false);
        }

        // Paste starts disabled. SelectCoach enables it once a copy exists and a different coach
        // is selected.
        buttonPaste.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// Rebuilds the beat grid from scratch. For example, a 180 s playable length, a 2 s offset and
    /// 120 BPM give floor(178 / 0.5) = 356 beats. With a 3600 px container, widthBySecond is 20,
    /// beatWidth is 10 and startOffsetWidth is 40, so beat i sits at x = i*10 + 40.
    /// </summary>
    public void GenerateBeats()
    {
        // Destroy is deferred to the end of the frame, so removing children while iterating the
        // container does not disturb the loop.
        foreach (Transform child in timelineContainer)
            Destroy(child.gameObject);

        float songLength = (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);

        float beatDuration = 60f / bpm;
        // Beats are counted only after the start offset, and a trailing partial beat is dropped by
        // the floor.
        totalBeats = Mathf.FloorToInt((songLength - startTimeOffset) / beatDuration); // Auto-calculate needed beats

        Debug.Log("SONG DURATION: " + songLength + ", BEAT DURATION: " + beatDuration + ", TOTAL BEATS: " + totalBeats);

        float contWidth = timelineContainer.rect.width;
        beatWidth = contWidth / songLength * beatDuration;
        widthBySecond = contWidth / songLength;
        startOffsetWidth = contWidth / songLength * startTimeOffset;

        for (int i = 0; i < totalBeats; i++)
        {
            GameObject beat = Instantiate(beatPrefab, timelineContainer);
            RectTransform rt = beat.GetComponent<RectTransform>();

            rt.sizeDelta = new Vector2(beatWidth, rt.sizeDelta.y);
            rt.anchoredPosition = new Vector2(i * beatWidth + startOffsetWidth, 0);

            // Tags each beat cell with its zero-based index counted from the offset.
            BeatData beatData = beat.AddComponent<BeatData>();
            beatData.beatId = i;
        }
    }

    /// <summary>
    /// Checks whether a two-beat clip starting at startTime stays within the playable length and
    /// clears every clip of the selected coach. The variable named duration holds the end time. The
    /// 0.001 tolerance lets clips that merely touch count as fitting. For example, with an existing
    /// clip at 10.0–11.0, a new clip at 11.0 fits, while one at 9.5 (ending at 10.5) overlaps
    /// because 9.5 &lt; 10.999 and 10.0 &lt; 10.499.
    /// </summary>
    private bool TwoBeatClipFits(float startTime)
    {
        float epsilon = 0.001f;
        float duration = startTime + 2 * BeatDuration;
        // Check if entire clip fits in video duration
        if (duration - epsilon > (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime))
        {
            return false;
        }

        // Check overlapping clips
        foreach (ClipData clip in clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips)
        {
            float clipEnd = clip.startTime + clip.duration;
            if (startTime < (clipEnd - epsilon) && (clip.startTime) < (duration - epsilon))
            {
                return false; // Overlap detected
            }
        }

        return true;
    }

    /// <summary>
    /// Rounds to the nearest beat measured from the offset. For example, with a 2 s offset at 120
    /// BPM, 3.26 gives (1.26 / 0.5) = 2.52, which rounds to 3 beats and returns 3.5.
    /// </summary>
    public float SnapToBeat(float time)
    {
        // Calculate nearest beat and snap to that time
        return Mathf.Round((time - startTimeOffset) / BeatDuration) * BeatDuration + startTimeOffset;
    }

    private float GetClipDuration(int beats)
    {
        return beats * BeatDuration;
    }

    /// <summary>
    /// Places the options menu at the clip's position shifted by half its width and hands it the
    /// clicked clip so its actions act on that clip.
    /// </summary>
    private void ShowMenu(Transform moveTransform, MovementClipHandler movementClip)
    {
        Vector2 newPos = new Vector2(moveTransform.position.x + moveTransform.gameObject.GetComponent<RectTransform>().sizeDelta.x / 2, moveTransform.position.y);
        submenuMovements.transform.position = newPos;
        submenuMovements.SetActive(true);

        submenuMovements.GetComponent<MovementOptionsMenu>().SetClip(movementClip);
    }

    /// <summary>
    /// Searches only the selected coach's list. It returns false and destroys nothing when the clip
    /// belongs to another coach or is not tracked at all.
    /// </summary>
    public bool DeleteMove(MovementClipHandler movementClip)
    {
        ClipData clip = movementClip.gameObject.GetComponent<ClipData>();

        if(clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips.Contains(clip))
        {
            clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips.Remove(clip);

            Destroy(clip.gameObject);

            return true;
        }

        return false;
    }

    /// <summary>
    /// The ruler is rebuilt asynchronously when the shared change counter differs or on first use.
    /// GenerateBeats must precede LoadMovementData because clip placement reads beatWidth and
    /// widthBySecond.
    /// </summary>
    void GenerateTimeLine()
    {
        if(timelineChangesCount != StateDataController.timeChangesCount || !timelineCreated)
        {
            StartCoroutine(GenerateTimeLineCoroutine());

            timelineCreated = true;
            timelineChangesCount = StateDataController.timeChangesCount;
        }

        if(!dataCreated)
        {
            GenerateBeats();

            LoadMovementData();
            LoadPictogramsData();

            dataCreated = true;
        }
    }

    /// <summary>
    /// Draws the ruler over several frames. Despite its name, pixelsPerSecond is pixels per tenth
    /// of a second. For example, a totalTime of 180.7 on an 18070 px panel gives 10 px per tenth,
    /// 1801 small ticks (0 to 1800), and labels at 0 through 180 s placed at x = seconds * 100.
    /// </summary>
    IEnumerator GenerateTimeLineCoroutine()
    {
        totalTime = (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
        foreach (Transform child in rulerPanel)
            Destroy(child.gameObject);

        float pixelsPerSecond = rulerPanel.rect.width / (totalTime * 10);
        int tickCount = Mathf.FloorToInt(totalTime / tickInterval);
        int tickPerSecond = Mathf.FloorToInt(totalTime) * 10;

        for (int i = 0; i <= tickPerSecond; i++)
        {
            float x = i * pixelsPerSecond;

            GameObject tickObj = Instantiate(tick1Prefab, rulerPanel);
            RectTransform rt = tickObj.GetComponent<RectTransform>();

            rt.anchoredPosition = new Vector2(x, 0f);

            // Yields every 50 small ticks and every 10 labels so instantiating thousands of ticks
            // does not stall one frame.
            if (i % 50 == 0)
            {
                yield return null;
            }
        }
        for (int i = 0; i <= tickCount; i++)
        {
            float time = i * tickInterval;
            float x = time * pixelsPerSecond * 10f;

            GameObject tickObj = Instantiate(tick5Prefab, rulerPanel);
            RectTransform rt = tickObj.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(x, 0f);

            tickObj.GetComponentInChildren<TextMeshProUGUI>().SetText(FormatTimeSeconds(time));

            if (i % 10 == 0)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Clears all six coach containers, not just the active ones, then reads
    /// &lt;codename&gt;_motiondata_&lt;i&gt;.json for each active coach. Coaches without a file
    /// stay empty.
    /// </summary>
    void LoadMovementData()
    {
        foreach (GameObject clipData in clipsData)
        {
            foreach (ClipData clip in clipData.GetComponent<MovementClipsData>().allClips)
            {
                Destroy(clip.gameObject);
            }
            // The list is cleared right after the loop. The GameObjects themselves go away at
            // frame end, since Destroy is deferred.
            clipData.GetComponent<MovementClipsData>().allClips.Clear();
        }

        string[] filePath = new string[6];

        for (int i = 0; i < coachesCount; i++)
        {
            filePath[i] = System.IO.Path.Combine(StateDataController.jdMakerSongPath, StateDataController.jdMakerSongCodename + "_motiondata_"+ i +".json");

            if (File.Exists(filePath[i]))
            {
                string jsonData = File.ReadAllText(filePath[i]);
                Debug.Log("MOVEMENT DATA OF COACH " + i + " LOADED FROM JSON");

                // A file that deserializes to null leaves that coach with no clips and does not
                // stop the other coaches from loading.
                movementData[i] = JsonConvert.DeserializeObject<MovementDataRoot>(jsonData);

                if (movementData[i] != null)
                {
                    CreateClipsFromJSON(i);
                }
            }
            else
            {
                Debug.Log("JSON file not found at: " + filePath[i]);
            }
        }
    }

    /// <summary>
    /// Pairs beatTimes[k] with movementsData[k] by position, which is the order
    /// FormatMovementsToExport writes them in. If movementsData is shorter than beatTimes, the
    /// indexer throws and the remaining clips are not created.
    /// </summary>
    void CreateClipsFromJSON(int coach)
    {
        int additionalDataIndex = 0;

        foreach (var block in movementData[coach].beatTimes)
        {
            float motionAverage = movementData[coach].movementsData[additionalDataIndex].motionAverage;
            float punchTime = movementData[coach].movementsData[additionalDataIndex].punchTime;

            CreateClipFromTime(block.beatTime, block.duration, block.movementType, coach, motionAverage, punchTime);

            additionalDataIndex++;
        }
    }

    /// <summary>
    /// Only remembers the source coach. Nothing is duplicated until ConfirmPaste runs. Paste is
    /// disabled because the source is also the current selection.
    /// </summary>
    void CopyClips()
    {
        copyClipsFrom = selectedCoach;

        buttonPaste.GetComponent<Button>().interactable = false;

        clipsCopied = true;
    }
    void PasteClips()
    {
        string text = "This will replace all clips in Coach " + (selectedCoach + 1) + " Timeline. \n Are you sure you want to continue?";

        PopupsHandler.current.ShowConfirmWindow(text, "Paste Clips", "Cancel", ConfirmPaste, CloseWindow);
    }
    /// <summary>
    /// Also called with a null dialog, so the dialog steps are guarded. All target clips are
    /// destroyed first, then every child of the source container is cloned with its local transform
    /// and registered in the target list.
    /// </summary>
    private void ConfirmPaste(DialogWindowComponent dialog)
    {
        if(dialog != null)
        {
            dialog.gameObject.GetComponent<AudioSource>().Play();
            dialog.CloseWindow();
        }

        foreach (ClipData clip in clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips)
        {
            Destroy(clip.gameObject);
        }
        clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips.Clear();

        // Iterates transform children rather than the source allClips list, so every child of the
        // container is cloned and its ClipData is added.
        for (int i = 0; i < clipsData[copyClipsFrom].transform.childCount; i++)
        {
            Transform originalClip = clipsData[copyClipsFrom].transform.GetChild(i);

            Transform newClip = Instantiate(originalClip, clipsData[selectedCoach].transform);

            newClip.SetLocalPositionAndRotation(originalClip.localPosition, originalClip.localRotation);
            newClip.localScale = originalClip.localScale;

            clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips.Add(newClip.GetComponent<ClipData>());
        }
    }

    private void CloseWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    /// <summary>
    /// Shows a confirmation first. ConfirmTemplate does the actual replacement.
    /// </summary>
    void GenerateTemplate()
    {
        string text = "This will generate default movement clips and replace all clips in Coach " + (selectedCoach + 1) + " Timeline. \n Are you sure you want to continue?";

        PopupsHandler.current.ShowConfirmWindow(text, "Generate Clips", "Cancel", ConfirmTemplate, CloseWindow);
    }
    /// <summary>
    /// Replaces the selected coach's clips with one clip on every odd beat between the choreography
    /// bounds.
    /// </summary>
    private void ConfirmTemplate(DialogWindowComponent dialog)
    {
        if(dialog != null)
        {
            dialog.gameObject.GetComponent<AudioSource>().Play();
            dialog.CloseWindow();
        }

        foreach (ClipData clip in clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips)
        {
            Destroy(clip.gameObject);
        }
        clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips.Clear();

        // Example: with a 2 s offset at 120 BPM and a choreo start of 10 s, floor(8 / 0.5) = 16,
        // and FindNextFirstBeat moves this to 20. The end time has the offset added before
        // conversion, while the start time does not.
        int choreoStart = GetBeatIndex(choreoStartTime);
        int firstBeat = FindNextFirstBeat(choreoStart);

        int choreoEnd = GetBeatIndex(choreoEndTime + startTimeOffset);

        // With a choreo end of 60 s, choreoEnd is floor(60 / 0.5) = 120, so i runs from 19 to 117
        // and clips land on beats 19, 21, …, 117. Each spans two beats and ends exactly where the
        // next begins, which TwoBeatClipFits accepts.
        for (int i = firstBeat - 1; i < choreoEnd - 2; i++)
        {
            if (i % 2 == 1)
            {
                CreateClip(i);
            }
        }
    }
    /// <summary>
    /// Converts absolute seconds into a beat index counted from the offset, rounding down.
    /// </summary>
    int GetBeatIndex(float time)
    {
        return Mathf.FloorToInt((time - startTimeOffset) / BeatDuration);
    }

    /// <summary>
    /// Always returns the next multiple of 4 strictly above n. For example, 16 gives 20 and 17
    /// gives 20.
    /// </summary>
    int FindNextFirstBeat(int n)
    {
        int remainder = n % 4;

        if (remainder == 0)
        {
            return n + 4; // If n is already a multiple of 4, move to the next multiple
        }
        else
        {
            return n + (4 - remainder); // Find the next multiple of 4
        }
    }

    /// <summary>
    /// Rounds a length in seconds to whole beats. At 0.5 s per beat, 1.2 s gives 2.4, which rounds
    /// to 2.
    /// </summary>
    int GetBeatsFromTime(float time)
    {
        return Mathf.RoundToInt(time / BeatDuration);
    }

    /// <summary>
    /// Adds a clip for the selected coach at a zero-based beat index counted from the offset. It
    /// uses two beats when they fit and one otherwise, and always starts with the move type
    /// "normal".
    /// </summary>
    public void CreateClip(int beat)
    {
        float time = beat * BeatDuration + startTimeOffset;

        float snappedTime = SnapToBeat(time);

        int beatsLength = 2;

        if (!TwoBeatClipFits(snappedTime))
        {
            beatsLength = 1;
        }

        float duration = GetClipDuration(beatsLength);

        GameObject newClip = Instantiate(clipPrefab, clipsData[selectedCoach].GetComponent<RectTransform>());

        RectTransform rt = newClip.GetComponent<RectTransform>();

        // Matches GenerateBeats' layout, so the clip lines up with beat cell number beat.
        rt.anchoredPosition = new Vector2(beat * beatWidth + startOffsetWidth, 0);
        rt.sizeDelta = new Vector2(beatWidth * beatsLength, rt.sizeDelta.y);

        ClipData clip = newClip.AddComponent<ClipData>();

        clip.startTime = snappedTime;
        clip.beats = beatsLength;
        clip.duration = duration;
        clip.beatWidth = beatWidth;
        clip.beatDuration = BeatDuration;
        clip.moveType = "normal";

        clipsData[selectedCoach].GetComponent<MovementClipsData>().allClips.Add(clip);
    }

    /// <summary>
    /// Places a clip by absolute time, as when loading files. No startOffsetWidth is added because
    /// time already includes the offset. For example, beat 4 with a 2 s offset, 0.5 s beats and 20
    /// px per second gives 20 * 4 = 80, the same x CreateClip computes as 4*10 + 40.
    /// </summary>
    public void CreateClipFromTime(float time, float duration, string type, int coachIndex, float motionAverage, float punchTime)
    {
        GameObject newClip = Instantiate(clipPrefab, clipsData[coachIndex].GetComponent<RectTransform>());

        RectTransform rt = newClip.GetComponent<RectTransform>();

        // A stored duration of 0 is read as a default two-beat clip.
        if (duration == 0)
        {
            duration = BeatDuration * 2;
        }

        rt.anchoredPosition = new Vector2(widthBySecond * time, 0);
        rt.sizeDelta = new Vector2(widthBySecond * duration, rt.sizeDelta.y);

        ClipData clip = newClip.AddComponent<ClipData>();

        clip.startTime = time;
        // The beat count is derived from the stored duration at the current BPM, so files saved at
        // another BPM can round to a different count.
        clip.beats = GetBeatsFromTime(duration);
        clip.duration = duration;
        clip.beatWidth = beatWidth;
        clip.beatDuration = BeatDuration;
        clip.moveType = type;
        clip.motionAverage = motionAverage;
        clip.punchTime = punchTime;

        clipsData[coachIndex].GetComponent<MovementClipsData>().allClips.Add(clip);
    }

    /// <summary>
    /// Enables paste only when a copy exists and the target differs from the source. The playback
    /// list for the new coach is rebuilt on the next play, not here.
    /// </summary>
    void SelectCoach(int coachId)
    {
        selectedCoach = coachId;

        if (selectedCoach == copyClipsFrom)
        {
            buttonPaste.GetComponent<Button>().interactable = false;
        }
        else
        {
            if (clipsCopied)
            {
                buttonPaste.GetComponent<Button>().interactable = true;
            }
        }
    }

    /// <summary>
    /// Formats whole minutes and seconds, dropping fractions. For example, 125.7 s gives "02:05".
    /// </summary>
    string FormatTimeSeconds(float totalSeconds)
    {
        int minutes = Mathf.FloorToInt(totalSeconds / 60f);
        int seconds = Mathf.FloorToInt(totalSeconds % 60f);
        return string.Format("{0:D2}:{1:D2}", minutes, seconds);
    }

    public GameObject animationFeedback;
    public TextMeshProUGUI textFeedbackLabel;
    public Image imageLabelShine;
    public Image imageLabelBackground;

    [Header("Feedback")]
    List<ClipData>[] sortedMovements = new List<ClipData>[6];

    /// <summary>
    /// Each frame this updates the device status icons, finishes a recorded move once its end
    /// passes, fires the next move when its start is reached, and spawns upcoming pictograms.
    /// </summary>
    private void Update()
    {
        // ReceiveMovement sets deviceConnected and a 2 s delay. The check icon is applied here
        // only when the flag changes, so a steady input stream does not reassign sprites every
        // frame.
        if (deviceConnectedIcon != deviceConnected)
        {
            deviceConnectedIcon = deviceConnected;
            playerWindow.imageDeviceStatus.sprite = spriteCheck;

            if(recording && currentPreviewPlayer == 0)
            {
                playerFullscreen.imageDeviceStatus.sprite = spriteCheck;
            }
        }

        // If no input arrives for 2 s the countdown crosses zero and the device is shown as
        // disconnected until input resumes.
        if(delay > 0)
        {
            delay -= Time.deltaTime;

            if(delay <= 0)
            {
                deviceConnectedIcon = false;
                deviceConnected = false;
                playerWindow.imageDeviceStatus.sprite = spriteCrossmark;

                if(recording && currentPreviewPlayer == 0)
                {
                    playerFullscreen.imageDeviceStatus.sprite = spriteCrossmark;
                }
            }
        }

        if (videoPlayer.isPlaying)
        {
            // Treats the slider value as a fraction of the playable length to get the current time
            // in seconds.
            float currentTime = sliderTimeline.value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime);

            // Finishes the buffered move only while recording with device type 0. For example,
            // samples of 0.2, 0.5 and 0.8 give an average of 0.5, and a peak 0.4 s after the move
            // began gives a punchTime of startTime + 0.4.
            if (bufferMovement != null && currentTime >= bufferMovement.startTime + bufferMovement.duration - 0.001f && recording && deviceType.value == 0)
            {
                registerMeasures = false;

                float motionAverage = 0;
                if (inputReceivedCount > 0)
                {
                    motionAverage = totalInput / inputReceivedCount;
                }

                float punchTime = biggestInputTime + bufferMovement.startTime;

                bool measuresAvailable = true;
                // A zero average means no usable samples, which ShowFeedback reports as a red X.
                if(motionAverage <= 0)
                {
                    measuresAvailable = false;
                }

                // Shake and freestyle moves store zero motion and their own start as the punch
                // time. The feedback still reflects whether samples arrived.
                if (bufferMovement.moveType == "shake" || bufferMovement.moveType == "freestyle")
                {
                    motionAverage = 0;
                    punchTime = bufferMovement.startTime;
                }

                bufferMovement.motionAverage = motionAverage;
                bufferMovement.punchTime = punchTime;
                bufferMovement.gameObject.GetComponent<MovementClipHandler>().SetMotionText();

                // Must run before bufferMovement is cleared, because ShowFeedback reads the
                // buffered move's type.
                ShowFeedback(measuresAvailable);

                bufferMovement = null;
            }

            // At most one move is consumed per frame, so several moves sharing a start time fire
            // on consecutive frames.
            if (sortedMovements[selectedCoach] != null && sortedMovements[selectedCoach].Count > movementIterator)
            {
                ClipData currentMove = sortedMovements[selectedCoach][movementIterator];

                if (currentTime >= currentMove.startTime)
                {
                    if (recording)
                    {
                        // Both device types reset the accumulators and buffer the move. Only type
                        // 0 is later finalized by the check above.
                        switch (deviceType.value)
                        {
                            case 0:
                            case 1:
                                TrackMovements();
                                bufferMovement = currentMove;
                            break;
                        }
                    }
                    else
                    {
                        // Turning the label off and on again restarts its animation for each new
                        // move.
                        animationFeedback.SetActive(false);
                        animationFeedback.SetActive(true);

                        Color messageColor = Color.green;
                        string message = "";

                        switch (currentMove.moveType)
                        {
                            case "normal":
                                messageColor = colorNormal;
                                message = "NORMAL\nMOVE";
                                break;
                            case "gold":
                                messageColor = colorGold;
                                message = "GOLD";
                                break;
                            case "finish":
                                messageColor = colorFinish;
                                message = "FINISH";
                                break;
                            case "shake":
                                messageColor = colorShake;
                                message = "SHAKE";
                                break;
                            case "freestyle":
                                messageColor = colorFreestyle;
                                message = "FREESTYLE";
                                break;
                        }

                        textFeedbackLabel.text = message;
                        imageLabelBackground.color = messageColor;
                        imageLabelShine.color = messageColor;

                        // Any running shine tween is killed before the bar restarts, so it fills
                        // from 0 to 1 in X scale over exactly this move's duration.
                        if (shineTween != null) if (shineTween.IsActive()) shineTween.Kill();
                        imageLabelShine.transform.localScale = new Vector2(0, 1);
                        shineTween = imageLabelShine.transform.DOScaleX(1, currentMove.duration).SetEase(Ease.Linear);

                        // Only one hide timer is kept, so an earlier move's timer cannot hide the
                        // label of a later one.
                        if (disableCoroutine != null)
                        {
                            StopCoroutine(disableCoroutine);
                        }
                        disableCoroutine = StartCoroutine(DisableAfterDelay(currentMove.duration));
                    }
                    movementIterator++;
                }
                if(recording && registerMeasures && Time.time > nextActionTime)
                {
                    nextActionTime += registerTime;
                }
            }
            if(recording)
            {
                //create pictos ---------------------
                if (sortedPictos != null && sortedPictos.Count > pictosIterator)
                {
                    Picto currentPicto = sortedPictos[pictosIterator];

                    // A pictogram is spawned 3.5 s before its time so it can travel along its
                    // rail. Each side spawns at most one per frame.
                    if (currentTime + 3.5f > currentPicto.time)
                    {
                        string pictoName = currentPicto.pictogramName;
                        string imagePath = System.IO.Path.Combine(StateDataController.jdMakerSongPath, "pictograms", pictoName + ".png");

                        StartCoroutine(LoadPictoImage(imagePath, "right"));
                        pictosIterator++;
                    }
                }
                //create pictos left ---------------------
                if (sortedPictosLeft != null && sortedPictosLeft.Count > pictosIteratorLeft)
                {
                    Picto currentPicto = sortedPictosLeft[pictosIteratorLeft];

                    if (currentTime + 3.5f > currentPicto.time)
                    {
                        string pictoName = currentPicto.pictogramName;
                        string imagePath = System.IO.Path.Combine(StateDataController.jdMakerSongPath, "pictograms", pictoName + ".png");

                        StartCoroutine(LoadPictoImage(imagePath, "left"));
                        pictosIteratorLeft++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads a PNG from the song's pictograms folder and places it on the right or left rail of the
    /// selected preview player. A load error leaves newSprite null, and only a log line is written.
    /// </summary>
    IEnumerator LoadPictoImage(string pictoframPath, string side)
    {
        WWW www = new WWW(pictoframPath);
        yield return www;

        // LoadImageIntoTexture replaces the 256×256 starting size with the image's own size.
        Texture2D texture = new Texture2D(256, 256, TextureFormat.ARGB32, false);
        www.LoadImageIntoTexture(texture);

        Sprite newSprite = string.IsNullOrEmpty(www.error) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width / 2, texture.height / 2)) : null;

        Transform rielForPicto = selectedPreviewPlayer.rielPictograms.transform;
        Transform startPosition = selectedPreviewPlayer.startPosition;

        // Right is the default, so any side value other than "left" uses the right rail.
        switch(side)
        {
            case "left":
                rielForPicto = selectedPreviewPlayer.rielPictogramsLeft.transform;
                startPosition = selectedPreviewPlayer.startPositionLeft;
                break;
            case "right":
                rielForPicto = selectedPreviewPlayer.rielPictograms.transform;
                startPosition = selectedPreviewPlayer.startPosition;
                break;
        }

        if (newSprite != null)
        {
            // Created at the start marker and then reparented. SetParent keeps world position by
            // default, so the pictogram stays where the marker is while belonging to the rail.
            GameObject newPicto = Instantiate(pictogram, startPosition);
            newPicto.transform.SetParent(rielForPicto);
            newPicto.GetComponent<Pictogram>().StartAnimation();

            newPicto.GetComponent<Image>().sprite = newSprite;

            float pictoSize = 150;

            // Pictograms are larger only when recording in the fullscreen player.
            if(recording && currentPreviewPlayer == 0)
            {
                pictoSize = 256;
            }

            newPicto.GetComponent<RectTransform>().sizeDelta = new Vector2(pictoSize, pictoSize);
        }
        else
        {
            Debug.Log("Pictogram in: " + pictoframPath + " NOT FOUND");
        }
    }
    /// <summary>
    /// Shows "RECORDED!" in the move's colour, or a red "X" when status is false. bufferMovement
    /// must still be set when this is called.
    /// </summary>
    void ShowFeedback(bool status)
    {
        selectedPreviewPlayer.animationFeedbackRecorded.SetActive(false);
        selectedPreviewPlayer.animationFeedbackRecorded.SetActive(true);

        Color messageColor = Color.green;
        string message = "RECORDED!";

        switch (bufferMovement.moveType)
        {
            case "normal":
                messageColor = colorNormal;
                break;
            case "gold":
                messageColor = colorGold;
                break;
            case "finish":
                messageColor = colorFinish;
                break;
            case "shake":
                messageColor = colorShake;
                break;
            case "freestyle":
                messageColor = colorFreestyle;
                break;
        }

        if(!status)
        {
            messageColor = Color.red;
            message = "X";
        }

        selectedPreviewPlayer.textFeedbackRecordedLabel.text = message;
        selectedPreviewPlayer.imageLabelRecordedBackground.color = messageColor;
    }

    /// <summary>
    /// Hides the playback label after the move's duration and clears the handle so Update knows no
    /// timer is pending.
    /// </summary>
    private IEnumerator DisableAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        animationFeedback.SetActive(false);
        disableCoroutine = null;
    }

    /// <summary>
    /// On play, rebuilds the sorted move and pictogram lists from the current slider position and,
    /// when recording, switches to the chosen preview window. On pause, it always ends recording,
    /// clears spawned pictograms and returns to the windowed player.
    /// </summary>
    void OnPlayerToggle(bool play)
    {
        if(play)
        {
            FormatMovementList(selectedCoach);

            if (pictogramsLoaded)
            {
                FormatPictogramList();
            }

            if (recording)
            {
                switch(currentPreviewPlayer)
                {
                    case 0: // fullscreen
                        videoPlayerWindow.SetActive(false);
                        videoPlayerFullscreen.SetActive(true);
                        playButton.SetActive(false);
                        break;
                    case 1: // window
                        videoPlayerWindow.SetActive(true);
                        videoPlayerFullscreen.SetActive(false);
                        break;
                }
                selectedPreviewPlayer.imageRecording.SetActive(true);
            }
        }
        else
        {
            recording = false;
            DestroyPictograms();
            videoPlayerWindow.SetActive(true);
            videoPlayerFullscreen.SetActive(false);
            playerFullscreen.imageRecording.SetActive(false);
            playerWindow.imageRecording.SetActive(false);
        }

        animationFeedback.SetActive(false);
        selectedPreviewPlayer.animationFeedbackRecorded.SetActive(false);
    }

    /// <summary>
    /// Sorts the coach's clips and skips those whose start already lies before the slider position.
    /// For example, at 12 s with moves at 10, 12 and 14 s, the iterator stops at 1, so the move at
    /// exactly 12 s still fires.
    /// </summary>
    void FormatMovementList(int coachIndex)
    {
        List<ClipData> allMovements = clipsData[coachIndex].GetComponent<MovementClipsData>().allClips;

        sortedMovements[coachIndex] = allMovements.OrderBy(k => k.startTime).ToList();

        movementIterator = 0;

        if (sortedMovements[coachIndex].Count > 0)
        {
            while (movementIterator < sortedMovements[coachIndex].Count && sliderTimeline.value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime) > sortedMovements[coachIndex][movementIterator].startTime)
            {
                movementIterator++;
            }
        }
    }

    /// <summary>
    /// Accumulators for the move being recorded. TrackMovements resets them when a move starts, and
    /// Update reads them when it ends.
    /// </summary>
    float totalInput = 0;
    float biggestInput = 0;
    float biggestInputTime = 0;
    float movementStartTime;
    [SerializeField]
    int inputReceivedCount = 0;
    bool deviceConnected = false;
    bool deviceConnectedIcon = false;
    /// <summary>
    /// Seconds left before the device is shown as disconnected. Each received sample resets it to
    /// 2.
    /// </summary>
    float delay = 0;

    [SerializeField]
    bool registerMeasures = false;
    public float registerTime = 0.1f;
    float nextActionTime;
    bool isWaiting;

    /// <summary>
    /// Each sample marks the device as connected and adds to the running totals. biggestInputTime
    /// is measured from movementStartTime, so it is relative to the current move's start.
    /// </summary>
    public void ReceiveMovement(float motion, string playerId)
    {
        deviceConnected = true;
        delay = 2;

        Debug.Log("RECEIVED: " + motion);

        totalInput += motion;
        if (motion > biggestInput)
        {
            biggestInput = motion;

            biggestInputTime = Time.time - movementStartTime;
        }

        inputReceivedCount++;
    }

    [Header("Tracking")]
    [SerializeField]
    TMP_Dropdown deviceType;
    [SerializeField]
    Sprite spriteCheck;
    [SerializeField]
    Sprite spriteCrossmark;

    bool recording;
    [SerializeField]
    Button buttonStartRecording;

    /// <summary>
    /// Shows the selected dropdown option's image as the device icon on both preview players.
    /// </summary>
    void ChangeDevice(int value)
    {
        playerWindow.imageDevice.sprite = deviceType.options[value].image;
        playerFullscreen.imageDevice.sprite = deviceType.options[value].image;
    }

    //TRACK
    void StartMovementRecording()
    {
        Debug.Log("Recording");

        recording = true;
        CreationEvents.current.PlayPlayer();
    }

    /// <summary>
    /// Starts the sampling window for a new move. Without this reset, samples from the previous
    /// move would leak into the next average.
    /// </summary>
    void TrackMovements()
    {
        inputReceivedCount = 0;
        totalInput = 0;
        biggestInput = 0;
        biggestInputTime = 0;
        registerMeasures = true;

        nextActionTime = Time.time;
        movementStartTime = Time.time;
    }
    #region Pictograms
    /// <summary>
    /// Reads &lt;codename&gt;_data.json from the song folder. A missing file clears
    /// pictogramsLoaded, while a file that deserializes to null leaves the flag unchanged.
    /// </summary>
    public void LoadPictogramsData()
    {
        string filePath = System.IO.Path.Combine(StateDataController.jdMakerSongPath, StateDataController.jdMakerSongCodename + "_data.json");

        if (File.Exists(filePath))
        {
            string jsonData = File.ReadAllText(filePath);
            Debug.Log("PICTOGRAMS DATA LOADED FROM JSON");

            pictogramsData = JsonConvert.DeserializeObject<RootData>(jsonData);

            if (pictogramsData != null)
            {
                pictogramsLoaded = true;
            }
        }
        else
        {
            Debug.Log("JSON file not found at: " + filePath);
            pictogramsLoaded = false;
        }
    }

    /// <summary>
    /// Sorts each side's pictograms by time and skips those already due at the current slider
    /// position, using the same 3.5 s lead that Update uses.
    /// </summary>
    void FormatPictogramList()
    {
        if (pictogramsData.pictograms != null)
        {
            List<Picto> allPictos = pictogramsData.pictograms;
            sortedPictos = allPictos.OrderBy(k => k.time).ToList();

            pictosIterator = 0;

            if (sortedPictos.Count > 0)
            {
                while (pictosIterator < sortedPictos.Count && sliderTimeline.value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime) + 3.5f  > sortedPictos[pictosIterator].time)
                {
                    pictosIterator++;
                }
            }
        }

        if (pictogramsData.pictogramsLeft != null)
        {
            List<Picto> allPictosLeft = pictogramsData.pictogramsLeft;
            sortedPictosLeft = allPictosLeft.OrderBy(k => k.time).ToList();

            pictosIteratorLeft = 0;

            if (sortedPictosLeft.Count > 0)
            {
                while (pictosIteratorLeft < sortedPictosLeft.Count && sliderTimeline.value * (float)(videoPlayer.length - StateDataController.jdMakerVideoStartTime) + 3.5f > sortedPictosLeft[pictosIteratorLeft].time)
                {
                    pictosIteratorLeft++;
                }
            }
        }
    }

    /// <summary>
    /// Walks both rails backwards and destroys only children carrying a Pictogram, so any other
    /// rail children stay in place.
    /// </summary>
    void DestroyPictograms()
    {
        for (int i = selectedPreviewPlayer.rielPictograms.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = selectedPreviewPlayer.rielPictograms.transform.GetChild(i);
            if (child.GetComponent<Pictogram>() != null)
            {
                Destroy(child.gameObject);
            }
        }
        for (int i = selectedPreviewPlayer.rielPictogramsLeft.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = selectedPreviewPlayer.rielPictogramsLeft.transform.GetChild(i);
            if (child.GetComponent<Pictogram>() != null)
            {
                Destroy(child.gameObject);
            }
        }
    }
    #endregion

    [Header("Video Players")]
    [SerializeField]
    TMP_Dropdown playerPreviewType;
    [SerializeField]
    VideoPlayerPreview playerWindow;
    [SerializeField]
    VideoPlayerPreview playerFullscreen;
    [SerializeField]
    VideoPlayerPreview selectedPreviewPlayer;
    [SerializeField]
    GameObject videoPlayerWindow;
    [SerializeField]
    GameObject videoPlayerFullscreen;
    [SerializeField]
    GameObject playButton;

    int currentPreviewPlayer;

    /// <summary>
    /// Value 0 selects the fullscreen player and 1 the window. currentPreviewPlayer is stored
    /// either way, and both feedback labels are hidden.
    /// </summary>
    void ChangePreviewPlayer(int value)
    {
        switch(value)
        {
            case 0: // fullscreen
                selectedPreviewPlayer = playerFullscreen;
                break;
            case 1: // window
                selectedPreviewPlayer = playerWindow;
                break;
        }

        currentPreviewPlayer = value;

        animationFeedback.SetActive(false);
        selectedPreviewPlayer.animationFeedbackRecorded.SetActive(false);
    }
    bool playingMovement;
    #region Saving Movement
    [Header("Saving System")]
    [SerializeField]
    Button saveData;
    [SerializeField]
    Button saveDataEncrypted;
    bool useEncryption = false;

    Tween shineTween;

    ClipData bufferMovement;
    List<BeatTimeData> beatTimesToExport = new List<BeatTimeData>();
    List<MovementData> movementsDataToExport = new List<MovementData>();

    Coroutine disableCoroutine;

    /// <summary>
    /// Stores the encryption choice in the field because the confirm callback only receives the
    /// dialog. It asks for confirmation if any active coach already has a motiondata file.
    /// </summary>
    void SaveDataToJson(bool useEncryption)
    {
        this.useEncryption = useEncryption;

        bool fileExists = false;

        for(int i = 0; i < coachesCount; i++)
        {
            string fullFilePath = System.IO.Path.Combine(StateDataController.jdMakerSongPath, StateDataController.jdMakerSongCodename + "_motiondata_" + i +".json");

            if(System.IO.File.Exists(fullFilePath))
            {
                fileExists = true;
            }
        }

        if(fileExists == true)
        {
            string text = "This will replace your motiondata files. \n Are you sure you want to continue?";

            PopupsHandler.current.ShowConfirmWindow(text, "Save Data", "Cancel", SaveToJson, CloseWindow);
        }
        else
        {
            SaveToJson(null);
        }
    }
    /// <summary>
    /// Writes each active coach's motiondata file and, when encryption is on, also writes a second,
    /// encrypted copy into an "Encrypted Files" subfolder created as needed. It then reports
    /// success or error in a popup.
    /// </summary>
    private void SaveToJson(DialogWindowComponent dialog)
    {
        if (dialog != null)
        {
            dialog.gameObject.GetComponent<AudioSource>().Play();
            dialog.CloseWindow();
        }

        bool exportSuccessful = true;
        string encPath = Path.Combine(StateDataController.jdMakerSongPath, "Encrypted Files");
        if (useEncryption && !Directory.Exists(encPath)) 
        {
            Debug.Log("Directory doesn't exists, creating 'Encrypted Files' folder");
            Directory.CreateDirectory(encPath);
        }

        for (int i = 0; i < coachesCount; i++)
        {
            // The shared export lists are refilled for each coach and serialized before the next
            // iteration clears them.
            FormatMovementsToExport(i);

            var dataToExport = new MovementDataRoot
            {
                beatTimes = beatTimesToExport,
                movementsData = movementsDataToExport
            };

            string json = JsonConvert.SerializeObject(dataToExport, Formatting.Indented);
            string fullFilePath = Path.Combine(StateDataController.jdMakerSongPath, StateDataController.jdMakerSongCodename + "_motiondata_" + i + ".json");

            if (fullFilePath != null)
            {
                File.WriteAllText(fullFilePath, json);

                if(useEncryption)
                {
                    string newEncPath = Path.Combine(encPath, StateDataController.jdMakerSongCodename + "_motiondata_" + i + ".json");
                    json = StateDataController.EncryptDecryptJson(json);
                    File.WriteAllText(newEncPath, json);
                }
                Debug.Log(StateDataController.jdMakerSongCodename + "_motiondata_" + i + " JSON exported successfully!");
            }
            else
            {
                Debug.Log("Error saving " + StateDataController.jdMakerSongCodename + "_motiondata_" + i + " file.");

                exportSuccessful = false;
            }
        }

        if(exportSuccessful == true)
        {
            string feedbackMessage = "Motion data files exported successfully!";
            PopupsHandler.current.ShowInfoWindow(feedbackMessage, null, CloseWindow);
        }
        else
        {
            string feedbackErrorMessage = "Error saving data files.";
            PopupsHandler.current.ShowErrorWindow(feedbackErrorMessage, null, CloseWindow);
        }
    }
    /// <summary>
    /// Fills the two export lists in the same start-time order and with the same length.
    /// CreateClipsFromJSON relies on this when it pairs entries by index. It also replaces the
    /// coach's playback list with this fresh sorted copy.
    /// </summary>
    void FormatMovementsToExport(int coachIndex)
    {
        List<ClipData> allMovements = clipsData[coachIndex].GetComponent<MovementClipsData>().allClips;

        beatTimesToExport.Clear();
        movementsDataToExport.Clear();

        sortedMovements[coachIndex] = allMovements.OrderBy(k => k.startTime).ToList();
        foreach (ClipData cd in sortedMovements[coachIndex])
        {
            BeatTimeData bd = new BeatTimeData
            {
                beatTime = cd.startTime,
                duration = cd.duration,
                movementType = cd.moveType
            };
            beatTimesToExport.Add(bd);

            MovementData md = new MovementData()
            {
                movementTime = cd.startTime,
                motionAverage = cd.motionAverage,
                punchTime = cd.punchTime
            };
            movementsDataToExport.Add(md);
        }
    }
    #endregion

    /// <summary>
    /// Field names here are the JSON keys read and written for each coach file.
    /// </summary>
    [System.Serializable]
    public class MovementDataRoot
    {
        public List<BeatTimeData> beatTimes;
        public List<MovementData> movementsData;
    }
    [System.Serializable]
    public class BeatTimeData
    {
        public float beatTime;
        public float duration;
        public string movementType;
    }
    [System.Serializable]
    public class MovementData
    {
        public float movementTime;
        public float motionAverage;
        public float punchTime;
    }

    /// <summary>
    /// Previews one move: pause, seek to its start, and play from PlayMovement once the seek
    /// completes. Removing the handler before adding it keeps a single subscription when previews
    /// are clicked repeatedly.
    /// </summary>
    void ShowMovement(double time, double duration)
    {
        playingMovement = true;
        CreationEvents.current.PausePlayer();

        CreationEvents.current.PlayerSetTime(time);
        videoPlayer.seekCompleted -= PlayMovement;
        videoPlayer.seekCompleted += PlayMovement;
        movePreviewDuration = duration;
    }

    double movePreviewDuration;
    Coroutine movePreviewTimer;
    /// <summary>
    /// Plays from the seek point and restarts the stop timer, so only the latest preview's duration
    /// applies.
    /// </summary>
    void PlayMovement(VideoPlayer source)
    {
        CreationEvents.current.PlayPlayer();

        if (movePreviewTimer != null)
        {
            StopCoroutine(movePreviewTimer);
        }
        movePreviewTimer = StartCoroutine(PlayWithTimer(movePreviewDuration));
    }
    /// <summary>
    /// Pauses after the preview length and detaches the seek handler, so later ordinary seeks do
    /// not start playback on their own.
    /// </summary>
    IEnumerator PlayWithTimer(double duration)
    {
        yield return new WaitForSeconds((float)duration);

        CreationEvents.current.PausePlayer();

        videoPlayer.seekCompleted -= PlayMovement;
    }
}
