/*
 * Drives the song detail screen. SetSongInfo takes a song code name and fills the screen from
 * StateDataController data, local save data and three asynchronous GameDataManager requests, then
 * starts the preview. The preview uses a handshake between three flags. ChangeVideo loads the
 * audio and the video, LoadAudioWithCallback sets audioPrepared once the clip is loaded, and
 * TryPlayPreview sets videoPrepared when the player has prepared; whichever finishes last calls
 * PlayPreview. Leaving the screen through OpenMenu or the dance and challenge buttons hides this
 * object and passes songCodeName on, while favorite toggles reach the save data through SaveData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;
using System.Collections;
using DG.Tweening;
using Newtonsoft.Json;
using Cysharp.Threading.Tasks;
using Lean.Localization;
using Newtonsoft.Json.Linq;

public class MenuSongInfo : MonoBehaviour, IDataPersistance
{
    /// <summary>
    /// Set in Awake, so it refers to whichever instance awoke most recently.
    /// </summary>
    public static MenuSongInfo current;
    /// <summary>
    /// Key of the song being shown; the song, bundle, zip and score lookups in this class use it,
    /// and SaveData writes it into the favorites list.
    /// </summary>
    [SerializeField] private string songCodeName;
    [Header("Images")]
    [SerializeField] private Image difficultyBar;
    [SerializeField] private Image blurImage;
    [SerializeField] private Image coverImage;
    [SerializeField] private Image songTitle;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Image backgroundImageBack;
    [SerializeField] private Image backgroundCoaches;
    [SerializeField] private Image imageSpecialStar;
    [SerializeField] private Image imageBannerGradientSpecialStar;
    [SerializeField] private Image imageScoreGradient;
    [SerializeField] private Image imageScoreOutline;
    [SerializeField] private Image imageAvatar;
    [Header("Colors")]
    [SerializeField] private Color colorNormal = new Color(0.2f, 0.345f, 0.773f);
    [SerializeField] private Color colorSuperstar = new Color(0, 0.824f, 1);
    [SerializeField] private Color colorMegastar = new Color(1, 0, 0.945f);
    [SerializeField] private Color colorUltrastar = new Color(0, 1, 0.659f);
    [Header("Sprites")]
    [SerializeField] Sprite labelSuperstar;
    [SerializeField] Sprite labelMegastar;
    [SerializeField] Sprite labelUltrastar;
    [Header("Materials")]
    [SerializeField] private ParticleSystem particlesLight;
    [Header("Texts")]
    [SerializeField] private TextMeshProUGUI textScore;
    [SerializeField] private TextMeshProUGUI textPlayerName;
    [SerializeField] private TextMeshProUGUI textPlayerTitle;
    [SerializeField] private TextMeshProUGUI textGame;
    [SerializeField] private TextMeshProUGUI textCountPlayedTimes;
    [SerializeField] private TextMeshProUGUI textCountTotalStars;
    [Header("Feeback Performance")]
    [SerializeField] private TextMeshProUGUI[] feedbackPerformance = new TextMeshProUGUI[6];
    [SerializeField] private RectTransform[] feedbackPerformanceTransform = new RectTransform[6];
    [Header("Localization")]
    [SerializeField] private LeanToken tokenSkill;
    [Header("Players")]
    [SerializeField] private VideoPlayer videoPreviewSource;
    [SerializeField] private AudioSource musicPreviewSource;
    [SerializeField] private AudioSource musicMenu;
    [Header("Buttons")]
    [SerializeField] private Button buttonDance;
    [SerializeField] private Button buttonAddFavorites;
    [SerializeField] private Button buttonRemoveFavorites;
    [Header("GameObjects")]
    [SerializeField] private GameObject coachSelectionMenu;
    [SerializeField] private GameObject challengeFTTMenu;
    [SerializeField] private GameObject goldMovePrefab;
    [SerializeField] private GameObject goldMovesHolder;
    [SerializeField] private GameObject finishMoveObject;
    [SerializeField] private GameObject buttonTagPrefab;
    [SerializeField] private GameObject scoresPanel;
    [SerializeField] private GameObject textNoScores;
    [SerializeField] private GameObject panelPlayerOfTheWeek;
    [SerializeField] private GameObject topPlayerPrefab;
    [SerializeField] private GameObject topPlayerHolder;
    [SerializeField] private GameObject worldLeaderBoard;
    [SerializeField] private GameObject buttonChallenge;
    [SerializeField] private GameObject textTop1;

    [Header("Tags Holder")]
    [SerializeField] private GameObject artistTagsHolder;
    [SerializeField] private GameObject madeByTagsHolder;
    [SerializeField] private GameObject performanceTagsHolder;
    [SerializeField] private GameObject choreoTagsHolder;
    [SerializeField] private GameObject pictosTagsHolder;
    [SerializeField] private GameObject assetsTagsHolder;
    [SerializeField] private GameObject editingTagsHolder;
    [SerializeField] private GameObject allTagsHolder;
    [Header("Slider")]
    [SerializeField] private Scrollbar scrollbar;
    public bool hasVideoPreview;
    /// <summary>
    /// Pending favorites change, either "add", "remove" or empty; set by the favorite buttons just
    /// before saving and cleared by SaveData once applied.
    /// </summary>
    string saveOperation = "";
    public bool existsSongs;
    /// <summary>
    /// Together with videoPrepared and previewPlaying these flags let the audio and video loads
    /// finish in either order, yet start the preview only once both are ready.
    /// </summary>
    private bool audioPrepared = false;
    private bool videoPrepared = false;
    private bool previewPlaying = false;
    [SerializeField] private CanvasGroup videoImage;
    int stars;
    int coachCount;

    private void Awake()
    {
        current = this;
    }
    void Start()
    {
        // Subscribed once for the object's lifetime, so this handler runs on every completed
        // Prepare, in addition to the TryPlayPreview handler that ChangeVideo adds for each song.
        videoPreviewSource.prepareCompleted += PlayPreview;
        buttonDance.onClick.AddListener(OpenCoachSongMenu);
        buttonChallenge.GetComponent<Button>().onClick.AddListener(OpenChallengeForTheTopMenu);

        buttonAddFavorites.onClick.AddListener(AddToFavorites);
        buttonRemoveFavorites.onClick.AddListener(RemoveFromFavorites);

        panelPlayerOfTheWeek.SetActive(false);
    }

    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so the handler is attached only while the
        // screen is active and repeated enabling does not stack duplicates.
        MenuEvents.current.onSidebarButtonClick += OpenMenu;
        scrollbar.value = 1;

        MenuEvents.current.DoEnableSidebar("compact");
        musicPreviewSource.DOFade(1, 0.2f);
        coachSelectionMenu.SetActive(false);

        // When coming back from the coach or challenge menu the music preview may still be
        // playing, so the video is seeked to the audio's time to keep the two in step.
        if (musicPreviewSource.isPlaying)
        {
            videoPreviewSource.time = musicPreviewSource.time;
            videoPreviewSource.Play();
        }
	}
    void OpenCoachSongMenu()
    {
        // The game mode is set before the coach menu is activated and loaded; deactivating this
        // object afterwards runs OnDisable, which detaches the sidebar handler.
        StateDataController.selectedGamemode = EnumIds.Gamemode.JustDance;
        coachSelectionMenu.SetActive(true);
        coachSelectionMenu.GetComponent<CoachSelectionController>().LoadSongData(songCodeName);
        this.gameObject.SetActive(false);
    }
    void OpenChallengeForTheTopMenu()
    {
        challengeFTTMenu.SetActive(true);
        // The challenge menu is activated before SetSongInfo is called on it, and this screen is
        // then hidden the same way as for the dance button.
        challengeFTTMenu.GetComponent<MenuModeChallengeForTheTop>().SetSongInfo(songCodeName);
        this.gameObject.SetActive(false);
    }
    /// <summary>
    /// Runs on every prepareCompleted event: pauses the menu music, starts the video, and resumes
    /// or starts the music preview.
    /// </summary>
    void PlayPreview(VideoPlayer source)
    {
        musicMenu.Pause();

        videoPreviewSource.Play();
        if (musicPreviewSource.isPlaying)
        {
            musicPreviewSource.UnPause();
        }
        else
        {
            musicPreviewSource.Play();
        }
    }
    /// <summary>
    /// Entry point for showing a song. ChangeVideo is started without awaiting and runs
    /// synchronously up to its first await before the flags below are reset. The rest of the screen
    /// is filled synchronously, except for the three server requests, whose callbacks update their
    /// widgets later.
    /// </summary>
    public void SetSongInfo(string songCodeName)
    {
        ChangeVideo(songCodeName).Forget();
        // Reset after ChangeVideo has been started, so that its later TryPlayPreview call sees an
        // unplayed state.
        previewPlaying = false;
        videoPrepared = false;
        musicMenu.Pause();

        scrollbar.value = 1;

        this.songCodeName = songCodeName;
        Song song = StateDataController.songs[songCodeName];
        SetSongColor(song.color);
        SetCoverDifficulty(song.difficulty);
        SetPlayerData(songCodeName);
        SetTags(songCodeName);

        FindAssetsInBundle(songCodeName);

        // Each request updates only its own widgets, so their replies may arrive in any order.
        TryGetHighScore(songCodeName);
        TryGetTopGlobalScores(songCodeName);
        TryGetSongStats(songCodeName);

		// The add and remove buttons are mutually exclusive; the visible one reflects whether the
		// song is already in the saved favorites.
		if (StateDataController.currentGameData.favoriteSongs.Contains(songCodeName))
		{	
            buttonAddFavorites.gameObject.SetActive(false);
            buttonRemoveFavorites.gameObject.SetActive(true);
        }
        else
        {
            buttonAddFavorites.gameObject.SetActive(true);
			buttonRemoveFavorites.gameObject.SetActive(false);
		}
    }
    /// <summary>
    /// Reads only the first entry returned. When shareScores is on, it stores a value in
    /// StateDataController.scoreObjective: the top score if there is one, 0 if the list is empty,
    /// and 99999 if the request fails. The trailing argument is 1 here and 6 in
    /// TryGetTopGlobalScores.
    /// </summary>
    private void TryGetHighScore(string songCodeName)
    {
        GameDataManager.instance.GetHighscores(songCodeName,
        entries =>
        {
            if (entries.Count > 0)
            {
                panelPlayerOfTheWeek.SetActive(true);
                panelPlayerOfTheWeek.GetComponent<PanelDancerOfTheWeek>().SetScoreData(entries[0].username, entries[0].score, entries[0].stars.ToString());

                if (DBManager.shareScores)
                    StateDataController.scoreObjective = entries[0].score;
            }
            else
            {
				if (DBManager.shareScores)
					StateDataController.scoreObjective = 0;

				panelPlayerOfTheWeek.SetActive(false);
                Debug.Log("No score, your score will be saved");
            }
        },
        error =>
        {
			if (DBManager.shareScores)
				StateDataController.scoreObjective = 99999;

			panelPlayerOfTheWeek.SetActive(false);
            Debug.Log(error);
        },
        1);
    }
    /// <summary>
    /// Fills the played-times and total-stars counters from the server; on error both are blanked
    /// so the previous song's numbers do not remain.
    /// </summary>
    private void TryGetSongStats(string songCodeName)
    {
        GameDataManager.instance.GetSongStats(songCodeName, stats =>
        {
            textCountPlayedTimes.text = stats.playedtimes.ToString();
            textCountTotalStars.text = stats.totalstars.ToString();
        },
        error =>
        {
            textCountPlayedTimes.text = "";
            textCountTotalStars.text = "";
            Debug.Log(error);
        });
    }
    private void TryGetTopGlobalScores(string songCodeName)
    {
        //destroy all instances of top players
        for (int i = 0; i < topPlayerHolder.transform.childCount; i++)
        {
            Destroy(topPlayerHolder.transform.GetChild(i).gameObject);
        }

        GameDataManager.instance.GetHighscores(songCodeName,
        entries =>
        {
            int myScore = 0;
            bool isPlayerOnWorldLeaderboard = false;
            int rank = 0;
            bool hasScores = entries.Count > 0;
            int previousScore = 0;
            foreach (var entry in entries)
            {
                string playerName = entry.username;
                int playerScore = entry.score;

                GameObject topPlayerPrefabInstance = Instantiate(topPlayerPrefab, topPlayerHolder.transform);

                // Dense ranking: the rank only advances when the score differs from the previous
                // entry, so scores 900, 900 and 750 get ranks 1, 1 and 2. Because previousScore
                // starts at 0, a first entry scoring 0 keeps rank 0.
                if (previousScore != playerScore)
                    rank++;

                topPlayerPrefabInstance.GetComponent<MenuTopPlayer>().SetScoreData(playerName, playerScore, rank.ToString());

                previousScore = playerScore;

                // Matching is by exact username. If several entries matched, the last one's score
                // would be kept, and any matched entry at rank 1, a tie for first included, counts
                // as being on top.
                if (playerName == DBManager.username)
                {
                    myScore = playerScore;

                    if (rank == 1)
                        isPlayerOnWorldLeaderboard = true;
                }
            }
            // Rows were added during this callback, so the layouts are rebuilt now rather than at
            // the next layout pass.
            RefreshLayoutGroupsImmediateAndRecursive(worldLeaderBoard);

            if (DBManager.shareScores)
                StateDataController.myHighScore = myScore;

            // The challenge button appears only when scores exist and the player is not ranked
            // first; the top-1 label appears only when the player is ranked first.
            if (hasScores)
            {
                if (isPlayerOnWorldLeaderboard)
                {
                    buttonChallenge.SetActive(false);
                    textTop1.SetActive(true);
                }
                else
                {
                    buttonChallenge.SetActive(true);
                    textTop1.SetActive(false);
                }
            }
            else
            {
                buttonChallenge.SetActive(false);
                textTop1.SetActive(false);
            }
        },
        error =>
        {
            // On error no rows are added, and both the challenge button and the top-1 label are
            // hidden.
            Debug.LogException(new Exception(error));
            RefreshLayoutGroupsImmediateAndRecursive(worldLeaderBoard);

            buttonChallenge.SetActive(false);
            textTop1.SetActive(false);
        },
        6);
    }
    //do at the end of updating leaderboard
    public static void RefreshLayoutGroupsImmediateAndRecursive(GameObject root)
    {
        foreach (var layoutGroup in root.GetComponentsInChildren<LayoutGroup>(true))
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());

        LayoutRebuilder.ForceRebuildLayoutImmediate(root.GetComponent<LayoutGroup>().GetComponent<RectTransform>());
    }
    void OnDisable()
    {
        MenuEvents.current.onSidebarButtonClick -= OpenMenu;
        // Hidden on exit so the panel reappears only after the next TryGetHighScore reply that has
        // entries.
        panelPlayerOfTheWeek.SetActive(false);
	}

    /// <summary>
    /// Sidebar handler. "back" stops the preview and reactivates StateDataController.lastMenu;
    /// every id hides this screen and resumes the menu music. Unless the song list is flagged for
    /// reload, the mini preview for this song is shown again, except when going to search.
    /// </summary>
    void OpenMenu(string menuId)
    {
		if (menuId == "back")
        {
            musicPreviewSource.Stop();
			StateDataController.lastMenu.SetActive(true);
		}

        this.gameObject.SetActive(false);
        musicMenu.UnPause();
        if (!StateDataController.shouldReloadSongs)
        {
            if (menuId != "search")
                MenuEvents.current.DoShowPreview(songCodeName);
        }
	}
    /// <summary>
    /// Stops both players and releases the render texture, then awaits the audio clip and starts
    /// LoadAudioWithCallback before looking for the video. A null bundle entry means the song's
    /// files come from a zip, so the video plays by URL from a path; otherwise the video is loaded
    /// from the bundle as a VideoClip. A song with no entry leaves the player's source as it was.
    /// </summary>
    async UniTaskVoid ChangeVideo(string songName)
    {
        videoPreviewSource.Stop();
        musicPreviewSource.Stop();
        // Releasing the target texture drops the previous song's last frame before the new video
        // is prepared.
        videoPreviewSource.targetTexture.Release();

        //Find audio file
        musicPreviewSource.clip = await StateDataController.FindSongAudioFile(songName, songName, "_musicpreview");
        StartCoroutine(LoadAudioWithCallback());
        //Find video file

        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName))
        {
            //If coming from internal update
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
        // Subscribed after Prepare; TryPlayPreview removes itself on its first call, so one
        // handler is added per song change.
        videoPreviewSource.prepareCompleted += TryPlayPreview;
        // hasVideoPreview is set by CheckPathVideo or CheckResourceVideo during the awaits above.
        // When no video was found, the video side of the handshake is marked ready here so the
        // audio alone can still start the preview.
        if (!hasVideoPreview)
        {
            TryPlayPreview(videoPreviewSource);
        }
	}
    /// <summary>
    /// Asks StateDataController for a path to the named entry in the song's zip. An empty string
    /// means it was not found, in which case null is returned and hasVideoPreview is cleared.
    /// </summary>
    async UniTask<string> CheckPathVideo(string songName, string resourceTypeName)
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
    // Function to load the audio clip before playing
    System.Collections.IEnumerator LoadAudioWithCallback()
    {
        // The state is checked before the first yield, so a clip that already reports Loaded
        // finishes the coroutine in the same frame.
        musicPreviewSource.clip.LoadAudioData();
        while (musicPreviewSource.clip.loadState != AudioDataLoadState.Loaded)
        {
            yield return null;
        }
        // Audio clip has loaded, so call function to play audio
        audioPrepared = true;
        PlayMusic();
    }
    /// <summary>
    /// Audio side of the handshake: starts the preview only if the video has already finished
    /// preparing; otherwise TryPlayPreview starts it later.
    /// </summary>
    void PlayMusic()
    {
        if (videoPrepared)
        {
            PlayPreview();
        }
    }

    /// <summary>
    /// Video side of the handshake, also called directly by ChangeVideo when there is no video;
    /// previewPlaying prevents a second start if the audio side already called PlayPreview.
    /// </summary>
    private void TryPlayPreview(VideoPlayer source)
    {
		videoPrepared = true;

        //for reusability, it will handle singleton on prepareCompleted, need to unbind
        source.prepareCompleted -= TryPlayPreview;

        if (audioPrepared && !previewPlaying)
        {
            PlayPreview();
        }
    }

	/// <summary>
	/// Starts both sources and seeks them to StateDataController.currentMusicPreview's time, so
	/// audio and video start at the same position. It then closes the small preview and the search
	/// menu, pauses the menu music and fades the video image in.
	/// </summary>
	void PlayPreview()
    {
        musicPreviewSource.Play();
        videoPreviewSource.Play();

        videoPreviewSource.time = StateDataController.currentMusicPreview.time;
        musicPreviewSource.time = StateDataController.currentMusicPreview.time;

        Debug.Log("PREVIEW TIME: " + StateDataController.currentMusicPreview.time);

		MenuEvents.current.DoClosePreview();
        MenuEvents.current.DoCloseSeachMenu();
        musicMenu.Pause();
        videoImage.DOFade(1, 0.15f);
        previewPlaying = true;
    }

    /// <summary>
    /// Loads songName plus resourceTypeName as a VideoClip from the song's asset bundle and sets
    /// hasVideoPreview by whether that asset exists. The awaited request yields a plain Object,
    /// hence the cast.
    /// </summary>
    async UniTask<VideoClip> CheckResourceVideo(string songName, string resourceTypeName)
    {
        if (!StateDataController.songCodeNameToAssetBundle.ContainsKey(songName))
            return null;

        var videoClip = await StateDataController.songCodeNameToAssetBundle[songName].LoadAssetAsync<VideoClip>(songName + resourceTypeName);
        if (videoClip != null)
        {
            hasVideoPreview = true;
            return videoClip as VideoClip;
        }
        else
        {
            hasVideoPreview = false;
            return null;
        }
    }
    /// <summary>
    /// The player name comes from the save data. The title comes from a MenuUnlockable resource
    /// named after the saved alias and is blank when no such resource exists.
    /// </summary>
    void SetPlayerData(string songCodeName)
    {
        textPlayerName.text = StateDataController.currentGameData.playerName;
        MenuUnlockable alias = Resources.Load<MenuUnlockable>("GameData/Aliases/" + StateDataController.currentGameData.alias);
        string title = alias != null ? alias.title : "";
        textPlayerTitle.text = title;

        SetScore();        
        SetPerformanceInfo();
    }
    /// <summary>
    /// A missing score reads as 0 because TryGetValue sets the out value to its default. The score
    /// falls into one of four bands set by PlayerCardController's thresholds. Below superstar uses
    /// the normal color and hides the star label; each higher band swaps in its own label sprite
    /// and its color for the banner, gradient and outline.
    /// </summary>
    void SetScore()
    {
        int score = 0;
        StateDataController.currentGameData.justdance_songScores.TryGetValue(songCodeName, out score);
        textScore.text = score.ToString();
        if (score < PlayerCardController._superstarScore)
        {
            imageSpecialStar.gameObject.SetActive(false);
            imageBannerGradientSpecialStar.gameObject.SetActive(false);
            imageScoreGradient.color = colorNormal;
            imageScoreOutline.color = colorNormal;
        }
        else if (score >= PlayerCardController._superstarScore && score < PlayerCardController._megastarScore)
        {
            imageSpecialStar.gameObject.SetActive(true);
            imageSpecialStar.sprite = labelSuperstar;
            imageBannerGradientSpecialStar.gameObject.SetActive(true);
            imageBannerGradientSpecialStar.color = colorSuperstar;
            imageScoreGradient.color = colorSuperstar;
            imageScoreOutline.color = colorSuperstar;
        }
        else if (score >= PlayerCardController._megastarScore && score < PlayerCardController._ultrastarScore)
        {
            imageSpecialStar.gameObject.SetActive(true);
            imageSpecialStar.sprite = labelMegastar;
            imageBannerGradientSpecialStar.gameObject.SetActive(true);
            imageBannerGradientSpecialStar.color = colorMegastar;
            imageScoreGradient.color = colorMegastar;
            imageScoreOutline.color = colorMegastar;
        }
        else if (score >= PlayerCardController._ultrastarScore)
        {
            imageSpecialStar.gameObject.SetActive(true);
            imageSpecialStar.sprite = labelUltrastar;
            imageBannerGradientSpecialStar.gameObject.SetActive(true);
            imageBannerGradientSpecialStar.color = colorUltrastar;
            imageScoreGradient.color = colorUltrastar;
            imageScoreOutline.color = colorUltrastar;
        }
    }
    /// <summary>
    /// Performance is stored as a dot-separated string of counts, such as "4.10.2.0.1.3". Each
    /// value fills its matching text, and its bar is sized relative to the largest count. Gold
    /// moves and the finish move are rebuilt from their own saved entries. With no performance
    /// entry for the song, the scores panel is swapped for the no-scores text.
    /// </summary>
    void SetPerformanceInfo()
    {
        if (StateDataController.currentGameData.justdance_songPerformance.ContainsKey(songCodeName))
        {
            string[] performances = StateDataController.currentGameData.justdance_songPerformance[songCodeName].Split('.');
            int[] performanceInt = new int[performances.Length];
            for (int i = 0; i < performances.Length; i++)
            {
                feedbackPerformance[i].text = performances[i];
                performanceInt[i] = int.Parse(performances[i]);

                Debug.Log("FEEDBACK " + i + ": " + performanceInt[i]);
            }

            int maximumFeedback = 0;
            foreach (int feedback in performanceInt)
            {
                if (feedback > maximumFeedback)
                    maximumFeedback = feedback;
            }

            // Bars are scaled between a 35-unit minimum and the parent's width. For counts 10, 20
            // and 40 in a 300-wide parent, map gives 35 + 10·265/40 = 101.25, then 167.5 and 300;
            // bars with no value get the 35 minimum.
            float maximumSize = feedbackPerformanceTransform[0].parent.GetComponent<RectTransform>().rect.width;

            for (int i = 0; i < feedbackPerformanceTransform.Length; i++)
            {
                if (i < performanceInt.Count())
                    feedbackPerformanceTransform[i].sizeDelta = new Vector2(map(performanceInt[i], 0, maximumFeedback, 35, maximumSize), feedbackPerformanceTransform[i].sizeDelta.y);
                else
                    feedbackPerformanceTransform[i].sizeDelta = new Vector2(35, feedbackPerformanceTransform[i].sizeDelta.y);
            }

            // Old gold move icons are destroyed before the saved ones are recreated. One icon is
            // added per dot-separated value and lit when the value is "1", so "1.0.1" gives lit,
            // unlit, lit.
            for (int i = 0; i < goldMovesHolder.transform.childCount; i++)
            {
                Destroy(goldMovesHolder.transform.GetChild(i).gameObject);
            }

            if (StateDataController.currentGameData.justdance_goldPerformance.ContainsKey(songCodeName))
            {
                string[] goldMoves = StateDataController.currentGameData.justdance_goldPerformance[songCodeName].Split('.');
                for (int i = 0; i < goldMoves.Length; i++)
                {
                    if (goldMoves[i] != null)
                    {
                        GameObject goldMoveObject = Instantiate(goldMovePrefab, goldMovesHolder.transform);
                        bool goldMoveBool = goldMoves[i] == "1";
                        goldMoveObject.GetComponent<GoldMoveComponent>().SetGoldMove(goldMoveBool);
                    }
                }
            }

            // The finish move icon shows only when the saved value is exactly 1; any other value,
            // or no entry, hides it.
            if (StateDataController.currentGameData.justdance_finishPerformance.ContainsKey(songCodeName))
            {
                if (StateDataController.currentGameData.justdance_finishPerformance[songCodeName] == 1)
                    finishMoveObject.SetActive(true);
                else
                    finishMoveObject.SetActive(false);
            }
            else
            {
                finishMoveObject.SetActive(false);
            }

            scoresPanel.SetActive(true);
            textNoScores.SetActive(false);
        }
        else
        {
            scoresPanel.SetActive(false);
            textNoScores.SetActive(true);
        }
	}
    /// <summary>
    /// Linear remap of value from [inMin, inMax] to [outMin, outMax]; for example, map(5, 0, 10,
    /// 35, 135) = 35 + 5·100/10 = 85.
    /// </summary>
    float map(float value, float inMin, float inMax, float outMin, float outMax)
    {
        return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
    }

    /// <summary>
    /// Parses the song color as a hex string given without the leading '#', such as "FF8800"; an
    /// unparseable value falls back to red. Alpha is then forced to 0.64 before the color becomes
    /// the light particles' start color.
    /// </summary>
    public void SetSongColor(string color)
    {
        Color particleColor = Color.red;
        if (ColorUtility.TryParseHtmlString("#" + color, out Color parsed))
        {
            particleColor = parsed;
        }
        particleColor = new Color(particleColor.r, particleColor.g, particleColor.b, 0.64f);

        // ParticleSystem.main returns a module struct that writes through to the system, so
        // setting startColor on this local copy takes effect.
        var ps = particlesLight.main;
        ps.startColor = particleColor;
    }
    /// <summary>
    /// Fills the game label and rebuilds eight tag groups, each holding one ButtonTag per string; a
    /// null or empty tag array hides its whole group. A song missing from StateDataController.songs
    /// leaves the previous tags in place.
    /// </summary>
    void SetTags(string songName)
    {
        if (!StateDataController.songs.ContainsKey(songName))
            return;

        Song songData = StateDataController.songs[songName];

        if (songData.tagGame != null)
            textGame.text = songData.tagGame;
        else
            textGame.text = "";

        //INSTANCIATE TAGS
        //ARTIST
        if (songData.tagsArtist == null || songData.tagsArtist.Length == 0)
        {
            artistTagsHolder.SetActive(false);
        }
        else
        {
            artistTagsHolder.SetActive(true);
            for (int i = 0; i < artistTagsHolder.transform.childCount; i++)
            {
                Destroy(artistTagsHolder.transform.GetChild(i).gameObject);
            }

            foreach (string tag in songData.tagsArtist)
            {
                GameObject tagInstance = Instantiate(buttonTagPrefab, artistTagsHolder.transform);
                tagInstance.GetComponent<ButtonTag>().SetTagName(tag);
            }
        }

        //MADE BY
        if (songData.tagsMadeBy == null || songData.tagsMadeBy.Length == 0)
        {
            madeByTagsHolder.SetActive(false);
        }
        else
        {
            madeByTagsHolder.SetActive(true);
            // This clear loop and those for performance, choreo, pictos, assets and editing start
            // at 1, so each holder's first child is kept across refreshes. The artist and all-tags
            // holders start at 0 and clear every child.
            for (int i = 1; i < madeByTagsHolder.transform.childCount; i++)
            {
                Destroy(madeByTagsHolder.transform.GetChild(i).gameObject);
            }

            foreach (string tag in songData.tagsMadeBy)
            {
                GameObject tagInstance = Instantiate(buttonTagPrefab, madeByTagsHolder.transform);
                tagInstance.GetComponent<ButtonTag>().SetTagName(tag);
            }
        }

        //PERFORMANCE
        if (songData.tagsPerformance == null || songData.tagsPerformance.Length == 0)
        {
            performanceTagsHolder.SetActive(false);
        }
        else
        {
            performanceTagsHolder.SetActive(true);
            for (int i = 1; i < performanceTagsHolder.transform.childCount; i++)
            {
                Destroy(performanceTagsHolder.transform.GetChild(i).gameObject);
            }

            foreach (string tag in songData.tagsPerformance)
            {
                GameObject tagInstance = Instantiate(buttonTagPrefab, performanceTagsHolder.transform);
                tagInstance.GetComponent<ButtonTag>().SetTagName(tag);
            }
        }

        //CHOREO
        if (songData.tagsChoreo == null || songData.tagsChoreo.Length == 0)
        {
            choreoTagsHolder.SetActive(false);
        }
        else
        {
            choreoTagsHolder.SetActive(true);
            for (int i = 1; i < choreoTagsHolder.transform.childCount; i++)
            {
                Destroy(choreoTagsHolder.transform.GetChild(i).gameObject);
            }

            foreach (string tag in songData.tagsChoreo)
            {
                GameObject tagInstance = Instantiate(buttonTagPrefab, choreoTagsHolder.transform);
                tagInstance.GetComponent<ButtonTag>().SetTagName(tag);
            }
        }

        //PICTOS
        if (songData.tagsPictos == null || songData.tagsPictos.Length == 0)
        {
            pictosTagsHolder.SetActive(false);
        }
        else
        {
            pictosTagsHolder.SetActive(true);
            for (int i = 1; i < pictosTagsHolder.transform.childCount; i++)
            {
                Destroy(pictosTagsHolder.transform.GetChild(i).gameObject);
            }

            foreach (string tag in songData.tagsPictos)
            {
                GameObject tagInstance = Instantiate(buttonTagPrefab, pictosTagsHolder.transform);
                tagInstance.GetComponent<ButtonTag>().SetTagName(tag);
            }
        }

        //ASSETS
        if (songData.tagsAssets == null || songData.tagsAssets.Length == 0)
        {
            assetsTagsHolder.SetActive(false);
        }
        else
        {
            assetsTagsHolder.SetActive(true);
            for (int i = 1; i < assetsTagsHolder.transform.childCount; i++)
            {
                Destroy(assetsTagsHolder.transform.GetChild(i).gameObject);
            }

            foreach (string tag in songData.tagsAssets)
            {
                GameObject tagInstance = Instantiate(buttonTagPrefab, assetsTagsHolder.transform);
                tagInstance.GetComponent<ButtonTag>().SetTagName(tag);
            }
        }

        //EDITING
        if (songData.tagsEditing == null || songData.tagsEditing.Length == 0)
        {
            editingTagsHolder.SetActive(false);
        }
        else
        {
            editingTagsHolder.SetActive(true);
            for (int i = 1; i < editingTagsHolder.transform.childCount; i++)
            {
                Destroy(editingTagsHolder.transform.GetChild(i).gameObject);
            }

            foreach (string tag in songData.tagsEditing)
            {
                GameObject tagInstance = Instantiate(buttonTagPrefab, editingTagsHolder.transform);
                tagInstance.GetComponent<ButtonTag>().SetTagName(tag);
            }
        }

        //ALL
        if (songData.tagsOther == null || songData.tagsOther.Length == 0)
        {
            allTagsHolder.SetActive(false);
        }
        else
        {
            allTagsHolder.SetActive(true);
            for (int i = 0; i < allTagsHolder.transform.childCount; i++)
            {
                Destroy(allTagsHolder.transform.GetChild(i).gameObject);
            }

            foreach (string tag in songData.tagsOther)
            {
                GameObject tagInstance = Instantiate(buttonTagPrefab, allTagsHolder.transform);
                tagInstance.GetComponent<ButtonTag>().SetTagName(tag);
            }
        }
    }

    /// <summary>
    /// Loads the background and title sprites from the song's asset bundle, or from its zip when
    /// the bundle entry is null, and falls back to the default resources when a sprite is missing.
    /// One background sprite goes to all three background images. A song with no entry only gets
    /// the default blur image, and the avatar is always reloaded from the saved avatar name with a
    /// default fallback.
    /// </summary>
    private void FindAssetsInBundle(string songName)
    {
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName))
        {
			if (StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out AssetBundle bundle))
			{
				Sprite backgroundSprite = bundle != null ? bundle.LoadAsset<Sprite>(songName + "_background") : StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], songCodeName + "_background");
	            if (backgroundSprite != null)
	            {
	                backgroundImage.sprite = backgroundSprite;
	                backgroundImageBack.sprite = backgroundSprite;
	                backgroundCoaches.sprite = backgroundSprite;
	            }
	            else
	            {
	                backgroundImage.sprite = Resources.Load<Sprite>("Maps/default/default_background");
	                backgroundImageBack.sprite = Resources.Load<Sprite>("Maps/default/default_background");
	                backgroundCoaches.sprite = Resources.Load<Sprite>("Maps/default/default_background");
	            }


	            Sprite titleSprite = bundle != null ? bundle.LoadAsset<Sprite>(songName + "_title") : StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], songCodeName + "_title");
	            if (titleSprite != null)
	            {
	                songTitle.sprite = titleSprite;
	            }
	            else
	            {
	                songTitle.sprite = Resources.Load<Sprite>("Maps/default/default_title");
	            }
			}
                
		}
        else
        {
            blurImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover_blur");
        }
        Sprite avatarSprite = Resources.Load<Sprite>("Sprites/Avatars Static/" + StateDataController.currentGameData.avatarName);
        if (avatarSprite != null)
        {
            imageAvatar.sprite = avatarSprite;
        }
        else
        {
            imageAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatars Static/default");
        }
    }
    /// <summary>
    /// Sets the key without refreshing the screen, unlike SetSongInfo.
    /// </summary>
    public void SetCodeNameSong(string name)
    {
        this.songCodeName = name;
    }
    public string GetSongCodeName()
    {
        return songCodeName;
    }
    /// <summary>
    /// Maps difficulty to the bar fill in sevenths: 0 fills 1/7, 2 fills 3/7 (about 0.43) and 6
    /// fills the whole bar. The localized name from the "difficulty-n" key is put into tokenSkill,
    /// and translations are refreshed so labels that use the token update.
    /// </summary>
    public void SetCoverDifficulty(int difficulty)
    {
        float diff = difficulty;
        float percentage =  0.142857150f * (diff + 1);
        
        difficultyBar.fillAmount = percentage;
        string tokenString = "difficulty-" + difficulty.ToString();
        tokenSkill.SetValue(LeanLocalization.GetTranslationText(tokenString));
        LeanLocalization.UpdateTranslations();
    }
    public void SetCoachesCount (int coaches)
    {
        coachCount = coaches;
    }
    /// <summary>
    /// saveOperation must be set before SaveGame, since SaveData reads it and then clears it.
    /// shouldReloadSongs marks the song list as stale, which also stops OpenMenu from reopening the
    /// mini preview.
    /// </summary>
    void AddToFavorites()
    {
        saveOperation = "add";
        DataPersistanceManager.instance.SaveGame();
        buttonRemoveFavorites.gameObject.SetActive(true);
        buttonAddFavorites.gameObject.SetActive(false);
        StateDataController.shouldReloadSongs = true;
    }
    /// <summary>
    /// Same sequence as AddToFavorites, with the opposite operation and the opposite button states.
    /// </summary>
    void RemoveFromFavorites()
    {
        saveOperation = "remove";
        DataPersistanceManager.instance.SaveGame();
        buttonRemoveFavorites.gameObject.SetActive(false);
        buttonAddFavorites.gameObject.SetActive(true);
        StateDataController.shouldReloadSongs = true;
    }
    public void LoadData(GameData data)
    {
        
    }
    /// <summary>
    /// Applies the pending favorites change to the save data and clears it, so a later call with no
    /// pending change leaves the favorites as they are.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        Debug.Log("SAVING FAVORITES");
        switch (saveOperation)
        {
            case "add":
                data.favoriteSongs.Add(songCodeName);
                break;
            case "remove":
                data.favoriteSongs.Remove(songCodeName);
                break;
        }
        saveOperation = "";
	}
	public class Score
	{
		public string Username { get; set; }
		public int Value { get; set; }
	}
	public class Document
	{
		public string SongCodeName { get; set; }
		public List<Score> Scores { get; set; }
	}
    /// <summary>
    /// Public and initialized inline, so Unity serializes it and a fresh instance never holds null
    /// here.
    /// </summary>
    public ScoreList scoreList = new ScoreList();
    [System.Serializable]
    public class ScoreList
    {
        public ScoreData[] scoredata;
    }
    /// <summary>
    /// Every field, score and stars included, is a string; [Serializable] lets Unity serialize it
    /// inside ScoreList's array.
    /// </summary>
    [System.Serializable]
    public class ScoreData
    {
        public string songCodeName;
        public string status;
        public string playerName;
        public string score;
        public string stars;
        public string color;
        public string avatar;
    }
}
