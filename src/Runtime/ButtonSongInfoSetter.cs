/*
 * Drives a song cover button in the menu. It fills the button either from an installed song's
 * asset bundle or zip, or, for a song not yet installed, from a remote cover image with a download
 * prompt. SetCodeNameSong and SetSongInfo set songCodeName and then start either SetData or the
 * online path. SetData loads the needed sprites in parallel, substitutes bundled defaults for any
 * missing one, then sets difficulty, VIP outline, colour and stars before raising DoLoadNextSong.
 * Clicks and matching onShowPreview broadcasts both reach DownloadOrPlaySong, which previews an
 * installed song or queues a download. Both actions are gated by VIP status for VIP songs.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cysharp.Threading.Tasks;
using DG.Tweening;


public class ButtonSongInfoSetter : MonoBehaviour
{
    [SerializeField] public string songCodeName;
    [SerializeField] private string songName;
    /// <summary>
    /// When true, only the title and cover are loaded, the blur and coach images are left
    /// untouched, and a click opens a search-style preview.
    /// </summary>
    [SerializeField] private bool isFastCover = false;
    [SerializeField] private Image coverImage;
    [SerializeField] private Image difficultyBar;
    [SerializeField] private Image blurImage;
    [SerializeField] private Image coachImage;
    [SerializeField] private Image gradientColor;
    [SerializeField] private Image imageStars;
    [SerializeField] private Image loadingImage;
    [SerializeField] private UIGradient outlineColor;
    [SerializeField] private int coverId;
    [SerializeField] private TextMeshProUGUI songTitleCover;
    [SerializeField] private GameObject songTitleCoverHolder;
    [SerializeField] private bool isVipSong;
    /// <summary>
    /// Set when a download is queued and cleared only by SetSongInfo's online path; while true,
    /// further clicks on an uninstalled song are ignored.
    /// </summary>
    [SerializeField] private bool isDownloading=false;
    [SerializeField] private GameObject buttonCheck;
    [SerializeField] private GameObject buttonDownload;
    [SerializeField] private GameObject tagSeason;
    [SerializeField] private GameObject tagEarlyAccess;
    [SerializeField] private GameObject vipOutline;

    /// <summary>
    /// Last star count shown. It starts at 0, so SetStars does not reload the sprite while the
    /// count stays 0.
    /// </summary>
    private int stars;

    /// <summary>
    /// The preview subscription follows the enabled state, while the game-loaded subscription from
    /// Start lasts until destroy. A disabled button therefore ignores preview requests but still
    /// refreshes its stars.
    /// </summary>
    private void OnEnable()
    {
        MenuEvents.current.onShowPreview += CmdPreview;
    }

    private void OnDisable()
    {
        MenuEvents.current.onShowPreview -= CmdPreview;
    }

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(DownloadOrPlaySong);
        MenuEvents.current.OnGameLoaded += SetStars;
    }

    private void OnDestroy()
    {
        MenuEvents.current.OnGameLoaded -= SetStars;
    }

    /// <summary>
    /// Both branches await all their loads together, so the slowest sprite decides when the cover
    /// appears. The title sprite is used only to decide whether the text title shows. Indexing
    /// songs directly for isVipSong requires songCodeName to be present in that table.
    /// </summary>
    public async UniTask SetData()
    {
        if (isFastCover)
        {
            (Sprite songTitle, Sprite songCover) = await UniTask.WhenAll(
                LoadAsSprite(songCodeName + "_title"),
                LoadAsSprite(songCodeName + "_cover"));

            if (songCover != null)
            {
                coverImage.sprite = songCover;
            }
            else
            {
                coverImage.sprite = Resources.Load<Sprite>($"Maps/default/default_cover");
            }

            SetSongTitle(songTitle);
        }
        else
        {
            (Sprite songTitle, Sprite songCover, Sprite songBlurCover, Sprite songCoverCoach) = await UniTask.WhenAll(
                LoadAsSprite(songCodeName + "_title"),
                LoadAsSprite(songCodeName + "_cover"),
                LoadAsSprite(songCodeName + "_cover_blur"),
                LoadAsSprite(songCodeName + "_covercoach"));

            if (songCover != null)
            {
                coverImage.sprite = songCover;
            }
            else
            {
                coverImage.sprite = Resources.Load<Sprite>($"Maps/default/default_cover");
            }

            if (songBlurCover != null)
            {
                blurImage.sprite = songBlurCover;
            }
            else
            {
                blurImage.sprite = Resources.Load<Sprite>($"Maps/default/default_cover_blur");
            }

            if (songCoverCoach != null)
            {
                coachImage.sprite = songCoverCoach;
            }
            else
            {
                coachImage.sprite = Resources.Load<Sprite>($"Maps/default/default_covercoach");
            }

            SetSongTitle(songTitle);
        }

        SetCoverDifficulty();

        if (StateDataController.songs[songCodeName].isVipSong)
        {
            isVipSong = true;
            vipOutline.SetActive(true);
        }

        SetSongColor();
        SetStars();

        loadingImage.DOFade(0, 0.5f).OnComplete(() => loadingImage.gameObject.SetActive(false)); ;
        // Raised only after this button's images and data are set, as a request for the next song
        // to be loaded.
        MenuEvents.current.DoLoadNextSong();
    }

    /// <summary>
    /// A song with no entry in songCodeNameToAssetBundle yields null, which callers replace with a
    /// default sprite. An entry holding a null bundle means the sprite is read from the zip path
    /// recorded for that song instead.
    /// </summary>
    private async UniTask<Sprite> LoadAsSprite(string spriteName)
    {
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songCodeName))
        {
            AssetBundle currentBundle = StateDataController.songCodeNameToAssetBundle[songCodeName];
            if (currentBundle == null)
            {
                return StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], spriteName);
            }

            return await currentBundle.LoadAssetAsync<Sprite>(spriteName) as Sprite;
        }

        return null;
    }

    public void SetSongColor()
    {
        Color backgroundColor = Color.gray;
        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            string songColor = StateDataController.songs[songCodeName].color;
            // The stored colour has no leading hash, so one is added: "FF8800" becomes "#FF8800".
            // An absent song or unparsable text leaves the gray default, and the gradient and both
            // outline colours always receive the same value.
            if (ColorUtility.TryParseHtmlString("#" + songColor, out Color newColor))
            {
                backgroundColor = newColor;
            }
        }
        gradientColor.color = backgroundColor;
        outlineColor.m_color1 = backgroundColor;
        outlineColor.m_color2 = backgroundColor;
    }

    /// <summary>
    /// A title sprite hides the text title holder and marks ButtonSongCover as having a title.
    /// ButtonSongCover is then reset to its initial state using that flag.
    /// </summary>
    public void SetSongTitle(Sprite title)
    {
        songTitleCover.text = StateDataController.songs[songCodeName].name;


        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            if (title != null)
            {
                songTitleCoverHolder.SetActive(false);
                GetComponent<ButtonSongCover>().hasTitle = true;
            }
            else
            {
                songTitleCoverHolder.SetActive(true);
                GetComponent<ButtonSongCover>().hasTitle = false;
            }
        }

        GetComponent<ButtonSongCover>().SetInicialState();
    }

    public void SetCodeNameSong(string name)
    {
        // For fast covers, the download button and season tag are left as they are.
        if (!isFastCover)
        {
            buttonDownload.SetActive(false);
            tagSeason.SetActive(false);
        }
        tagEarlyAccess.SetActive(false);
        songCodeName = name;
        SetData().Forget();
    }
    /// <summary>
    /// A song already in songs is treated as installed and loaded in full. Otherwise the button
    /// shows "Download" plus the name, marks ButtonSongCover as online, keeps songName for the
    /// download request and loads only the remote cover. The season tag shows only when season
    /// equals the current season's code name.
    /// </summary>
    public void SetSongInfo(string songCode, string songName, string season, bool isVip)
    {
        isVipSong = isVip;
        if (StateDataController.seasonData.codeName == season)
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
        
        if (StateDataController.songs.ContainsKey(songCode))
        {
            buttonDownload.SetActive(false);
            songCodeName = songCode;
            GetComponent<ButtonSongCover>().isOnline = false;
            SetData().Forget();
        }
        else
        {
            buttonDownload.SetActive(true);
            songCodeName = songCode;
            songTitleCover.text = "Download " + songName;
            songTitleCoverHolder.SetActive(false);
            this.songName = songName;
            GetComponent<ButtonSongCover>().isOnline = true;
            isDownloading = false;
            // Not awaited; difficulty and stars are set immediately, and with no songs entry the
            // difficulty bar reads 0.
            SetCoverImage().Forget();
            SetCoverDifficulty();
            SetStars();
        }
        GetComponent<ButtonSongCover>().SetInicialState();
    }

    private async UniTask SetCoverImage()
    {
        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            Sprite coverSprite = await LoadAsSprite(songCodeName + "_cover");
            if (coverSprite != null)
            {
                coverImage.sprite = coverSprite;
            }
            else
            {
                coverImage.sprite = Resources.Load<Sprite>($"Maps/default/default_cover");
            }
            loadingImage.DOFade(0, 0.5f).OnComplete(() => loadingImage.gameObject.SetActive(false)); ;
        }
        else
        {
            // A failed remote fetch is only logged; in that case the fade in SetCoverImageWeb is
            // never reached, so the loading overlay stays visible.
            try
            {
                await SetCoverImageWeb();
            }
            catch { 
                Debug.Log("Image Cover Not Found");
            }
            
        }
    }

    public async UniTask SetCoverImageWeb()
    {
        Sprite coverSprite = await GameUtilities.GetRemoteSprite(GameUtilities.GetSongUrlFile(songCodeName) + "_cover.jpg");
        if (coverSprite != null)
        {
            coverImage.sprite = coverSprite;
        }
        else
        {
            coverImage.sprite = Resources.Load<Sprite>($"Maps/default/default_cover");
        }
        loadingImage.DOFade(0, 0.5f).OnComplete(() => loadingImage.gameObject.SetActive(false));
    }

    public string GetSongCodeName()
    {
        return songCodeName;
    }

    public void SetCoverDifficulty()
    {
        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            float songDifficulty = StateDataController.songs[songCodeName].difficulty;
            // Maps difficulty to a fill of (difficulty + 1) / 7: difficulty 0 gives about 0.14, 2
            // gives 3/7 ≈ 0.43, and 6 fills the bar.
            float difficultyPercentage = 0.14285715f * (songDifficulty + 1);
            difficultyBar.fillAmount = difficultyPercentage;
        }
        else
        {
            difficultyBar.fillAmount = 0;
        }
    }

    public void SetCoverId(int id)
    {
        this.coverId = id;
    }

    public int GetCoverId()
    {
        return coverId;
    }

    public void SetStars()
    {
        int starsCount = 0;
        // A song without an entry keeps starsCount at 0. The count is appended after "stars_0", so
        // 3 loads stars_03, and a missing sprite falls back to stars_00.
        StateDataController.justDanceStars.TryGetValue(songCodeName, out starsCount);

        if (starsCount != stars)
        {
            Sprite starsSprite = Resources.Load<Sprite>($"Sprites/HUD/ui/stars/stars_0" + starsCount);
            if (starsSprite != null)
            {
                imageStars.sprite = starsSprite;
            }
            else
            {
                imageStars.sprite = Resources.Load<Sprite>($"Sprites/HUD/ui/stars/stars_00");
            }
            stars = starsCount;
        }
    }

    public void CmdPreview(string songCode)
    {
        // Only the button whose code equals the broadcast code reacts, exactly as if it had been
        // clicked.
        if (songCode == GetComponent<ButtonSongInfoSetter>().GetSongCodeName())
        {
            DownloadOrPlaySong();
        }
    }

    private void DownloadOrPlaySong()
    {
        string songCodeName = GetComponent<ButtonSongInfoSetter>().GetSongCodeName();
        if (StateDataController.songs.ContainsKey(songCodeName))
        {
            bool isSearchPreview = false;
            if (isFastCover)
            {
                isSearchPreview = true;
            }

            // VIP songs are previewed or downloaded only when CheckForVipStatus passes; otherwise
            // the VIP message is requested with "song".
            if (isVipSong)
            {
                if (StateDataController.CheckForVipStatus())
                {
                    MenuEvents.current.PreviewPlay(isSearchPreview, songCodeName, transform.position);
                }
                else
                {
                    MenuEvents.current.DoShowVipMessage("song");
                }
            }
            else
            {
                MenuEvents.current.PreviewPlay(isSearchPreview, songCodeName, transform.position);
            }


        }
        else
        {
            // Stops the same song from being queued again while its download is pending.
            if (isDownloading)
            {
                return;
            }

            if (isVipSong)
            {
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

    /// <summary>
    /// songTitle comes from songName, which only SetSongInfo's online path fills. The button flips
    /// to its check mark as soon as the request is queued.
    /// </summary>
    private void DownloadSong()
    {
        DownloadManager.SongDataDownload currentData = new DownloadManager.SongDataDownload();
        currentData.songCodeName = songCodeName;
        currentData.songTitle = songName;
        isDownloading = true;
        MenuEvents.current.DoSongAddToQueue(currentData);
        buttonDownload.SetActive(false);
        buttonCheck.SetActive(true);
    }
}
