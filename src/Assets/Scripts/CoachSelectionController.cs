/*
 * Runs the coach-selection screen for one song. LoadSongData builds one coach button per player
 * slot and slides the panel in. In the background it loads the song's video and music, then asks
 * GameController to prepare the map. When onMapPrepared fires, MapPrepared shows the dance button
 * and, in NonStopShuffle, starts a countdown that ends in LoadSongScene. LoadSongScene can also be
 * reached through onPlaySong or a joycon A press; it gives coach 0 to every player who has not
 * chosen, then switches to gameplay after a transition. Update raises alternating static high and
 * low beat events, paced by the song's bpm.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using System.IO;
using System.Collections.Generic;
using TMPro;
using Cysharp.Threading.Tasks;

public class CoachSelectionController : MonoBehaviour
{
    [SerializeField] GameObject coachSelectionHolder;
    [SerializeField] GameObject[] playerIcons = new GameObject[4];
    [SerializeField] Transform bottomInfo;
    [SerializeField] GameObject coachesHolder;

    [SerializeField] TextMeshProUGUI songNameText;
    [SerializeField] TextMeshProUGUI songArtistText;
    [SerializeField] TextMeshProUGUI textGamemode;
    [SerializeField] TextMeshProUGUI textStartTimer;

    [SerializeField] Image coverImage;
    [SerializeField] Image backgroundSong;
    [SerializeField] Material colorMaterialBackground;


    /// <summary>
    /// Key into StateDataController.songs and the asset maps. It is set only when LoadSongData
    /// finds the song, and the video, music and countdown code read it later.
    /// </summary>
    [SerializeField] string selectedSongCodeName;
    [SerializeField] GameObject coachPrefab;
    [SerializeField] int selectedCoach = 0;
    [SerializeField] GameObject buttonDance;

    [SerializeField] GameObject gameplayObject;
    [SerializeField] GameObject menuObject;
    [SerializeField] GameObject menuOptions;
    [SerializeField] GameObject menuSongInfo;
    [SerializeField] AudioSource musicMenu;
    [SerializeField] VideoPlayer videoPlayer;
    [SerializeField] AudioSource musicPlayer;
    [SerializeField] GameObject transitionObject;

    [SerializeField] GameObject GameController;
    private bool transitionIsReady = false;

    Sequence openMenu;
    private Song songData;
    public AudioClip startSongAudio;
    public AudioSource audioSource;
    public AudioSource musicPreview;

    public ParticleSystem particles;
    public ParticleSystem particles2;

    /// <summary>
    /// Fills in missing coach choices, starts the jingle on audioSource and begins the transition
    /// coroutine.
    /// </summary>
    public void LoadSongScene()
    {
        // Mobile players are handled first, then joycons, then the local profile. Each gets coach
        // "0" only if it has no entry yet, so choices already made are kept.
        foreach (var playerId in StateDataController.connectedPlayers)
        {
            if (!StateDataController.selectedCoachByPlayerId.ContainsKey(playerId))
            {
                MenuEvents.current.DoSelectCoachFromPlayer("0", playerId, "mobile");
            }
        }
        // Skips the joycon loop when there is no joycon list.
        if (StateDataController.joyconConnectedPlayers != null)
        {

            foreach (var joyconPlayerId in StateDataController.joyconConnectedPlayers)
            {
                if (!StateDataController.selectedCoachByPlayerId.ContainsKey(joyconPlayerId))
                {
                    MenuEvents.current.DoSelectCoachFromPlayer("0", joyconPlayerId, "joycon");
                }
            }

        }
        if (!StateDataController.selectedCoachByPlayerId.ContainsKey(DataPersistanceManager.instance.GetSelectedProfileId()))
        {
            MenuEvents.current.DoSelectCoachFromPlayer("0", DataPersistanceManager.instance.GetSelectedProfileId(), "pc");
        }

        musicPreview.DOFade(0, 1f);
        audioSource.clip = startSongAudio;
        audioSource.Play();
        musicPreview.Pause();
        // Tells connected devices the menu state is now "dancing" before the transition starts.
        MenuEvents.current.SendMenuToDevice("dancing", "");
        StartCoroutine(LoadAsyncScene());
    }

    private IEnumerator LoadAsyncScene()
    {
        // Stored in shared state before the wait, so the value is in place by the time gameplay is
        // activated.
        StateDataController.selectedCoach = selectedCoach;
        float timer = 0f;
        float minLoadTime = 2f;

        // The timer adds up frame time. For example, at 0.016 s per frame it passes 2 after 126
        // frames, and then gameplay is shown and this object is hidden. Unity stops coroutines on
        // a deactivated GameObject, so the loop ends there.
        while (!transitionIsReady)
        {
            transitionObject.SetActive(true);
            timer += Time.deltaTime;
            if (timer > minLoadTime)
            {
                gameplayObject.SetActive(true);
                gameObject.SetActive(false);
                menuObject.SetActive(false);
                MenuEvents.current.DoShowCursor(false);

            }
            yield return null;
        }
    }

    /// <summary>
    /// These three subscriptions live from Start to OnDestroy. They keep working while the screen
    /// is disabled, unlike the sidebar and joycon handlers added in OnEnable.
    /// </summary>
    void Start()
    {
        MenuEvents.current.onSelectedCoach += OnSelectedCoach;
        MenuEvents.current.onMapPrepared += MapPrepared;
        MenuEvents.current.onPlaySong += LoadSongScene;

    }
    void OnDestroy()
    {
        MenuEvents.current.onSelectedCoach -= OnSelectedCoach;
        MenuEvents.current.onMapPrepared -= MapPrepared;
        MenuEvents.current.onPlaySong -= LoadSongScene;
    }
    /// <summary>
    /// Sidebar and joycon input is only handled while this screen is enabled; OnDisable removes
    /// both handlers.
    /// </summary>
    void OnEnable()
    {
        MenuEvents.current.onSidebarButtonClick += OpenMenu;
        MenuEvents.current.onJoyconButtonPressed += JoyconButtonPressed;
        MenuEvents.current.DoEnableSidebar("compact");
        buttonDance.gameObject.SetActive(false);
        switch (StateDataController.selectedGamemode)
        {
            case EnumIds.Gamemode.JustDance:
                textGamemode.text = "JUST DANCE";
                break;
            case EnumIds.Gamemode.ChallengeForTheTop:
                textGamemode.text = "CHALLENGE FOR THE TOP";
                break;
        }
        switch (StateDataController.selectedActivity)
        {
            case EnumIds.Activity.Normal:
                textStartTimer.gameObject.SetActive(false);
                break;
            case EnumIds.Activity.NonStopShuffle:
                textStartTimer.gameObject.SetActive(true);
                break;
        }
        // Both the mouse selection and the shared joycon cursor restart at the first coach each
        // time the screen opens.
        selectedCoach = 0;
        coachJoyconId = 0;
        // playPreview is a pending request; PlayPreview clears it, so the preview starts once per
        // request.
        if (playPreview)
        {
            PlayPreview();
        }
    }

    /// <summary>
    /// Any sidebar button closes this screen. Only "back" also reopens a previous menu: options in
    /// NonStopShuffle (resuming menu music and stopping the preview), or song info otherwise.
    /// </summary>
    void OpenMenu(string menuId)
    {

        if (menuId == "back")
        {
            if (StateDataController.selectedActivity == EnumIds.Activity.NonStopShuffle)
            {
                musicMenu.UnPause();
                musicPreview.Stop();
                menuOptions.SetActive(true);
            }
            else
            {
                menuSongInfo.SetActive(true);

            }
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// In Normal mode the preview fades to 0.6 over 0.5 s; in NonStopShuffle it jumps to full
    /// volume. Menu music is paused while the preview plays.
    /// </summary>
    public void PlayPreview()
    {
        switch (StateDataController.selectedActivity)
        {
            case EnumIds.Activity.Normal:
                musicPreview.DOFade(0.6f, 0.5f);
                break;
            case EnumIds.Activity.NonStopShuffle:
                musicPreview.volume = 1;
                break;

        }
        musicPreview.Play();
        musicMenu.Pause();
        playPreview = false;
    }

    /// <summary>
    /// Seconds between beat toggles in Update. It is 120 until a song is loaded, then 60 / (bpm /
    /// 2); for example, bpm 120 gives 1 s.
    /// </summary>
    private float period = 120f;

    private float time = 0;
    public delegate void OnHighBeat();
    /// <summary>
    /// Static, so every subscriber shares these across instances without needing a reference to
    /// this controller.
    /// </summary>
    public static OnHighBeat onHighBeat;
    public delegate void OnLowBeat();
    public static OnLowBeat onLowBeat;

    /// <summary>
    /// Absolute time of the next toggle, compared against Time.timeSinceLevelLoad.
    /// </summary>
    private float nextTimeAction = 0;
    private bool isHighBeat = false;
    public bool playPreview = false;

    /// <summary>
    /// Unknown code names skip the whole coach and song setup. The slide-in animation and the media
    /// loading below still run with whatever selectedSongCodeName already holds.
    /// </summary>
    public void LoadSongData(string songCodeName)
    {

        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            selectedSongCodeName = songCodeName;
            songData = StateDataController.songs[selectedSongCodeName];
            period = 60.0f / (songData.bpm / 2);
            coachCount = songData.players;
            MenuEvents.current.SendMenuToDevice("coach-selection", coachCount.ToString());
            // Previous choices are wiped so that LoadSongScene gives the default coach to anyone
            // who does not choose again.
            StateDataController.selectedCoachByPlayerId.Clear();

            // Destroy is deferred to the end of the frame, so the old buttons are gone before
            // EnableCoaches walks the holder 0.4 s later.
            DestroyCoaches();
            // Counts outside 2–6 are clamped first, so a 7- or 8-player song gets the same spacing
            // and scale as a 6-player song.
            float coaches = Mathf.Clamp(coachCount, 2, 6);
            float coachesSpace = coaches.Remap(2, 6, 500, 300);
            float coachesScale = coaches.Remap(2, 6, 1, 0.7f);
            coachesHolder.GetComponent<HorizontalLayoutGroup>().spacing = coachesSpace;

            // A missing or short coaches or coachesLevel array leaves the name as "" and the level
            // as -1. Buttons start inactive with ButtonCoach disabled, so they only appear through
            // EnableCoaches.
            for (int i = 0; i < coachCount; i++)
            {
                GameObject coach = Instantiate(coachPrefab, coachesHolder.transform);

                string coachName = "";
                if (songData.coaches != null && i < songData.coaches.Length)
                {
                    coachName = songData.coaches[i];
                }
                int coachLevel = -1;
                if (songData.coachesLevel != null && i < songData.coachesLevel.Length)
                {
                    coachLevel = songData.coachesLevel[i];

                }
                coach.GetComponent<ButtonCoach>().SetCoachData(selectedSongCodeName, i, coachName, coachLevel, i, coachesScale);
                coach.GetComponent<ButtonCoach>().enabled = false;
                coach.SetActive(false);

            }

            SetSongData(selectedSongCodeName);

            musicMenu.Pause();
        }

        // The holder is hidden and bottomInfo jumps to -720. The sequence below re-shows the
        // holder and slides bottomInfo to -540 over 0.4 s.
        coachSelectionHolder.SetActive(false);
        bottomInfo.DOLocalMoveY(-720, 0);
        switch (StateDataController.selectedActivity)
        {
            case EnumIds.Activity.Normal:
                musicPreview.DOFade(0.6f, 0.5f);
                break;
            case EnumIds.Activity.NonStopShuffle:
                musicPreview.volume = 1;
                break;
        }
        openMenu = DOTween.Sequence();
        openMenu.AppendCallback(() => coachSelectionHolder.SetActive(true));
        openMenu.Join(bottomInfo.DOLocalMoveY(-540, 0.4f));

        // Appended after the joined slide, so coaches start spawning only when the slide ends.
        openMenu.AppendCallback(EnableCoaches);
        UniTask.Create(async () =>
        {
            // Cleared first so the clip wait below cannot be satisfied by the previous song's
            // already-loaded clip.
            musicPlayer.clip = null;
            LoadVideoGameplay().Forget();

            //Wait for videoplayer is is prepared



            await UniTask.WaitUntil(() => videoPlayer.isPrepared);

            // Wait until the AudioClip is fully loaded
            await UniTask.WaitUntil(() => musicPlayer.clip != null && musicPlayer.clip.loadState == AudioDataLoadState.Loaded);

            // Reached only after both the video is prepared and the music clip is fully loaded.
            OnVideoPrepared();
        });

    }

    private void OnSelectedCoach(int id)
    {
        selectedCoach = id;
    }

    void OnDisable()
    {
        MenuEvents.current.onSidebarButtonClick -= OpenMenu;
        MenuEvents.current.onJoyconButtonPressed -= JoyconButtonPressed;

        DestroyCoaches();
        buttonDance.SetActive(false);
    }
    private void DestroyCoaches()
    {
        foreach (Transform coach in coachesHolder.transform)
        {
            if (coach != null)
            {
                Destroy(coach.gameObject);
            }
        }
    }
    /// <summary>
    /// Each coach is activated at once, but its ButtonCoach enable and spawn animation are queued
    /// 0.1 s apart. With 4 coaches, they animate at 0, 0.1, 0.2 and 0.3 s.
    /// </summary>
    private void EnableCoaches()
    {
        var seq = DOTween.Sequence();
        foreach (Transform coach in coachesHolder.transform)
        {
            if (coach != null)
            {
                coach.gameObject.SetActive(true);

                seq.AppendCallback(() => coach.GetComponent<ButtonCoach>().enabled = true);
                seq.AppendCallback(() => coach.GetComponent<ButtonCoach>().DoSpawnAnimation());
                seq.AppendInterval(0.1f);
            }
        }


    }

    /// <summary>
    /// Returns the serialized array itself, not a copy.
    /// </summary>
    public GameObject[] GetPlayerHolders()
    {
        return playerIcons;
    }

    /// <summary>
    /// Preview audio loads asynchronously, while the background and colours are applied in the same
    /// call.
    /// </summary>
    public void SetSongPreview(string songCodeName)
    {

        musicMenu.Pause();
        ChangePreview(songCodeName).Forget();
        FindAssetsInBundle(songCodeName);

    }
    /// <summary>
    /// A null bundle entry means the song comes from a zip, so the sprite is read from
    /// songCodeNameToZipPath instead. Songs missing from songCodeNameToAssetBundle leave the
    /// background unchanged.
    /// </summary>
    void FindAssetsInBundle(string songName)
    {

        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName)
        && StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out var assetBundle))

        {
            Sprite foundBackground = !(assetBundle == null) ? assetBundle.LoadAsset<Sprite>($"{songName}_background") : StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songName], songName + "_background");



            if (foundBackground != null)
            {
                backgroundSong.sprite = foundBackground;
            }
            else
            {
                backgroundSong.sprite = Resources.Load<Sprite>("Maps/default/default_background");
            }
            // Gray is kept when the song's colour string is not valid hex after "#" is prepended.
            Color songColor = Color.gray;

            string colorHex = StateDataController.songs[songName].color;
            if (ColorUtility.TryParseHtmlString($"#{colorHex}", out Color parsedColor))
            {
                songColor = parsedColor;
            }

            StateDataController.SeparateAndAssignColors(songColor, colorMaterialBackground);


        }

    }

    /// <summary>
    /// Stops the old preview before awaiting the new clip. Nothing plays if no "_musicpreview" clip
    /// is found.
    /// </summary>
    async UniTaskVoid ChangePreview(string songName)
    {
        musicPreview.Stop();
        musicPreview.clip = await StateDataController.FindSongAudioFile(songName, songName, "_musicpreview");
        if (musicPreview.clip != null)
        {
            StartCoroutine(LoadAudioWithCallback());
        }
    }
    /// <summary>
    /// Polls once per frame until the clip's data reports Loaded, then starts playback.
    /// </summary>
    private IEnumerator LoadAudioWithCallback()
    {
        // Start loading the AudioClip
        musicPreview.clip.LoadAudioData();

        // Wait until the AudioClip is fully loaded
        while (musicPreview.clip.loadState != AudioDataLoadState.Loaded)
        {
            yield return null;
        }

        // Code to execute when the AudioClip is ready
        musicPreview.Play();
    }

    /// <summary>
    /// The cover comes from songName, but the title and artist come from songData, which
    /// LoadSongData sets.
    /// </summary>
    public void SetSongData(string songName)
    {
        coverImage.sprite = CheckResource(songName, "_cover");

        if (StateDataController.songs != null)
        {

            songNameText.text = songData.name;
            songArtistText.text = songData.artist;
        }

    }
    /// <summary>
    /// Returns null when the song is not in songCodeNameToAssetBundle at all. The "Maps/default"
    /// fallback is only tried when the lookup succeeds but finds no sprite.
    /// </summary>
    Sprite CheckResource(string songName, string resource)
    {
        Sprite foundCover = null;


        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName) && StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out var assetBundle))
        {
            foundCover = !(assetBundle == null) ? assetBundle.LoadAsset<Sprite>($"{songName}" + resource) : StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songName], songName + resource);


            if (foundCover == null)
            {
                foundCover = Resources.Load<Sprite>("Maps/default/default" + resource);
            }
        }

        return foundCover;
    }
    async UniTaskVoid LoadVideoGameplay()
    {

        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(selectedSongCodeName) && StateDataController.songCodeNameToAssetBundle.TryGetValue(selectedSongCodeName, out var assetBundle))
        {
            // Zip songs play from a URL produced by GetVideoFromZip; bundle songs load a VideoClip
            // asynchronously.
            if (assetBundle == null)
            {
                videoPlayer.GetComponent<VideoPlayer>().source = VideoSource.Url;
                videoPlayer.GetComponent<VideoPlayer>().url = await StateDataController.GetVideoFromZip(StateDataController.songCodeNameToZipPath[selectedSongCodeName], selectedSongCodeName + "_video");
            }
            else
            {
                videoPlayer.source = VideoSource.VideoClip;
                videoPlayer.clip = await assetBundle.LoadAssetAsync<VideoClip>(selectedSongCodeName + "_video") as VideoClip;
            }

        }
        // Prepare is started without awaiting; LoadSongData's WaitUntil on isPrepared is what
        // waits for it.
        if (!videoPlayer.isPrepared)
        {
            Debug.Log("Preparing video");
            videoPlayer.Prepare();
        }
        else
        {
            Debug.Log("Video is already prepared");
        }

        AudioClip myClip = await StateDataController.FindSongAudioFile(selectedSongCodeName, $"{selectedSongCodeName}", "_music");


        //check if audio clip exists, if not, load the default audio clip from resources

        if (myClip != null)
        {
            musicPlayer.clip = myClip;
            // LoadAudioData is requested here, and the 1 s delay follows. LoadSongData's wait on
            // loadState decides when loading is done.
            await UniTask.Create(async () =>
            {


                musicPlayer.clip.LoadAudioData();

            });
            await UniTask.Delay(System.TimeSpan.FromSeconds(1));
        }
        else
        {
            Debug.LogWarning("Music file not found");
            // Without this default clip, LoadSongData's wait for a non-null clip would never be
            // satisfied.
            musicPlayer.clip = Resources.Load<AudioClip>("Maps/default/default_music");
        }
    }


    /// <summary>
    /// nextTimeAction grows by one period per toggle. After a long frame or a shorter new period,
    /// it fires once per frame until it catches up with the clock.
    /// </summary>
    void Update()
    {
        time = Time.timeSinceLevelLoad;
        if (time > nextTimeAction)
        {
            nextTimeAction += period;
            isHighBeat = !isHighBeat;
            if (isHighBeat)
                onHighBeat?.Invoke();
            else
                onLowBeat?.Invoke();
        }

    }
    /// <summary>
    /// The song code is written to shared state first, so it is already set when PrepareMap runs.
    /// </summary>
    void OnVideoPrepared()
    {

        StateDataController.songNameCode = selectedSongCodeName;
        GameController.GetComponent<GameController>().PrepareMap();

    }
    /// <summary>
    /// Handler for onMapPrepared. It shows the dance button locally and on devices, and in
    /// NonStopShuffle it starts the countdown.
    /// </summary>
    void MapPrepared()
    {
        buttonDance.gameObject.SetActive(true);
        if (StateDataController.selectedActivity == EnumIds.Activity.NonStopShuffle)
        {
            StartCoroutine(RunTimer());
        }
        MenuEvents.current.DoSendMessage("enableButtonDance");
    }
    /// <summary>
    /// Counts down one second per step, updating the text and playing the tick sound on
    /// textStartTimer's AudioSource, then starts the song. For example, a start of 3 shows 3s, 2s,
    /// 1s and then "Starting...".
    /// </summary>
    IEnumerator RunTimer()
    {
        int timeStart = StateDataController.songs[selectedSongCodeName].players.Remap(1, 6, 9, 31);

        for (int i = timeStart; i > 0; i--)
        {
            if (textStartTimer != null)
            {
                textStartTimer.text = "Start in " + i.ToString() + "s";
                textStartTimer.gameObject.GetComponent<AudioSource>().Play();
            }
            yield return new WaitForSeconds(1); // Wait for 1 second
        }
        textStartTimer.text = "Starting...";

        LoadSongScene();
    }

    int coachJoyconId = 0;
    int coachCount = 0;
    private bool isPrepared;


    /// <summary>
    /// All joycons move one shared cursor, coachJoyconId. "a" starts the song at once and returns
    /// before any wrap or send.
    /// </summary>
    void JoyconButtonPressed(int joyconNumber, string buttonPressed)
    {
        if (buttonPressed == "right" || buttonPressed == "left" || buttonPressed == "a")
        {

            switch (buttonPressed)
            {
                case "right":
                    coachJoyconId++;
                    break;
                case "left":
                    coachJoyconId--;
                    break;
                case "a":
                    LoadSongScene();
                    return;
            }
            // Wraps both ways. With 3 coaches, right from 2 gives 3, which becomes 0; left from 0
            // gives -1, which becomes 2.
            if (coachJoyconId >= coachCount)
            {
                coachJoyconId = 0;
            }
            if (coachJoyconId < 0)
            {
                coachJoyconId = coachCount - 1;
            }
            Debug.Log("JOYCONNUMBERCOACH: " + coachJoyconId);
            // joyconNumber indexes joyconConnectedPlayers to find the player id the choice is
            // recorded for.
            MenuEvents.current.DoSelectCoachFromPlayer(coachJoyconId.ToString(), StateDataController.joyconConnectedPlayers[joyconNumber], "joycon");

        }
    }



}
