/*
 * Drives one song's preview card in the song menu. It fills in the title, artist, cover, color,
 * difficulty and star rating from the shared song data. It then loads a short audio clip and a
 * preview video and plays them together while the menu music is paused. Only one card is live at a
 * time, tracked by a static field, and enabling a card closes the previous one. Audio loading and
 * video preparation finish independently, so a flag records each side and whichever finishes
 * second starts playback. A broadcast close event or mouse-wheel scrolling stops the preview and
 * resumes the menu music.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using Lean.Localization;
using MongoDB.Bson;
using DG.Tweening;
using UnityEngine.Networking;
using UnityEngine.Video;
using Newtonsoft.Json;
using UnityEngine.EventSystems;

public class PreviewPlayerController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private string songCodeName;
    [SerializeField] private Image difficultyBar;
    [SerializeField] private Image coverImage;
    [SerializeField] private Image imageStars;
    [SerializeField] private Image innactiveBackground;
    [SerializeField] private Image imageColorLight;
    [SerializeField] int coverId;

    [SerializeField] private TextMeshProUGUI songTitle;
    [SerializeField] private TextMeshProUGUI songArtist;
    [SerializeField] private TextMeshProUGUI difficulty;
    [SerializeField] private UIGradient outline;

    [SerializeField] private VideoPlayer videoPreviewSource;
    [SerializeField] private AudioSource musicPreviewSource;
    [SerializeField] private AudioSource musicMenu;
    [SerializeField] private BeatSenderComponent beatSender;

    [SerializeField] private AudioClip soundSelect;
    [SerializeField] private AudioClip soundHover;
    [SerializeField] private AudioSource soundEffectsSource;


    [SerializeField] private GameObject parentMenu;
    [SerializeField] private CanvasGroup videoImage;
    /// <summary>
    /// Set by the audio loader and by the video prepare callback. Both are cleared in OnEnable so a
    /// reopened card waits for fresh loads.
    /// </summary>
    private bool audioPrepared = false;
    private bool videoPrepared = false;
    /// <summary>
    /// Set while resolving the video. When it is false, ChangeVideo marks the video side ready
    /// itself so the audio can play alone.
    /// </summary>
    public bool hasVideoPreview = false;
    public bool existsSongs = false;

    [Header("Localization")]
    [SerializeField] private LeanToken tokenSkill = null;
    int stars = 0;

    int coachCount = 0;

    /// <summary>
    /// The one card currently enabled, used to close the previous card when another one opens.
    /// </summary>
    static PreviewPlayerController activeInstance;

    #region Settings

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OpenCoachSongMenu);
        transform.DOScale(0.6f, 0);
        innactiveBackground.DOFade(0, 0);


    }

    public void ClosePreview()
    {
        StopPreview();
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        if (activeInstance != null && activeInstance != this)
        {
            activeInstance.ClosePreview();
        }

        activeInstance = this;

        // Cleared before any load starts, so a flag left over from a previous song cannot trigger
        // playback early.
        audioPrepared = false;
        videoPrepared = false;
        // Pops in from 40% scale to full size over 0.25s, and only after that grows the height
        // from 275 to about 455 units.
        transform.localScale = new Vector2(0.4f, 0.4f);
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 275f);
        Vector2 targetSize = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 455.4997f);
        transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            GetComponent<RectTransform>().DOSizeDelta(targetSize, 0.3f).SetEase(Ease.OutBack);
        });
        innactiveBackground.DOFade(0, 0);


        // Subscribed here and removed in OnDisable, so only enabled cards react to the shared
        // close event.
        MenuEvents.current.OnClosePreview += ClosePreview;
        MenuEvents.current.DoPreviewPlaying();

        musicPreviewSource.volume = 1.0f;
        // The video image stays invisible until PlayPreview fades it in, which hides any frame
        // shown before loading finishes.
        videoImage.alpha = 0;

    }

    #endregion


    #region Hover Events
    /// <summary>
    /// Hovering fades the dimming overlay away, announces the hovered song and plays the hover
    /// sound. OnPointerExit fades the overlay back in.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {

        innactiveBackground.DOFade(0, 0.15f).SetEase(Ease.OutBack);
        MenuEvents.current.CoverHover(songCodeName);
        soundEffectsSource.clip = soundHover;
        soundEffectsSource.Play();


    }

    public void OnPointerExit(PointerEventData eventData)
    {
        innactiveBackground.DOFade(1, 0.15f).SetEase(Ease.OutBack);

    }

    /// <summary>
    /// Pressing shrinks the card to 95%, and OnPointerUp restores it to full size.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        transform.DOScale(new Vector2(0.95f, 0.95f), 0.3f).SetEase(Ease.OutBack);
        soundEffectsSource.clip = soundSelect;
        soundEffectsSource.Play();


    }

    public void OnPointerUp(PointerEventData eventData)
    {
        transform.DOScale(new Vector2(1f, 1f), 0.3f).SetEase(Ease.OutBack);


    }

    #endregion

    private void OpenCoachSongMenu()
    {
        // The return menu and the normal activity are stored before the song request is raised, so
        // both are already set when the event fires.
        StateDataController.lastMenu = parentMenu;
        StateDataController.selectedActivity = EnumIds.Activity.Normal;
        MenuEvents.current.DoSetSongToPlay(songCodeName);
    }

    // The preview only plays once both the video and the audio have been prepared.
    private void TryPlayPreview(VideoPlayer source)
    {
        // Unsubscribing right away means each Prepare starts playback at most once.
        videoPrepared = true;
        source.prepareCompleted -= TryPlayPreview;

        if (audioPrepared)
        {
            PlayPreview();
        }
    }

    /// <summary>
    /// Audio-side counterpart of TryPlayPreview. It is called once the clip has loaded and plays
    /// only if the video side is already ready.
    /// </summary>
    private void PlayMusic()
    {
        if (videoPrepared)
        {
            PlayPreview();
        }
    }

    private void PlayPreview()
    {
        // The menu music is paused rather than stopped, so StopPreview can resume it from the same
        // point.
        musicMenu.Pause();
        musicPreviewSource.Play();
        videoPreviewSource.Play();
        videoImage.DOFade(1, 0.15f);
    }

    public void StopPreview()
    {
        musicMenu.UnPause();
        videoPreviewSource.Pause();
        musicPreviewSource.Pause();
        Debug.Log("preview stopped");
    }

    public void SetSongInfo(string songCodeName)
    {
        // Set first because FindAssetsInBundle, SetStars and ChangeVideo all read the songCodeName
        // field.
        this.songCodeName = songCodeName;
        StateDataController.songs.TryGetValue(songCodeName, out Song song);
        // Publishes this card's audio source through the shared state.
        StateDataController.currentMusicPreview = musicPreviewSource;
        FindAssetsInBundle(songCodeName);
        songTitle.text = song.name;
        songArtist.text = song.artist;
        SetSongColor(song.color);
        SetCoverDifficulty(song.difficulty);
        SetCoachesCount(song.players);
        SetDifficulty(song.difficulty);
        SetStars();
        if (beatSender != null)
        {
            beatSender.SetBpm(song.bpm);
        }

        Debug.Log("Loading VideoPreview: " + songCodeName);
        // Not awaited: loading continues after this method returns, and playback is started from
        // the readiness callbacks.
        ChangeVideo(songCodeName).Forget();
    }

    public void SetSongColor(string color)
    {
        // Colors are stored without the leading hash, so "FF8800" is parsed as "#FF8800". A value
        // that fails to parse leaves the light and the outline gray.
        Color newColor = Color.gray;
        if (ColorUtility.TryParseHtmlString("#" + color, out Color parsedColor))
        {
            newColor = parsedColor;
        }

        imageColorLight.DOColor(newColor, 0.3f);
        this.outline.m_color1 = newColor;
        this.outline.m_color2 = newColor;
        
    }



    private void OnDisable()
    {
        innactiveBackground.DOFade(0, 0);
        MenuEvents.current.OnClosePreview -= ClosePreview;
        MenuEvents.current.DoPreviewStopPlaying();

        // Clears the slot only if it still points to this card, so a newer card stays registered.
        if (activeInstance == this)
        {
            activeInstance = null;
        }
    }

    #region Video Settings


    /// <summary>
    /// Picks the preview source for a song. A song mapped to a null bundle has its video read from
    /// its zip and played by URL. Any other song loads a VideoClip from its asset bundle. A song
    /// absent from the bundle map gets no new source and leaves hasVideoPreview as it was.
    /// </summary>
    private async UniTaskVoid ChangeVideo(string songName)
    {

        videoPreviewSource.Stop();
        musicPreviewSource.Stop();

        videoPreviewSource.targetTexture.Release();

        musicPreviewSource.clip = await StateDataController.FindSongAudioFile(songCodeName, songName, "_musicpreview");
        // Audio loading runs as a coroutine alongside the rest of this method.
        StartCoroutine(LoadAudioWithCallback());
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName))
        {
            if (StateDataController.songCodeNameToAssetBundle[songName] == null)
            {
                videoPreviewSource.source = VideoSource.Url;
                videoPreviewSource.url = await CheckPathVideo(songName, "_videopreview");
            }
            else
            {
                videoPreviewSource.source = VideoSource.VideoClip;
                videoPreviewSource.clip = await CheckResourceVideo(songName, "_videopreview");
            }
        }
        videoPreviewSource.Prepare();
        // Removing the handler before adding it keeps a single subscription when the card is
        // reused for another song.
        videoPreviewSource.prepareCompleted -= TryPlayPreview;
        videoPreviewSource.prepareCompleted += TryPlayPreview;
        // Without a preview video, the video side is marked ready directly so the audio alone can
        // start.
        if (!hasVideoPreview)
        {
            TryPlayPreview(videoPreviewSource);
        }

    }
    /// <summary>
    /// Polls once per frame until the clip's data is loaded, then marks the audio side ready. If
    /// the clip is null or loading fails, the coroutine exits without setting the flag, so the
    /// preview never starts.
    /// </summary>
    private IEnumerator LoadAudioWithCallback()
    {
        // Cargar el audio de manera asíncrona
        if (musicPreviewSource.clip == null) yield break;
        musicPreviewSource.clip.LoadAudioData();
        // Esperar hasta que el audio esté completamente cargado
        while (musicPreviewSource.clip.loadState != AudioDataLoadState.Loaded)
        {
            if (musicPreviewSource.clip.loadState == AudioDataLoadState.Failed) yield break;
            yield return null;
        }
        audioPrepared = true;
        PlayMusic();
    }
    /// <summary>
    /// Loads the named clip from the song's asset bundle and records whether one was found. For
    /// example, song code "abc" loads "abc_videopreview".
    /// </summary>
    private async UniTask<VideoClip> CheckResourceVideo(string songName, string resourceTypeName)
    {
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName))
            {var videoClip = await StateDataController.songCodeNameToAssetBundle[songName].LoadAssetAsync<VideoClip>(songName + resourceTypeName);
            if (videoClip != null)
            {
                hasVideoPreview = true;
                return videoClip as VideoClip;
            }
            else
            {
                hasVideoPreview = false;
                return null;
            }}
        else
        {
            return null;
        }

    }

    /// <summary>
    /// Extracts the video from the song's zip. An empty path means none was found, and null is then
    /// returned as the URL.
    /// </summary>
    private async UniTask<string> CheckPathVideo(string songName, string resourceTypeName)
    {


        string path = await StateDataController.GetVideoFromZip(StateDataController.songCodeNameToZipPath[songCodeName], songName + resourceTypeName);
        if (path != "")
        {
            hasVideoPreview = true;
            return path;
        }
        else
        {
            hasVideoPreview = false;
            return null;
        }

    }

    #endregion



    #region Methods

    /// <summary>
    /// Loads the cover from the zip when the song's bundle entry is null, and from the bundle
    /// otherwise. If neither yields a sprite, the default cover is used. Songs not in the bundle
    /// map keep their current cover.
    /// </summary>
    private void FindAssetsInBundle(string songName)
    {

        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName) && StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out AssetBundle bundle))
        {
            bundle = StateDataController.songCodeNameToAssetBundle[songCodeName];

            Sprite sprite;
            sprite = bundle == null ? StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], songName + "_cover") : bundle.LoadAsset<Sprite>(songName + "_cover");
            if (sprite != null)
            {
                coverImage.sprite = sprite;
            }
            else
            {
                coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
            }


        }

    }

    public void SetCodeNameSong(string name)
    {
        this.songCodeName = name;
    }

    public string GetSongCodeName()
    {
        return this.songCodeName;
    }

    /// <summary>
    /// Fills the bar in sevenths: difficulty 0 fills 1/7, difficulty 3 fills 4/7 (about 0.57), and
    /// difficulty 6 fills it completely.
    /// </summary>
    public void SetCoverDifficulty(int difficulty)
    {
        float floatValue = difficulty;
        float percentage = (1.0f / 7f) * (floatValue + 1);

        difficultyBar.fillAmount = percentage;
    }

    public void SetCoachesCount(int coaches)
    {
        coachCount = coaches;
    }


    public void SetStars()
    {
        // The star count is read only when at least one profile exists; otherwise stars keeps its
        // current value.
        if (DataPersistanceManager.instance.GetAllProfilesGameData().Count > 0)
        {


            DataPersistanceManager.instance.GetCurrentGameData().justdance_songStars.TryGetValue(songCodeName, out stars);

        }
        // A count of 3 loads "stars_03". If no sprite matches, the zero-star sprite is used
        // instead.
        Sprite starUI = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_0" + stars.ToString());


        if (starUI != null)
        {
            imageStars.sprite = starUI;
        }
        else
        {
            imageStars.sprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_00");
        }

    }


    void Update()
    {

        // Wheel movement in either direction closes the preview, using the same steps as
        // ClosePreview.
        if (Input.mouseScrollDelta.y > 0f || Input.mouseScrollDelta.y < 0f)
        {
            StopPreview();
            gameObject.SetActive(false);
        }

    }
    #endregion

    #region Difficulty

    public void SetDifficulty(int difficulty)
    {

        float floatValue = difficulty;
        float percentage = (1.0f / 7f) * (floatValue + 1);

        difficultyBar.fillAmount = percentage;

        // Besides setting the bar, this looks up the "difficulty-N" translation (for example
        // "difficulty-2") and puts it into the skill token. The translations are then refreshed so
        // the label updates.
        string difficult = "difficulty-" + difficulty;

        tokenSkill.SetValue(LeanLocalization.GetTranslationText(difficult));
        LeanLocalization.UpdateTranslations();
    }

    #endregion


}
