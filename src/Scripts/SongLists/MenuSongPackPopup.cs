/*
 * Fills and animates a paged popup listing a song pack's songs, either from a remote pack fetched
 * through SongDataManager or from a local pack read from StateDataController. Both paths cut the
 * songs into pages of six, set totalPages and call CreateSongCovers. CreateSongCovers turns the
 * page at currentPage into covers by reusing songsHolder's existing children rather than
 * instantiating new ones. isOnlinePack records which page list ChangePage redraws. Pack texts,
 * cover sprite and window color are filled alongside, and CloseWindow resets the page and hides
 * everything before the object deactivates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class MenuSongPackPopup : MonoBehaviour
{
    [SerializeField] GameObject songCoverPrefab;
    [SerializeField] GameObject onlineSongCoverPrefab;
    [SerializeField] Transform songsHolder;
    [SerializeField] Image coverImage;
    [SerializeField] Image windowImage;
    [SerializeField] TextMeshProUGUI textSongPackName;
    [SerializeField] TextMeshProUGUI textSongPackDescription;
    [SerializeField] TextMeshProUGUI textMadeBy;
    [SerializeField] TextMeshProUGUI textPagesCount;

    /// <summary>
    /// Kept between packs: if a later color string fails to parse, SetPackColor reuses the last
    /// good color, starting from gray.
    /// </summary>
    private Color packColor = Color.gray;
    /// <summary>
    /// Songs per page; songsHolder needs at least this many children because covers are picked by
    /// slot index.
    /// </summary>
    private int pageSize = 6;
    private bool isLoading = false;
    /// <summary>
    /// Zero-based; shown to the player as currentPage + 1.
    /// </summary>
    [SerializeField] int currentPage;
    [SerializeField] int totalPages;
    [SerializeField] Button buttonPrevious;
    [SerializeField] Button buttonNext;
    [SerializeField] Button buttonClose;

    [SerializeField] string songPackCodeName;
    /// <summary>
    /// Pages for remote packs, while paginatedLocalSongList holds local ones; isOnlinePack picks
    /// between them.
    /// </summary>
    List<List<SongData>> paginatedSongList;
    List<List<Song>> paginatedLocalSongList;
    List<SongData> songList = new List<SongData>();
    private bool isOnlinePack = false;

    public class SongData
    {
        public string songCodeName;
        public string version;
        public string songName;
        public string songArtist;
        public string season;
        public string status;
        public string type;
        public string agetype;
        public int order;
    }
    public class Pagination
    {
        /// <summary>
        /// Cuts items into consecutive slices, e.g. 13 items with size 6 give pages of 6, 6 and 1.
        /// Math.Max makes an empty list still yield one empty page, so page 0 always exists.
        /// pageSize must be positive or i never advances.
        /// </summary>
        public static List<List<T>> DivideIntoPages<T>(List<T> items, int pageSize)
        {
            var pages = new List<List<T>>();

            for (int i = 0; i < Math.Max(items.Count, 1); i += pageSize)
            {
                pages.Add(items.Skip(i).Take(pageSize).ToList());
            }

            return pages;
        }
    }
    private void Start()
    {
        buttonPrevious.onClick.AddListener(() => ChangePage(-1));
        buttonNext.onClick.AddListener(() => ChangePage(1));
        buttonClose.onClick.AddListener(CloseWindow);
    }
    private void OnEnable()
    {
        // Starts transparent at half size and pops to full size with an OutBack overshoot on each
        // activation; interaction is restored here because CloseWindow turned it off.
        GetComponent<CanvasGroup>().alpha = 0;
        GetComponent<CanvasGroup>().interactable = true;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        transform.DOScale(1, .35f).SetEase(Ease.OutBack);
    }

    private void OnDisable()
    {
    }
    private void ChangePage(int pages)
    {
        // Clamps at 0 and at totalPages; the arrows are hidden on the first and last pages, so
        // clicks keep the page within range.
        currentPage += pages;
        if (currentPage < 0)
        {
            currentPage = 0;
        }
        else if (currentPage > totalPages)
        {
            currentPage = totalPages;
        }
        // Closes any open song preview before the cover slots are refilled with other songs.
        MenuEvents.current.DoClosePreview();
        CreateSongCovers(isOnlinePack);
    }
    private void CloseWindow()
    {
        // Neither generate method resets the page, so this makes the next pack start on its first
        // page.
        currentPage = 0;
        MenuEvents.current.DoClosePreview();
        GetComponent<CanvasGroup>().DOFade(0, .35f);
        // Input is cut off at once while the fade and scale run; the slot cleanup waits for the
        // scale tween to finish.
        GetComponent<CanvasGroup>().interactable = false;
        GetComponent<CanvasGroup>().blocksRaycasts = false;
        transform.DOScale(1.2f, 1.2f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            for (int i = 0; i < songsHolder.childCount; i++)
            {
                songsHolder.GetChild(i).gameObject.SetActive(false);
            }
            // Cover image goes transparent so the next pack's cover fades in from nothing;
            // deactivating lets OnEnable replay the intro next time.
            coverImage.GetComponent<CanvasGroup>().alpha = 0;
            gameObject.SetActive(false);
        });
    }
    public void GenerateOnlineSongCovers(string songPackCodeName)
    {
        // Clears songs of a previous pack; the coroutine then fills songList asynchronously.
        songList.Clear();
        isOnlinePack = true;
        Debug.Log("Processing Songs Data");
        StartCoroutine(GenerateOnlineSongCoversCoroutine(songPackCodeName));
    }

    private IEnumerator GenerateOnlineSongCoversCoroutine(string songPackCodeName)
    {
        // Waits for the pack request; the success callback turns each remote song into SongData. A
        // non-numeric order becomes 0, sorting it after any positive order.
        yield return SongDataManager.instance.GetPackByCodenameCoroutine(
            songPackCodeName,
            pack =>
            {
                foreach (var s in pack.songs)
                {
                    var data = new SongData
                    {
                        songCodeName = s.codename,
                        version = "",
                        songName = s.songname,
                        songArtist = s.artist,
                        season = "",
                        status = s.status,
                        type = s.type,
                        agetype = s.agetype,
                        order = int.TryParse(s.order, out var parsedOrder) ? parsedOrder : 0,
                    };
                    songList.Add(data);
                }
            },
            err => Debug.Log($"[MenuSongPackPopup] Failed to load pack songs: {err}")
        );

        // Runs after the request either way; if only the error callback ran, songList stays empty
        // and one empty page is shown.
        SetOnlineData(songPackCodeName);
        ProcessDataOnlineSongs();
    }

    public void SetOnlineData(string songPackCodeName)
    {
        // Uses the indexer, so songPackCodeName must already be a key in onlineSongPacks, as
        // filled by MenuSongPacks.
        this.textSongPackName.text = StateDataController.onlineSongPacks[songPackCodeName].songPackName;
        this.textSongPackDescription.text = StateDataController.onlineSongPacks[songPackCodeName].songPackDescription;
        this.textMadeBy.text = "By " + StateDataController.onlineSongPacks[songPackCodeName].madeBy;
        // Not awaited; the cover sprite arrives later while the rest of the popup is filled.
        SetCoverImageWeb(songPackCodeName);

        if (StateDataController.onlineSongPacks.ContainsKey(songPackCodeName))
        {
            string color = StateDataController.onlineSongPacks[songPackCodeName].menuColor;
            SetPackColor(color);
        }
    }
    public void SetPackColor(string songPackColor)
    {
        // Colors are stored without '#', e.g. "FF8800" is parsed as "#FF8800".
        if (ColorUtility.TryParseHtmlString("#" + songPackColor, out var newColor))
        {
            packColor = newColor;
        }
        windowImage.color = packColor;
    }
    /// <summary>
    /// async void: loads onlineSongPacksUrl + codeName + ".jpg", uses the default cover from
    /// Resources when the result is null, then fades the cover in.
    /// </summary>
    public async void SetCoverImageWeb(string codeName)
    {
        Sprite coverSprite = await GameUtilities.GetRemoteSprite(StateDataController.onlineSongPacksUrl + codeName + ".jpg");

        if (coverSprite != null)
        {
            this.coverImage.sprite = coverSprite;
        }
        else
        {
            this.coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
        }
        this.coverImage.GetComponent<CanvasGroup>().DOFade(1, .5f);
    }

    private void ProcessDataOnlineSongs()
    {
        IEnumerable<SongData> query = songList;
        // Highest order first, e.g. orders 3, 10, 0 show as 10, 3, 0; then only songs whose status
        // is exactly "active" remain.
        query = query.OrderByDescending(data => data.order).ToList();
        query = query.Where(data => data.status == "active");
        if (DBManager.showMature == false)
        {
            query = query.Where(data => data.agetype != "mature");
        }
        List<SongData> orderSongData = query.ToList();
        paginatedSongList = Pagination.DivideIntoPages(orderSongData, pageSize);
        // At least 1, since DivideIntoPages always returns a page.
        totalPages = paginatedSongList.Count;
        CreateSongCovers(true);
    }
    private void CreateSongCovers(bool isOnline)
    {
        // E.g. currentPage 0 with 3 pages reads "PAGE 1 OF 3".
        this.textPagesCount.text = "PAGE " + (currentPage + 1).ToString() + " OF " + totalPages.ToString();

        if (currentPage == 0)
        {
            this.buttonPrevious.gameObject.SetActive(false);
        }
        else
        {
            this.buttonPrevious.gameObject.SetActive(true);
        }
        // With a single page both arrows hide, since page 0 is also totalPages - 1.
        if (currentPage == totalPages - 1)
        {
            this.buttonNext.gameObject.SetActive(false);
        }
        else
        {
            this.buttonNext.gameObject.SetActive(true);
        }

        // Hides every slot first so a short last page leaves no covers from the previous page
        // visible.
        for (int i = 0; i < songsHolder.childCount; i++)
        {
            songsHolder.GetChild(i).gameObject.SetActive(false);
        }
        if (isOnline)
        {
            int i = 0;
            foreach (var song in paginatedSongList[currentPage])
            {
                if (song != null)
                {
                    bool earlyAccess = false;
                    if (song.type == "vip")
                    {
                        earlyAccess = true;
                    }
                    CreateSongCoverButton(i, song.songCodeName, song.songName, song.season, earlyAccess, songsHolder);
                }
                // i advances even for a null entry, so each song keeps the slot matching its
                // position in the page.
                i++;
            }
        }
        else
        {
            {
                int i = 0;
                foreach (var song in paginatedLocalSongList[currentPage])
                {
                    if (song != null)
                    {
                        // Local songs get no season and are never early access.
                        CreateSongCoverButton(i, song.codeName, song.name, "", false, songsHolder);
                    }
                    i++;
                }
            }
        }
    }
    private void CreateSongCoverButton(int i, string codeName, string songName, string season, bool earlyAccess, Transform holder)
    {
        // GetChild throws if the holder has fewer children than the page has songs.
        holder.GetChild(i).gameObject.SetActive(true);
        holder.GetChild(i).GetComponent<ButtonSongStatic>().HideCover();
        holder.GetChild(i).GetComponent<ButtonSongStatic>().SetSongInfo(codeName, songName, season, earlyAccess);
        // Rebuilds the grid after each cover so its size reflects the newly active child.
        LayoutRebuilder.ForceRebuildLayoutImmediate(holder.GetComponent<RectTransform>());
    }


    public void GenerateSongCovers(string songPackCodeName)
    {
        isOnlinePack = false;

        // SetData is not awaited, so texts, cover and color may finish after the covers below are
        // built.
        UniTask.Create(async () =>
        {
            SetData(songPackCodeName).Forget();
        });
        this.songPackCodeName = songPackCodeName;
        isLoading = false;

        List<Song> allSongList = new List<Song>();
        // Song codes with no entry in StateDataController.songs are skipped.
        foreach (var songCodeName in StateDataController.songPacks[songPackCodeName].songCodes)
        {
            if (StateDataController.songs.ContainsKey(songCodeName))
            {
                allSongList.Add(StateDataController.songs[songCodeName]);
            }
        }


        // Local packs list songs alphabetically by name, unlike remote packs, which sort by order.
        allSongList = allSongList.OrderBy(data => data.name).ToList();

        paginatedLocalSongList = Pagination.DivideIntoPages(allSongList, pageSize);
        totalPages = paginatedLocalSongList.Count;
        CreateSongCovers(false);

        StartCoroutine(WaitOneFrameThenRebuild());
    }

    public async UniTaskVoid SetData(string songPackCodeName)
    {
        textSongPackName.text = StateDataController.songPacks[songPackCodeName].name;
        textSongPackDescription.text = StateDataController.songPacks[songPackCodeName].description;
        textMadeBy.text = "By " + StateDataController.songPacks[songPackCodeName].tagMadeBy;

        // The cover is the sprite named codename + "_cover" in the pack's asset bundle.
        Sprite coverSprite = await LoadAsSprite(songPackCodeName + "_cover", songPackCodeName);

        if (coverSprite != null)
        {
            this.coverImage.sprite = coverSprite;
        }
        else
        {
            this.coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
        }
        this.coverImage.GetComponent<CanvasGroup>().DOFade(1, .5f);

        if (StateDataController.songPacks.ContainsKey(songPackCodeName))
        {
            string color = StateDataController.songPacks[songPackCodeName].color;
            SetPackColor(color);
        }
    }


    IEnumerator WaitOneFrameThenRebuild()
    {
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(songsHolder.GetComponent<RectTransform>());
    }

    async UniTask<Sprite> LoadAsSprite(string path, string songPackCodeName)
    {
        // A pack with no mapped asset bundle returns null, which SetData turns into the default
        // cover.
        if (StateDataController.songPackCodeNameToAssetBundle.ContainsKey(songPackCodeName))
        {
            var obj = await StateDataController.songPackCodeNameToAssetBundle[songPackCodeName].LoadAssetAsync<Sprite>(path);
            return obj as Sprite;
        }
        return null;
    }
}
