/*
 * Runs one song session. PrepareMap loads the song's timing JSON and works out beat length and end
 * time, and it must run before the component is enabled because StartSong reads what it sets.
 * Enabling starts video and music and builds a card and workout entry for each player. Update
 * turns video time into beat, choreography, pictogram and end events on GameEvents. At the end the
 * controller ranks players, adds their calories to profiles, shows the recap screen and disables
 * itself.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Video;

public class GameController : MonoBehaviour
{
    [Header("Players")]
    [SerializeField] private Transform playerCardsHolder;
    [SerializeField] private GameObject playerCardMobilePrefab;
    [SerializeField] private GameObject playerCardJoyconPrefab;
    [SerializeField] private GameObject playerCardPcPrefab;

    [Header("Song")]
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private AudioSource musicPlayer;
    [SerializeField] private GameObject videoImage;
    [SerializeField] private GameObject pictobarLeft;
    [SerializeField] private LyricsDataReader lyricsDataReader;
    [SerializeField] private scorebarController scorebar;

    [Header("Results")]
    [SerializeField] private GameObject recapScreen;

    [Header("Workout")]
    [SerializeField] private Transform workoutPlayersHolder;
    [SerializeField] private GameObject workoutPlayerPrefab;
    [SerializeField] private PanelWorkout panelWorkout;
    /// <summary>
    /// Built in the same order as playerCards, so one index from playerCardIdById addresses both
    /// lists.
    /// </summary>
    private List<GameWorkoutPlayer> workoutPlayers = new List<GameWorkoutPlayer>();

    /// <summary>
    /// Player ids from highest to lowest final score, filled in by EndSong.
    /// </summary>
    public string[] sortedScoresIds = new string[0];
    public Dictionary<string, int> playerCardIdById = new Dictionary<string, int>();
    public List<GameObject> playerCards = new List<GameObject>();

    /// <summary>
    /// A pictogram due at 10 s is created at 6.5 s.
    /// </summary>
    private const float pictogramTravelTime = 3.5f;

    private string songName = "";
    private int coachesCount = 1;
    private JdMakerTimingData.SongData timing = new JdMakerTimingData.SongData();
    private List<JdMakerTimingData.Pictogram> pictograms = new List<JdMakerTimingData.Pictogram>();
    private List<JdMakerTimingData.Pictogram> pictogramsLeft = new List<JdMakerTimingData.Pictogram>();
    private int pictogramIterator;
    private int pictogramLeftIterator;
    private float secondsPerBeat;
    /// <summary>
    /// The last beat index raised; -1 means none yet, so beat 0 still fires.
    /// </summary>
    private int lastBeatIndex;
    private bool choreoStarted;
    private bool choreoEnded;
    private bool isPaused;
    private double songEndTime;

    public string GetSongName()
    {
        return songName;
    }

    public int GetCoachesCount()
    {
        return coachesCount;
    }

    public void PrepareMap()
    {
        songName = StateDataController.songNameCode;
        Song song = StateDataController.songs[songName];
        coachesCount = song.players;
        StateDataController.currentSongBpm = song.bpm;
        // A bpm of 120 gives 0.5 s per beat; a bpm of 0 or less leaves 0, which switches off beat
        // events in Update.
        secondsPerBeat = song.bpm > 0 ? 60f / song.bpm : 0f;

        JdMakerTimingData.RootData data = LoadTimingData();
        // Missing timing data falls back to defaults, and pictograms are sorted by time because
        // Update walks each list with a single forward cursor.
        timing = data?.song != null && data.song.Count > 0 ? data.song[0] : new JdMakerTimingData.SongData();
        pictograms = (data?.pictograms ?? new List<JdMakerTimingData.Pictogram>()).OrderBy(p => p.time).ToList();
        pictogramsLeft = (data?.pictogramsLeft ?? new List<JdMakerTimingData.Pictogram>()).OrderBy(p => p.time).ToList();

        double videoLength = videoPlayer.length - timing.videoStartTime;
        // Uses the timing data's end if it is positive, else the video length after its start
        // offset, else the audio clip length, else 0; the choreography end then defaults to this
        // value.
        songEndTime = timing.songEndTime > 0 ? timing.songEndTime
            : videoLength > 0 ? videoLength
            : musicPlayer.clip != null ? musicPlayer.clip.length : 0;
        if (timing.choreoEndTime <= 0)
        {
            timing.choreoEndTime = (float)songEndTime;
        }

        MenuEvents.current.DoMapPrepared();
    }

    private JdMakerTimingData.RootData LoadTimingData()
    {
        string json = null;
        // An asset bundle entry that exists and is not null wins over a zip path; with neither, or
        // with empty text, the method returns null.
        if (StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out AssetBundle bundle) && bundle != null)
        {
            json = bundle.LoadAsset<TextAsset>(songName + "_data")?.text;
        }
        else if (StateDataController.songCodeNameToZipPath.TryGetValue(songName, out string zipPath))
        {
            json = StateDataController.LoadJsonFromZip(zipPath, songName + "_data");
        }
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        try
        {
            return JsonConvert.DeserializeObject<JdMakerTimingData.RootData>(json);
        }
        catch (JsonException)
        {
            // Text that is not valid JSON is retried once through
            // StateDataController.EncryptDecryptJson, and a second parse failure propagates to
            // PrepareMap.
            return JsonConvert.DeserializeObject<JdMakerTimingData.RootData>(StateDataController.EncryptDecryptJson(json));
        }
    }

    private void OnEnable()
    {
        GameEvents.current.paused += PauseSong;
        GameEvents.current.resumed += ResumeSong;
        StartSong();
    }

    private void OnDisable()
    {
        GameEvents.current.paused -= PauseSong;
        GameEvents.current.resumed -= ResumeSong;
        // EndSong disables this object, so this also runs when the song finishes.
        StateDataController.isPlayingSong = false;
    }

    private void StartSong()
    {
        StateDataController.gameController = gameObject;
        foreach (GameObject card in playerCards)
        {
            Destroy(card);
        }
        playerCards.Clear();
        playerCardIdById.Clear();
        foreach (GameWorkoutPlayer workoutPlayer in workoutPlayers)
        {
            Destroy(workoutPlayer.gameObject);
        }
        workoutPlayers.Clear();
        sortedScoresIds = new string[0];

        videoImage.SetActive(true);
        pictobarLeft.SetActive(StateDataController.songs[songName].tags.Contains("double pictobar"));
        scorebar.RestartStars();
        foreach (string playerId in StateDataController.selectedCoachByPlayerId.Keys.ToList())
        {
            CreatePlayerCard(playerId);
        }
        lyricsDataReader.SetSongToLoad(songName);

        pictogramIterator = 0;
        pictogramLeftIterator = 0;
        lastBeatIndex = -1;
        choreoStarted = false;
        choreoEnded = false;
        isPaused = false;
        StateDataController.elapsedSongTime = 0;

        // The video starts at its configured offset and the music at zero, and all elapsed time is
        // measured from the video.
        videoPlayer.time = timing.videoStartTime;
        videoPlayer.Play();
        musicPlayer.time = 0;
        musicPlayer.Play();
        StateDataController.isPlayingSong = true;
        GameEvents.current.DoSongStart();
    }

    public void CreatePlayerCard(string playerId)
    {
        PlayerCardData playerCardData = StateDataController.selectedCoachByPlayerId[playerId];
        // Controller types mobile and joycon each get their own prefab and movement detector; any
        // other value gets the PC prefab with a mouse detector.
        GameObject prefab = playerCardData.controllerType == "mobile" ? playerCardMobilePrefab
            : playerCardData.controllerType == "joycon" ? playerCardJoyconPrefab
            : playerCardPcPrefab;

        GameObject card = Instantiate(prefab, playerCardsHolder);
        card.GetComponent<PlayerCardController>().SetPlayerInfo(playerId);
        switch (playerCardData.controllerType)
        {
            case "mobile":
                card.GetComponent<MobileMovementDetector>().SetPlayerId(playerId);
                break;
            case "joycon":
                card.GetComponent<JoyconMovementDetector>().SetPlayerId(playerId);
                // The joycon number is the player's position in joyconConnectedPlayers, or -1 when
                // the player is absent.
                card.GetComponent<JoyconMovementDetector>().SetJoyconNumber(System.Array.IndexOf(StateDataController.joyconConnectedPlayers, playerId));
                break;
            default:
                card.GetComponent<MouseMovementDetector>().SetPlayerId(playerId);
                break;
        }
        // Read before Add, so the value equals the card's position. A repeated id points at the
        // newest card, and the workout list grows alongside so the indices stay aligned.
        playerCardIdById[playerId] = playerCards.Count;
        playerCards.Add(card);

        GameWorkoutPlayer workoutPlayer = Instantiate(workoutPlayerPrefab, workoutPlayersHolder).GetComponent<GameWorkoutPlayer>();
        workoutPlayer.SetPlayerData(playerId);
        workoutPlayers.Add(workoutPlayer);
    }

    private void PauseSong()
    {
        isPaused = true;
        videoPlayer.Pause();
        musicPlayer.Pause();
    }

    private void ResumeSong()
    {
        isPaused = false;
        videoPlayer.Play();
        musicPlayer.UnPause();
    }

    private void Update()
    {
        // While paused nothing advances, so no beat, pictogram or end events fire.
        if (!StateDataController.isPlayingSong || isPaused)
        {
            return;
        }

        double elapsed = videoPlayer.time - timing.videoStartTime;
        StateDataController.elapsedSongTime = elapsed;
        panelWorkout.UpdateTimer((float)(songEndTime - elapsed));

        if (secondsPerBeat > 0)
        {
            // With 0.5 s beats and a 0.2 s offset, elapsed 1.35 gives beat 2 and DoBeat(2). A
            // frame that skips beats raises only the newest one, and times before the offset give
            // negative indices that are ignored.
            int currentBeatIndex = Mathf.FloorToInt(((float)elapsed - timing.songOffset) / secondsPerBeat);
            if (currentBeatIndex != lastBeatIndex && currentBeatIndex >= 0)
            {
                GameEvents.current.DoBeat(currentBeatIndex % 4);
                lastBeatIndex = currentBeatIndex;
            }
        }

        if (!choreoStarted && elapsed >= timing.choreoStartTime)
        {
            choreoStarted = true;
            GameEvents.current.DoChoreoStart();
        }

        // Catches up on every pictogram that came due since the last frame, not just one per
        // frame.
        while (pictogramIterator < pictograms.Count && elapsed >= pictograms[pictogramIterator].time - pictogramTravelTime)
        {
            GameEvents.current.DoPictogramCreate(pictograms[pictogramIterator].pictogramName, false);
            pictogramIterator++;
        }
        while (pictogramLeftIterator < pictogramsLeft.Count && elapsed >= pictogramsLeft[pictogramLeftIterator].time - pictogramTravelTime)
        {
            GameEvents.current.DoPictogramCreate(pictogramsLeft[pictogramLeftIterator].pictogramName, true);
            pictogramLeftIterator++;
        }

        if (!choreoEnded && elapsed >= timing.choreoEndTime)
        {
            choreoEnded = true;
            GameEvents.current.DoChoreoEnd();
        }

        // A stopped video also ends the song, but only once elapsed is past 0, so a video that has
        // not yet advanced does not end it at once.
        if (elapsed >= songEndTime || (!videoPlayer.isPlaying && elapsed > 0))
        {
            EndSong();
        }
    }

    private void EndSong()
    {
        StateDataController.isPlayingSong = false;
        videoPlayer.Stop();
        musicPlayer.Stop();

        sortedScoresIds = playerCardIdById
            .OrderByDescending(p => playerCards[p.Value].GetComponent<PlayerCardController>().GetScore("score"))
            .Select(p => p.Key)
            .ToArray();
        foreach (KeyValuePair<string, int> player in playerCardIdById)
        {
            // Adds calories to the in-memory profile whose id matches the player id; nothing here
            // writes profiles to disk.
            DataPersistanceManager.instance.GetProfileGameData(player.Key).caloriesBurned += workoutPlayers[player.Value].GetCalories();
        }

        recapScreen.SetActive(true);
        // Disabling this object runs OnDisable, which detaches the pause and resume handlers.
        gameObject.SetActive(false);
    }
}
