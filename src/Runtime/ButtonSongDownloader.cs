/*
 * Drives one entry in a downloadable-song list: it stores the song's code name, title and artist,
 * shows them with status tags and a remotely fetched cover, and turns clicks into preview or
 * download requests on the shared MenuEvents.current hub. Start subscribes to the hub's
 * download-start and download-finished events, and OnDestroy removes them. Each handler compares
 * the broadcast code with songCodeName, so only the matching button swaps its download button for
 * the check mark and back. SetSongData should run before any click, because SetSong and
 * DownloadSong send the stored fields as they are.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ButtonSongDownloader : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler
{
    [SerializeField] private AudioClip hoverSound;
    [SerializeField] private AudioClip selectSound;
    private AudioSource audioSource;

    [SerializeField] private TextMeshProUGUI textSongName;
    [SerializeField] private TextMeshProUGUI textArtist;

    [SerializeField] private string songCodeName;
    [SerializeField] private string songTitle;
    [SerializeField] private string songArtist;

    [SerializeField] private Image coverImage;
    [SerializeField] private Image loadingImage;

    [SerializeField] private GameObject tagNewVersion;
    [SerializeField] private GameObject tagSeason;
    [SerializeField] private GameObject tagInstalled;
    [SerializeField] private GameObject tagMod;

    [SerializeField] private GameObject buttonCheck;
    [SerializeField] private GameObject buttonDownload;

    [SerializeField] private GameObject tagEarlyAccess;

    private bool isHovering = false;
    [SerializeField] private bool isVipSong;
    [SerializeField] private string songType;
    [SerializeField] private bool isInstalled;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        GetComponent<Button>().onClick.AddListener(SetSong);
        buttonDownload.GetComponent<Button>().onClick.AddListener(DownloadSong);
        // The += binds whichever SetDownloading overload matches the event's delegate type; the
        // parameterless overload is used only by DownloadSong.
        MenuEvents.current.OnSongDownloaded += SetDownloadCompleted;
        MenuEvents.current.OnStartDownload += SetDownloading;
    }

    private void OnDestroy()
    {
        // Removing the handlers here keeps the long-lived MenuEvents.current from calling into
        // this button after it is destroyed.
        MenuEvents.current.OnSongDownloaded -= SetDownloadCompleted;
        MenuEvents.current.OnStartDownload -= SetDownloading;
    }

    private void DownloadSong()
    {
        MenuEvents.current.DoDirectDownload(songCodeName, songTitle);
        // Switches this button to the check state at once instead of waiting for OnStartDownload,
        // whose handler does the same for a matching code.
        SetDownloading();
    }

    private void SetDownloading()
    {
        buttonCheck.SetActive(true);
        buttonDownload.SetActive(false);
    }

    private void SetDownloading(string songCode)
    {
        if(songCode == songCodeName)
        {
            buttonCheck.SetActive(true);
            buttonDownload.SetActive(false);
        }
    }

    /// <summary>
    /// Runs for every finished download; only the button whose songCodeName equals songCode
    /// restores its download button and shows the installed tag.
    /// </summary>
    private void SetDownloadCompleted(string songCode)
    {
        if (songCode == songCodeName)
        {
            buttonCheck.SetActive(false);
            buttonDownload.SetActive(true);
            tagInstalled.SetActive(true);
        }
    }

    /// <summary>
    /// Tags are only switched on here, never off, so a button reused for a second song keeps any
    /// tag shown for the first. The cover load starts before the tags are set and completes later.
    /// </summary>
    public void SetSongData(string codeName, string songName, string artist, bool isVip, string songType, bool isSeasonSong, bool isInstalled, bool isMod)
    {
        this.songCodeName = codeName;
        this.textSongName.text = songName;
        this.songTitle = songName;

        this.songArtist = artist;
        this.textArtist.text = artist;

        this.isVipSong = isVip;
        this.songType = songType;
        this.isInstalled = isInstalled;
        SetCoverImage();

        if (isVip)
        {
            tagEarlyAccess.SetActive(true);
        }

        if (isSeasonSong)
        {
            tagSeason.SetActive(true);
        }

        if (isInstalled)
        {
            tagInstalled.SetActive(true);
        }

        if (isMod)
        {
            tagMod.SetActive(true);
        }
    }

    /// <summary>
    /// async void, so callers cannot await it. A null remote sprite falls back to the bundled
    /// default cover, and in both cases the loading overlay fades over 0.5 s and is then
    /// deactivated.
    /// </summary>
    public async void SetCoverImage()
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
        loadingImage.DOFade(0, 0.5f).OnComplete(()=> loadingImage.gameObject.SetActive(false));
    }

    /// <summary>
    /// Shows the new-version tag in place of the installed tag.
    /// </summary>
    public void SetNewVersionTag()
    {
        tagNewVersion.SetActive(true);
        tagInstalled.SetActive(false);
    }

    /// <summary>
    /// Hover, press and release tween the scale to 1.1, 0.95 and back to 1 over 0.3 s each; hover
    /// also plays the hover clip on the shared AudioSource.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        audioSource.clip = hoverSound;
        audioSource.Play();

        transform.DOScale(new Vector2(1.1f,1.1f),0.3f).SetEase(Ease.OutQuad);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        transform.DOScale(new Vector2(1f, 1f), 0.3f).SetEase(Ease.OutQuad);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        transform.DOScale(new Vector2(0.95f, 0.95f), 0.3f).SetEase(Ease.OutQuad);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        transform.DOScale(new Vector2(1f, 1f), 0.3f).SetEase(Ease.OutQuad);
    }

    private void SetSong()
    {
        audioSource.clip = selectSound;
        audioSource.Play();
        // Sends the stored metadata and the current cover sprite, which may still be the
        // placeholder if SetCoverImage has not finished, then asks for the preview to play.
        MenuEvents.current.DoSetInfoPreviewDownload(songCodeName, songTitle, songArtist, coverImage.sprite, isVipSong, songType, isInstalled);
        MenuEvents.current.PlayPreviewDownload(songCodeName);
        Debug.Log("Playing preview: " + songCodeName);
    }
}
