/*
 * Drives one song tile: title, cover, difficulty bar, star rating and season and early-access
 * tags. A click either previews the song or queues a download. A song counts as installed when its
 * code is a key in StateDataController.songs, and most branches split on that test. The star
 * sprite refreshes on MenuEvents.OnGameLoaded, which is subscribed in Start and removed in
 * OnDestroy. onShowPreview is subscribed only while the tile is enabled, so other code can trigger
 * the same click path by song code. SetSongInfo re-initialises the tile, so one tile can be filled
 * again with a different song.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Cysharp.Threading.Tasks;
public class ButtonSongStatic : MonoBehaviour
{
    [SerializeField] string songCodeName = default;
    [SerializeField] string songName = default;
    [SerializeField] Image coverImage = default;
    [SerializeField] Image difficultyBar = default;
    [SerializeField] Image imageStars = default;
    [SerializeField] TextMeshProUGUI songTitle = default;
    [SerializeField] RectTransform hoverOutline = default;
    [SerializeField] bool isVipSong = default;
    /// <summary>
    /// Blocks queueing the same song twice; only SetSongInfo sets it back to false.
    /// </summary>
    [SerializeField] bool isDownloading = default;
    [SerializeField] GameObject buttonCheck = default;
    [SerializeField] GameObject buttonDownload = default;
    [SerializeField] GameObject tagSeason = default;
    [SerializeField] GameObject tagEarlyAccess = default;
    /// <summary>
    /// Last star count shown, used to skip reloading a sprite that has not changed. Because it
    /// starts at 0, a song with no stars loads no sprite on the first call.
    /// </summary>
    private int stars = 0;

    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(DownloadOrPlaySong);
        MenuEvents.current.OnGameLoaded += SetStars;
        // The cover stays invisible until a cover loader fades it in.
        coverImage.GetComponent<CanvasGroup>().alpha = 0f;
    }

    void OnDestroy()
    {
        MenuEvents.current.OnGameLoaded -= SetStars;
    }

    void OnEnable()
    {
        MenuEvents.current.onShowPreview += CmdPreview;
    }

    public void HideCover()
    {
        coverImage.GetComponent<CanvasGroup>().alpha = 0f;
    }

    public void SetSongInfo(string songCode, string songName, string season, bool isVip)
    {
        this.songCodeName = songCode;
        songTitle.text = songName;
        this.songName = songName;
        this.isVipSong = isVip;
        // Clears the download state of a previously shown song, so a reused tile can be clicked
        // again.
        this.isDownloading = false;
        buttonCheck.SetActive(false);
        // Not awaited, so the difficulty, stars and tags are set while the cover is still loading.
        SetCoverImage().Forget();
        SetCoverDifficulty();
        SetStars();

        // The season tag shows only when the song names a season and that season equals the
        // current seasonData.codeName.
        if (season != "" && StateDataController.seasonData.codeName == season)
        {
            tagSeason.SetActive(true);
        }
        else
        {
            tagSeason.SetActive(false);
        }

        if (isVip)
        {
            tagEarlyAccess.SetActive(true);
        }
        else
        {
            tagEarlyAccess.SetActive(false);
        }
    }

    private async UniTask SetCoverImage()
    {
        // Installed songs read their cover locally; others fetch it from the web.
        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            Sprite coverSprite = await LoadAsSprite(songCodeName + "_cover");
            if (coverSprite != null)
            {
                coverImage.sprite = coverSprite;
            }
            else
            {
                coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
            }
            coverImage.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
        }
        else
        {
            // A failing web fetch is logged and does not propagate, so the cover keeps the alpha
            // it had.
            try
            {
                await SetCoverImageWeb();
            }
            catch
            {
                Debug.Log("Image Cover Not Found");
            }
        }
    }

    async UniTask<Sprite> LoadAsSprite(string path)
    {
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songCodeName))
        {
            AssetBundle assetBundle = StateDataController.songCodeNameToAssetBundle[songCodeName];
            if (assetBundle == null)
            {
                // A null bundle entry means the song lives in a zip, so the sprite is read from
                // the zip path stored under the same code.
                return StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], path);
            }
            return await assetBundle.LoadAssetAsync<Sprite>(path) as Sprite;
        }
        else
        {
            return null;
        }
    }

    public async UniTask SetCoverImageWeb()
    {
        // The URL is the song's file URL from GetSongUrlFile followed by "_cover.jpg".
        Sprite sprite = await GameUtilities.GetRemoteSprite(GameUtilities.GetSongUrlFile(songCodeName) + "_cover.jpg");
        if (sprite != null)
        {
            coverImage.sprite = sprite;
        }
        else
        {
            coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
        }
        coverImage.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
    }

    public void SetSongTitle(string title)
    {
        songTitle.text = title;
    }

    public string GetSongCodeName()
    {
        return songCodeName;
    }

    #region Cover Difficulty
    public void SetCoverDifficulty()
    {
        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            buttonDownload.SetActive(false);
            difficultyBar.transform.parent.gameObject.SetActive(true);

            float songDifficulty = StateDataController.songs[songCodeName].difficulty;

            // The fill amount works out to (difficulty + 1) / 7. Difficulty 0 gives about 0.143, 3
            // gives about 0.571 and 6 gives 1.0. Image clamps larger values to 1.
            float difficulty = 5f / 7f;
            difficulty = difficulty * 0.2f;
            difficulty *= songDifficulty + 1f;
            difficultyBar.fillAmount = difficulty;
        }
        else
        {
            // Songs that are not installed show the download button and hide the difficulty bar.
            buttonDownload.SetActive(true);

            hoverOutline.offsetMin = new Vector2(hoverOutline.offsetMin.x, -3f);
            difficultyBar.transform.parent.gameObject.SetActive(false);
        }
    }
    #endregion

    public void SetStars()
    {
        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            imageStars.gameObject.SetActive(true);
            int starsCount = 0;
            // TryGetValue leaves starsCount at 0 when the song has no entry.
            StateDataController.justDanceStars.TryGetValue(songCodeName, out starsCount);
            if (starsCount != stars)
            {
                // The count is appended to "stars_0", so 3 loads "stars_03". If no sprite exists
                // by that name, "stars_00" is used.
                Sprite newSprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_0" + starsCount.ToString());
                if (newSprite != null)
                {
                    imageStars.sprite = newSprite;
                }
                else
                {
                    imageStars.sprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_00");
                }
                stars = starsCount;
            }
        }
        else
        {
            imageStars.gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        MenuEvents.current.onShowPreview -= CmdPreview;
    }

    public void CmdPreview(string songCode)
    {
        // Reacts only to the preview event for this tile's song.
        if (songCode == songCodeName)
        {
            DownloadOrPlaySong();
        }
    }

    private void DownloadOrPlaySong()
    {
        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            // Installed songs preview from the tile's world position.
            MenuEvents.current.PreviewPlay(false, songCodeName, transform.position);
        }
        else
        {
            if (isDownloading == false)
            {
                if (isVipSong)
                {
                    // Early-access songs download only for VIP users; everyone else gets the VIP
                    // message with the "song" context.
                    if (StateDataController.CheckForVipStatus())
                    {
                        DownloadSong();
                    }
                    else
                    {
                        MenuEvents.current.DoShowVipMessage("song");
                    }
                }
                else
                {
                    DownloadSong();
                }
            }
        }
    }

    private void DownloadSong()
    {
        // Builds the queue request from the stored code and title. Swapping the download button
        // for the check mark shows the song is queued.
        DownloadManager.SongDataDownload songDataDownload = new DownloadManager.SongDataDownload();
        songDataDownload.songCodeName = songCodeName;
        songDataDownload.songTitle = songName;
        isDownloading = true;
        // QUEUE
        MenuEvents.current.DoSongAddToQueue(songDataDownload);
        buttonDownload.SetActive(false);
        buttonCheck.SetActive(true);
    }
}
