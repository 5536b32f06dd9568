/*
 * Builds the home menu's song rows, star players and scroll-driven banner. Start picks one of two
 * paths: with a server connection it starts fetches for the star players, the top leaderboard
 * codenames, the legacy codenames, the random codenames and the full song list; without one it
 * shows only the local tab. Each section filters the shared songList, instantiates up to 8 covers
 * with InstantiateAsync, and a completion handler fills the covers one per frame in a coroutine.
 * The section filters read codename lists that the other fetches fill asynchronously. Update swaps
 * between the home banner and the hovered song's background as the content scrolls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using DarkRift;
using TMPro;
using System.Collections.Concurrent;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using MongoDB.Bson;
using MongoDB.Driver;


public class MenuHome : MonoBehaviour
{
    [Header("Parents")]
    [SerializeField] private Transform newSongsHolder;
    [SerializeField] private Transform popularSongsHolder;
    [SerializeField] private Transform recommendedSongsHolder;
    [SerializeField] private Transform legacySongsHolder;
    [SerializeField] private Transform localSongsHolder;
    [SerializeField] private Transform starPlayersHolder;

    [Header("Buttons")]
    [SerializeField] private Transform buttonNewSongs;
    [SerializeField] private Transform buttonPopularSongs;
    [SerializeField] private Transform buttonRecommendedSongs;
    [SerializeField] private Transform buttonLegacySongs;
    [SerializeField] private Transform buttonStarPlayers;
    [SerializeField] private MenuTabsController menuTabs;

    [Header("Prefabs")]
    [SerializeField] private GameObject songCoverPrefab;
    [SerializeField] private GameObject starPlayerPrefab;

    [SerializeField] private GameObject loadingAnimation;

    [Header("Banner")]
    public ScrollRect scrollRect;       // Scroll Rect attached to the ScrollView
    public CanvasGroup imageCanvasGroup; // CanvasGroup attached to the HomeBanner
    public CanvasGroup imageSongCanvasGroup; // CanvasGroup attached to the HomeSongBanner
    [SerializeField] private UnityEngine.UI.Image imageSongBackground; // Image showing the hovered song's background
    public float fadeOutDistance = 200f; // Scroll distance to fully fade out
    public float fadeSpeed = 5f;         // How fast the fade updates

    private float targetAlpha = 1f;      // Desired alpha value
    /// <summary>
    /// Codename of the background last requested, so repeated hover events for the same cover are
    /// ignored.
    /// </summary>
    private string currentSongBackground = "";
    /// <summary>
    /// True once the content has scrolled past fadeOutDistance; from then on the song background is
    /// shown instead of the home banner.
    /// </summary>
    private bool showSongImage = false;

    /// <summary>
    /// Content y position captured in Start; Update measures scroll distance from it.
    /// </summary>
    private float startingY;

    private List<SongData> songList = new List<SongData>();
    private List<string> topSongCodeNames = new List<string>();
    private List<string> legacySongCodeNames = new List<string>();
    private List<string> randomSongCodeNames = new List<string>();
    /// <summary>
    /// Each covers array is assigned twice: once by the awaited operation and once by the matching
    /// completion handler.
    /// </summary>
    private GameObject[] newSongsCovers;
    private GameObject[] topSongsCovers;
    private GameObject[] legacySongsCovers;
    private GameObject[] randomSongsCovers;
    private GameObject[] localSongsCovers;
    /// <summary>
    /// Pending operation for the local-songs row only.
    /// </summary>
    private AsyncInstantiateOperation<GameObject> result;
    /// <summary>
    /// The local songs chosen for the local row; SetSongData reads it after the covers exist.
    /// </summary>
    private List<KeyValuePair<string, Song>> randomSongs = new List<KeyValuePair<string, Song>>();
    /// <summary>
    /// Filtered, order-sorted song data per section, kept whole even when only 8 covers are made;
    /// SetSongsInfo pairs it with covers by index.
    /// </summary>
    private SongData[] resultRandomSongs;
    private SongData[] resultNewSongs;
    private SongData[] resultTopSongs;
    private SongData[] resultLegacySongs;
    /// <summary>
    /// Holds only the most recent section operation, overwritten by each call to the four-argument
    /// AsyncInstantiation.
    /// </summary>
    private AsyncInstantiateOperation<GameObject> instResult;

    private void OnDisable()
    {
        // Unsubscribes here and subscribes in OnEnable so the handlers are attached only while
        // this menu is active.
        MenuEvents.current.onReloadSongs -= GetSonglistData;
        MenuEvents.current.OnCoverHover -= ShowBackground;
    }

    private void OnEnable()
    {
        MenuEvents.current.onReloadSongs += GetSonglistData;
        MenuEvents.current.OnCoverHover += ShowBackground;
    }

    /// <summary>
    /// Fades the song background out, then swaps in the hovered song's sprite, fading back in only
    /// when the song banner is currently in use.
    /// </summary>
    private void ShowBackground(string songCodeName)
    {
        if (songCodeName == currentSongBackground)
            return;

        currentSongBackground = songCodeName;

        // The fade-out starts before the lookups, so an unknown song leaves the background faded
        // out.
        var sequence = DOTween.Sequence();
        sequence.Append(imageSongCanvasGroup.DOFade(0, 0.3f).SetEase(Ease.OutSine));

        if (!StateDataController.songs.ContainsKey(songCodeName) || !StateDataController.songCodeNameToAssetBundle.ContainsKey(songCodeName))
        {
            return;
        }

        AssetBundle assetBundle = StateDataController.songCodeNameToAssetBundle[songCodeName];
        Sprite sprite;
        // A null bundle entry means the song's assets come from a zip; both paths use the sprite
        // name codename + "_background".
        if (assetBundle == null)
        {
            sprite = StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], songCodeName + "_background");
        }
        else
        {
            sprite = assetBundle.LoadAsset<Sprite>(songCodeName + "_background");
        }

        
        if (sprite != null)
        {
            // The sprite swap is appended after the fade-out so the change happens while the image
            // is invisible.
            sequence.AppendCallback(() =>
            {
                imageSongBackground.sprite = sprite;
            });

            // When the home banner is showing, the background stays hidden here and Update fades
            // it in once the scroll passes the threshold.
            if (showSongImage)
                sequence.Append(imageSongCanvasGroup.DOFade(1, 0.3f).SetEase(Ease.OutSine));
        }
    }

    private void Start()
    {
        // Must be read before any scrolling so Update's distance starts at zero.
        startingY = scrollRect.content.anchoredPosition.y;
        loadingAnimation.SetActive(true);

        if (StateDataController.hasServerConnection)
        {

            EnableSections(true);
            menuTabs.SelectButton(0);
            GetStarPlayersData();
            GetTopSongs();
            GetLegacySongs();
            GetRandomSongs();
            GetSonglistData();
        }
        else
        {
            // Offline: the online tab buttons are hidden, tab 5 is selected and the loader is
            // hidden at once, since no fetch will hide it.
            EnableSections(false);
            menuTabs.SelectButton(5);
            loadingAnimation.SetActive(false);
        }
        // Local songs are built in both cases because they come from StateDataController.songs,
        // not from the server.
        GetLocalSongs();
    }

    /// <summary>
    /// Shows or hides the five online tab buttons; the local section has no button here and is
    /// never hidden.
    /// </summary>
    private void EnableSections(bool enable)
    {
        buttonPopularSongs.gameObject.SetActive(enable);
        buttonRecommendedSongs.gameObject.SetActive(enable);
        buttonLegacySongs.gameObject.SetActive(enable);
        buttonStarPlayers.gameObject.SetActive(enable);
        buttonNewSongs.gameObject.SetActive(enable);
    }

    public void GetLegacySongs()
    {
        Debug.Log("Processing Legacy Songs Data");
        // Only records codenames of type "legacy"; the legacy row is built later by
        // ProcessData("legacy-songs").
        StartCoroutine(SongDataManager.instance.WaitForSongsCoroutine(songs =>
        {
            legacySongCodeNames = songs.Where(s => s.type == "legacy").Select(s => s.codename).ToList();
        }));
    }

    /// <summary>
    /// async void, so failures are caught and logged here. Queries users whose dancerofweek flag is
    /// true and adds one star-player panel per document, all with the same type string.
    /// </summary>
    public async void GetStarPlayersData()
    {
        Debug.Log("Processing Star Players Data");
        try
        {
            var filter = Builders<BsonDocument>.Filter.Eq("dancerofweek", true);
            IAsyncCursor<BsonDocument> cursor = await DatabaseMongoDB.current.usersCollection.FindAsync(filter);
            List<BsonDocument> documents = await cursor.ToListAsync();

            // Iterate through each BsonDocument 
            foreach (BsonDocument document in documents)
            {
                string playerUsername = document.GetElement("username").Value.ToString();
                string type = "dancerofweek";

                GameObject starHolder = Instantiate(starPlayerPrefab, starPlayersHolder);
                starHolder.GetComponent<PanelStarPlayer>().SetPlayerData(playerUsername, type);
            }

            // Rebuilt once after all panels are added so the holder's layout reflects the new
            // children this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(starPlayersHolder.GetComponent<RectTransform>());
        } catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    #region Songs Section

    /// <summary>
    /// Requests 8 leaderboard entries and keeps at most 8 codenames; the callback also builds the
    /// top row from whatever songList holds at that moment.
    /// </summary>
    public void GetTopSongs()
    {
        Debug.Log("Processing Top Songs Data");
        GameDataManager.instance.GetLeaderboard(
            entries =>
            {
                topSongCodeNames = entries.Select(e => e.songcodename).Take(8).ToList();
                ProcessData("top-songs");
            },
            error =>
            {
                Debug.LogWarning("GetTopSongs failed: " + error);
            },
            8
        );
    }


    public void GetRandomSongs()
    {
        Debug.Log("Processing Recommended Songs Data");
        // Picks 8 codenames at random by sorting all songs on a random key; fewer songs yields
        // fewer names.
        StartCoroutine(SongDataManager.instance.WaitForSongsCoroutine(songs =>
        {
            // Shuffle and select first 8 songs
            System.Random rng = new System.Random();
            // This local randomSongs hides the field of the same name; the field used by the local
            // row is not touched.
            var randomSongs = songs.OrderBy(_ => rng.Next()).Take(8);

            // Extract code names
            randomSongCodeNames = randomSongs.Select(s => s.codename).ToList();
            Debug.Log("FOUND: " + randomSongCodeNames.Count);
        }));

    }

    #endregion Songs Section

    #region Local Songs

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount stays constant while this loop
    /// walks the children by index.
    /// </summary>
    private void GetLocalSongs()
    {
        for (int i = 0; i < localSongsHolder.childCount; i++)
        {
            Destroy(localSongsHolder.GetChild(i).gameObject);
        }

        GetLocalSongsData();
    }

    public async void GetLocalSongsData()
    {
        // The same count is used for instantiation, so SetSongData gets exactly one cover per
        // chosen song.
        randomSongs = GlobalFunctions.GetRandomElements<string, Song>(StateDataController.songs, 8);
        localSongsCovers = await AsyncInstantiation(randomSongs.Count); // Create X items
        // OnComplete also assigns localSongsCovers and starts SetSongData; the await only adds the
        // layout rebuild.
        StartCoroutine(WaitOneFrameThenRebuild());
        
    }

    AsyncInstantiateOperation<GameObject> AsyncInstantiation(int count)
    {
        // Creates count covers under localSongsHolder and hooks OnComplete to fill them.
        result = InstantiateAsync(songCoverPrefab, count, localSongsHolder.transform);
        result.completed += OnComplete;

        return result;
    }

    void OnComplete(AsyncOperation op)
    {
        Debug.Log("All objects Instantiated! ");
        localSongsCovers = ((AsyncInstantiateOperation<GameObject>)op).Result;
        StartCoroutine(SetSongData());
    }

    /// <summary>
    /// Sorts the chosen local songs by name and gives each cover a codename by index, one per frame
    /// so large rows don't stall a single frame.
    /// </summary>
    private IEnumerator SetSongData()
    {
        var resultList = randomSongs.OrderBy(data => data.Value.name).ToArray();

        int counter = 0;
        foreach (var result in resultList)
        {
            localSongsCovers[counter].GetComponent<ButtonSongInfoSetter>().SetCodeNameSong(result.Value.codeName);
            counter++;
            yield return null; // Yield each iteration to allow the method to pause
        }

        Debug.Log("Task completed!");
    }

    #endregion Local Songs

    /// <summary>
    /// Reload handler for onReloadSongs: empties the four online rows and songList before
    /// rebuilding, so a reload doesn't duplicate covers or entries.
    /// </summary>
    private void GetSonglistData()
    {
        for (int i = 0; i < newSongsHolder.childCount; i++)
        {
            Destroy(newSongsHolder.GetChild(i).gameObject);
        }

        for (int i = 0; i < popularSongsHolder.childCount; i++)
        {
            Destroy(popularSongsHolder.GetChild(i).gameObject);
        }

        for (int i = 0; i < recommendedSongsHolder.childCount; i++)
        {
            Destroy(recommendedSongsHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < legacySongsHolder.childCount; i++)
        {
            Destroy(legacySongsHolder.GetChild(i).gameObject);
        }

        songList.Clear();

        GetSongsData();
    }

    /// <summary>
    /// Converts each active song into SongData, then builds all four online rows and hides the
    /// loader; the error callback also hides the loader.
    /// </summary>
    public void GetSongsData()
    {
        Debug.Log("Processing Songs Data");
        StartCoroutine(SongDataManager.instance.WaitForSongsCoroutine(songs =>
        {
            foreach (var entry in songs.Where(s => s.status == "active"))
            {
                var data = new SongData
                {
                    songCodeName = entry.codename,
                    version = "",
                    songName = entry.songname,
                    songArtist = entry.artist,
                    season = string.IsNullOrEmpty(entry.season_codename) ? "" : entry.season_codename,
                    status = entry.status,
                    type = entry.type,
                    agetype = entry.agetype,
                    order = int.TryParse(entry.order, out int ord) ? ord : 0
                };

                songList.Add(data);
            }
            ProcessData("new-songs");
            ProcessData("top-songs");
            ProcessData("recommended-songs");
            ProcessData("legacy-songs");
            loadingAnimation.SetActive(false);
        }, error => loadingAnimation.SetActive(false)));
    }

    /// <summary>
    /// Sorts songList by order, highest first, drops mature songs unless DBManager.showMature is
    /// set, then narrows by section and creates at most 8 covers. For example, 11 eligible new
    /// songs give an 11-element resultNewSongs and 8 covers, so the 8 highest orders are shown.
    /// </summary>
    private async void ProcessData(string section)
    {
        // Sort by order, keep only active songs
        var result = songList
            .OrderByDescending(data => data.order)
            .Where(data => data.status == "active");

        if (!DBManager.showMature)
        {
            result = result.Where(data => data.agetype != "mature");
        }

            // new-songs uses this default parent and no codename filter; every other case replaces
            // it.
            Transform targetParent = newSongsHolder;
        switch (section)
        {
            case "top-songs":
                // ToList fixes the filtered set now, so later changes to topSongCodeNames don't
                // alter this row's data.
                result = result.Where(data => topSongCodeNames.Contains(data.songCodeName)).ToList();
                targetParent = popularSongsHolder;
                resultTopSongs = result.ToArray();
                var resultTopCount = (resultTopSongs.Length > 8) ? 8 : resultTopSongs.Length;
                topSongsCovers = await AsyncInstantiation(songCoverPrefab, resultTopCount, targetParent, "top");
                break;
            case "legacy-songs":
                result = result.Where(data => legacySongCodeNames.Contains(data.songCodeName)).ToList();
                targetParent = legacySongsHolder;
                resultLegacySongs = result.ToArray();
                var resultLegacyCount = (resultLegacySongs.Length > 8) ? 8 : resultLegacySongs.Length;
                legacySongsCovers = await AsyncInstantiation(songCoverPrefab, resultLegacyCount, targetParent, "legacy");
                break;
            case "new-songs":
                resultNewSongs = result.ToArray();
                var resultCount = (resultNewSongs.Length > 8) ? 8 : resultNewSongs.Length;
                newSongsCovers = await AsyncInstantiation(songCoverPrefab, resultCount, targetParent, "new");
                break;
            case "recommended-songs":
                result = result.Where(data => randomSongCodeNames.Contains(data.songCodeName)).ToList();
                targetParent = recommendedSongsHolder;
                resultRandomSongs = result.ToArray();
                var resultRandomCount = (resultRandomSongs.Length > 8) ? 8 : resultRandomSongs.Length;
                randomSongsCovers = await AsyncInstantiation(songCoverPrefab, resultRandomCount, targetParent, "recommended");
                break;
        }
    }

    /// <summary>
    /// Same as the local overload but routes completion to the handler matching type; an unknown
    /// type creates covers with no handler to fill them.
    /// </summary>
    AsyncInstantiateOperation<GameObject> AsyncInstantiation(GameObject prefab, int count, Transform holder, string type)
    {
        instResult = InstantiateAsync(prefab, count, holder);
        switch (type)
        {
            case "new":
                instResult.completed += OnCompleteNew;
                break;
            case "top":
                instResult.completed += OnCompleteTop;
                break;
            case "legacy":
                instResult.completed += OnCompleteLegacy;
                break;
            case "recommended":
                instResult.completed += OnCompleteRecommended;
                break;
        }
        
        return instResult;
    }

    /// <summary>
    /// Stores the finished covers and starts filling them with the new-songs data.
    /// </summary>
    void OnCompleteNew(AsyncOperation op)
    {
        Debug.Log("All objects Instantiated! ");
        newSongsCovers = ((AsyncInstantiateOperation<GameObject>)op).Result;
        StartCoroutine(SetSongsInfo("new"));
    }

    void OnCompleteTop(AsyncOperation op)
    {
        Debug.Log("All objects Instantiated! ");
        topSongsCovers = ((AsyncInstantiateOperation<GameObject>)op).Result;
        StartCoroutine(SetSongsInfo("top"));
    }
    void OnCompleteLegacy(AsyncOperation op)
    {
        Debug.Log("All objects Instantiated! ");
        legacySongsCovers = ((AsyncInstantiateOperation<GameObject>)op).Result;
        StartCoroutine(SetSongsInfo("legacy"));
    }

    void OnCompleteRecommended(AsyncOperation op)
    {
        Debug.Log("All objects Instantiated! ");
        randomSongsCovers = ((AsyncInstantiateOperation<GameObject>)op).Result;
        StartCoroutine(SetSongsInfo("recommended"));
    }

    /// <summary>
    /// Pairs section data with covers by index, marking songs of type "vip", and stops when covers
    /// run out. An unknown type leaves both lists empty, so nothing is set.
    /// </summary>
    private IEnumerator SetSongsInfo(string type)
    {
        List<SongData> sortedResults = new List<SongData>();
        List<GameObject> covers = new List<GameObject>();
        switch (type)
        {
            case "new":
                sortedResults = resultNewSongs.ToList();
                covers = newSongsCovers.ToList();
                break;
            case "top":
                sortedResults = resultTopSongs.ToList();
                covers = topSongsCovers.ToList();
                break;
            case "legacy":
                sortedResults = resultLegacySongs.ToList();
                covers = legacySongsCovers.ToList();
                break;
            case "recommended":
                sortedResults = resultRandomSongs.ToList();
                covers = randomSongsCovers.ToList();
                break;
        }

        int counter = 0;
        foreach (var result in sortedResults)
        {
            if (counter >= covers.Count)
                break;

            bool isVipSong = false;
            if (result.type == "vip")
            {
                isVipSong = true;
            }

            covers[counter].GetComponent<ButtonSongInfoSetter>().SetSongInfo(result.songCodeName, result.songName, result.season, isVipSong);
            counter++;
            // One cover per frame keeps setup spread across frames.
            yield return null; // Yield each iteration to allow the method to pause
        }

        // Rebuilds layout after the last cover so the rows size to their filled content.
        StartCoroutine(WaitOneFrameThenRebuild());
        Debug.Log("Task completed!");
    }

    /// <summary>
    /// Waits until the end of the frame so the new covers exist, then rebuilds the new-songs and
    /// local rows and their parents; the other holders are not rebuilt here.
    /// </summary>
    IEnumerator WaitOneFrameThenRebuild()
    {
        yield return new WaitForEndOfFrame(); 
        LayoutRebuilder.ForceRebuildLayoutImmediate(newSongsHolder.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(newSongsHolder.transform.parent.GetComponent<RectTransform>());

        LayoutRebuilder.ForceRebuildLayoutImmediate(localSongsHolder.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(localSongsHolder.transform.parent.GetComponent<RectTransform>());
    }

    // Update is called once per frame
    void Update()
    {
        // Calculate how far the ScrollView has moved
        float distanceMoved = Mathf.Abs(scrollRect.content.anchoredPosition.y - startingY);

        // Update the target alpha value based on the distance moved
        if (!showSongImage)
        {
            // For example, with fadeOutDistance 200 and 50 units scrolled the target is 0.75; the
            // alpha moves toward it by deltaTime * fadeSpeed of the gap each frame.
            targetAlpha = 1 - Mathf.Clamp01(distanceMoved / fadeOutDistance);
            imageCanvasGroup.alpha = Mathf.Lerp(imageCanvasGroup.alpha, targetAlpha, Time.deltaTime * fadeSpeed);

            // Past the threshold the home banner fades out and the song background fades in,
            // handing control to the else branch.
            if (distanceMoved > fadeOutDistance)
            {
                imageCanvasGroup.DOFade(0, 0.3f).SetEase(Ease.OutSine);
                imageSongCanvasGroup.DOFade(1, 0.3f).SetEase(Ease.OutSine);
                showSongImage = true;
            }
        }
        else
        {
            // Scrolling back under the threshold hides the song background; the home banner then
            // returns through the alpha lerp above.
            if (distanceMoved < fadeOutDistance)
            {
                showSongImage = false;
                imageSongCanvasGroup.DOFade(0, 0.3f).SetEase(Ease.OutSine);
            }
        }
    }

    /// <summary>
    /// Per-song record built in GetSongsData; version is always empty and season is empty when the
    /// source has none.
    /// </summary>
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

}
