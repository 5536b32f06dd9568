/*
 * Scans the Songs folder under the shared data path for .bundle and .zip song packages, reads the
 * songdata JSON from each, and registers one Song per code name in the shared StateDataController
 * maps. Bundles stay loaded and are cached by code name, while zips are recorded by file path with
 * a null bundle entry. After the scan, cover buttons and search-bar entries are instantiated
 * asynchronously, one per registered song, and coroutines then give each an alphabetically ordered
 * code name and a parent holder. The readers pass their parsed result through the jdSongList
 * field, so AddSongToList, GetSongColor and GetSongData see only the most recently read file.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.IO.Compression;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

public class BundleSongsReader : MonoBehaviour
{
    // All data path
    [SerializeField] private List<string> songPath;
    private Queue<GameObject> songsToLoad = new Queue<GameObject>();
    private bool isLoading = false;

    // File paths and prefabs
    [SerializeField] private string assetName = "songdata";
    /// <summary>
    /// Cloned once per song under songsHolder; the prefab needs a ButtonSongInfoSetter component
    /// because SetParents reads it from every clone.
    /// </summary>
    [SerializeField] private GameObject songCoverPrefab;
    [SerializeField] private GameObject songsHolder;
    /// <summary>
    /// Receives the covers whose code name is in the current profile's favorites; all other covers
    /// go to songsHolder.
    /// </summary>
    [SerializeField] private GameObject favoriteSongsHolder;
    [SerializeField] private GameObject songListObject;
    [SerializeField] private GameObject addSongsButtonPrefab;
    /// <summary>
    /// Cloned once per song under seachHolder for the search bar; it also needs a
    /// ButtonSongInfoSetter component.
    /// </summary>
    [SerializeField] private GameObject songCoverFastPrefab;
    [SerializeField] private GameObject seachHolder;
    private MotionDataReader motionDataReader;

    public List<Song> songItem = new List<Song>();
    public TextAsset songListJSON;
    /// <summary>
    /// Holds the list parsed from the most recent file; AddSongToList reads songdata[0] from it, so
    /// each parse must be followed by its own AddSongToList before the next file is parsed.
    /// </summary>
    public SongList jdSongList = new SongList();
    /// <summary>
    /// Index i holds the cover for the i-th song in name order, as bound in SetParents.
    /// </summary>
    public GameObject[] coverObjects;
    private AsyncInstantiateOperation<GameObject> result;
    private AsyncInstantiateOperation<GameObject> resultSearch;

    void Start()
    {
        // Any reload request raised through MenuEvents rebuilds the whole list; OnDestroy removes
        // this handler again.
        MenuEvents.current.onReloadSongs += GenerateSongList;
    }

    private void OnEnable()
    {
        // On the first enable this runs before Start; clearing the flag keeps later enables from
        // rescanning unless something sets it again.
        if(StateDataController.shouldReloadSongs)
        {
            GenerateSongList();
            StateDataController.shouldReloadSongs = false;
        }
    }

    private void OnDestroy()
    {
        MenuEvents.current.onReloadSongs -= GenerateSongList;
    }

    public void GenerateSongList()
    {
        // Clearing the shared maps and unloading bundles first makes every file below be read
        // fresh.
        ClearItemList();
        songsToLoad.Clear();
        songPath.Clear();
        isLoading = false;

        string fileFolder = Path.Combine(StateDataController.dataPath, "Songs");

        // CREATE THE SONG FOLDER IF IT DOESNT EXIST
        if (!Directory.Exists(fileFolder))
        {
            Debug.Log("Directory doesn't exists, creating 'songs' folder");
            Directory.CreateDirectory(fileFolder);
        }
        
        try
        {
            // SEARCH FOR BUNDLE FILES
            List<string> files = Directory.GetFiles(fileFolder + "/", "*.bundle").ToList();

            // SEARCH FOR ZIP FILES
            List<string> zipFiles = Directory.GetFiles(fileFolder + "/", "*.zip").ToList();
            // Bundles come before zips in the list, so when a bundle and a zip share a code name,
            // the bundle's entry is the one kept.
            files.AddRange(zipFiles);

            foreach (string file in files)
            {
                try
                {
                    // The path is recorded even if reading the file fails below.
                    songPath.Add(file);
                    if (Path.GetExtension(file) == ".bundle")
                    {
                        ReadBundleData(file);
                    }
                    else if (Path.GetExtension(file) == ".zip")
                    {
                        ReadZipData(file);
                    }
                }
                catch
                {
                    // Any exception from one file, including a rethrown JSON failure, only shows
                    // this dialog; the loop goes on with the next file.
                    string dialogTitle = "Errors were found in this bundle/zip file:\n" + Path.GetFileName(file);
                    PopupsHandler.current.ShowErrorWindow(dialogTitle, "OK", CloseWindow);
                }
            }

            Debug.Log("Files found: " + files.Count.ToString());
            // Runs even when no files were found, so the holders are still cleared and the
            // add-songs button is still created.
            GenerateSongCovers();
        }
        catch(System.Exception ex)
        {
            // Reached for folder-level failures such as GetFiles throwing; in that case no covers
            // are generated.
            Debug.LogError(ex);
        }
    }

    void CloseWindow(DialogWindowComponent dialog)
    {
        // Expects an AudioSource on the dialog object; its sound starts before the window is
        // closed.
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    async void GenerateSongCovers() // Generate the Song Covers
    {
        ClearSongCovers();

        if (StateDataController.songs.Count > 0)
        {
            // Both batches are awaited in turn; their completed callbacks also store the arrays
            // and start the coroutines that bind code names.
            this.coverObjects = await AsyncInstantiation(StateDataController.songs.Count);
            StateDataController.searchSongs = await AsyncInstantiationSearchBar(StateDataController.songs.Count);
        }

        // Awaited after the covers, so the add-songs button is created only once both batches have
        // finished.
        await InstantiateAsync(addSongsButtonPrefab, songsHolder.transform);

        StartCoroutine(WaitOneFrameThenRebuild());
        MenuEvents.current.LoadedSongs();
    }

    AsyncInstantiateOperation<GameObject> AsyncInstantiation(int count)
    {
        // Create multiple instances asynchronously
        result = InstantiateAsync(songCoverPrefab, count, songsHolder.transform);
        // The handler fires once all count clones exist; count equals songs.Count, which
        // SetParents relies on when it indexes coverObjects.
        result.completed += OnComplete;

        return result;
    }

    AsyncInstantiateOperation<GameObject> AsyncInstantiationSearchBar(int count)
    {
        // Create multiple instances asynchronously
        resultSearch = InstantiateAsync(songCoverFastPrefab, count, seachHolder.transform);
        resultSearch.completed += OnCompleteSearch;

        return resultSearch;
    }

    private void OnComplete(AsyncOperation op)
    {
        Debug.Log("All objects Instantiated! ");
        coverObjects = ((AsyncInstantiateOperation<GameObject>)op).Result;
        StartCoroutine(SetParents());
    }

    private void OnCompleteSearch(AsyncOperation op)
    {
        Debug.Log("All objects Instantiated! ");
        StateDataController.searchSongs = ((AsyncInstantiateOperation<GameObject>)op).Result;
        StartCoroutine(SetDataSearch());
    }

    private IEnumerator SetParents()
    {
        // Sorting by display name decides which cover gets which song, and SetDataSearch uses the
        // same order. For names Zebra and Apple, coverObjects[0] gets Apple's code name.
        KeyValuePair<string, Song>[] songsDictionary = StateDataController.songs.OrderBy(data => data.Value.name).ToArray();
        HashSet<string> favoriteSongs = new HashSet<string>();

        // Without any saved profile the favorites set stays empty and every cover goes to
        // songsHolder.
        if(DataPersistanceManager.instance.GetAllProfilesGameData().Count > 0)
        {
            favoriteSongs = DataPersistanceManager.instance.GetCurrentGameData().favoriteSongs;
        }

        int i = 0;
        foreach (var data in songsDictionary)
        {
            GameObject parent = favoriteSongs.Contains(data.Value.codeName) ? favoriteSongsHolder.gameObject : songsHolder.gameObject;
            coverObjects[i].transform.parent = parent.transform;
            coverObjects[i].GetComponent<ButtonSongInfoSetter>().SetCodeNameSong(data.Value.codeName);
            i++;
            // Yielding spreads the binding over frames, one cover per frame.
            yield return null;
        }
        

        Debug.Log("Task completed!");
    }

    private IEnumerator SetDataSearch()
    {
        KeyValuePair<string, Song>[] songsDictionary = StateDataController.songs.OrderBy(data => data.Value.name).ToArray();

        Debug.Log("TOTAL SONGS: " + songsDictionary.Length);

        int i = 0;
        foreach (var data in songsDictionary)
        {
            // Each search entry is re-parented to seachHolder and bound in the same name order as
            // the covers.
            StateDataController.searchSongs[i].transform.parent = seachHolder.transform;
            StateDataController.searchSongs[i].GetComponent<ButtonSongInfoSetter>().SetCodeNameSong(data.Value.codeName);
            Debug.Log("Assigned code: " + data.Value.codeName);
            i++;
            yield return null;
        }


        Debug.Log("Task completed!");
    }

    private IEnumerator WaitOneFrameThenRebuild()
    {
        yield return new WaitForEndOfFrame();
        // Rebuilding each holder before its parent lets the parent's size follow the holder's new
        // content.
        LayoutRebuilder.ForceRebuildLayoutImmediate(songsHolder.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(songsHolder.transform.parent.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(seachHolder.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(seachHolder.transform.parent.GetComponent<RectTransform>());
    }

    void ClearSongCovers()
    {
        
        // Destroy is deferred to the end of the frame, so childCount stays fixed and the index
        // loop reaches every child.
        for (int i = 0; i < favoriteSongsHolder.transform.childCount; i++)
        {
            Destroy(favoriteSongsHolder.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < songsHolder.transform.childCount; i++)
        {
            Destroy(songsHolder.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < seachHolder.transform.childCount; i++)
        {
            Destroy(seachHolder.transform.GetChild(i).gameObject);
        }
        
    }

    void ReadBundleData(string dataPath)
    {
        AssetBundle jdSongData = null;

        // A path that is already mapped reuses the bundle cached under its code name instead of
        // loading the file again.
        if (!StateDataController.dataPathToCodename.ContainsKey(dataPath))
        {
            // A null result is reported as a bad file, and nothing is registered for it.
            jdSongData = AssetBundle.LoadFromFile(dataPath);

            if (jdSongData == null)
            {
                string dialogTitle = "Errors were found in this bundle/zip file:\n" + Path.GetFileName(dataPath);
                PopupsHandler.current.ShowErrorWindow(dialogTitle, "OK", CloseWindow);
                return;
            }
        }
        else
        {
            string codename;
            if(StateDataController.dataPathToCodename.TryGetValue(dataPath, out codename))
            {
                StateDataController.songCodeNameToAssetBundle.TryGetValue(codename, out jdSongData);
            }

        }

        if (jdSongData != null)
        {
            // Loads the TextAsset named by assetName; if it is missing, both parse attempts below
            // throw and the error reaches the per-file handler in GenerateSongList.
            songListJSON = jdSongData.LoadAsset<TextAsset>(assetName);

            try
            {
                // Plain JSON is tried first; if FromJson throws, the text is passed through
                // EncryptDecryptJson and parsed again.
                jdSongList = JsonUtility.FromJson<SongList>(songListJSON.text);
            }
            catch
            {
                try
                {
                    string decryptedJson = StateDataController.EncryptDecryptJson(songListJSON.text);
                    jdSongList = JsonUtility.FromJson<SongList>(decryptedJson);
                }
                catch
                {
                    Debug.Log("Songdata JSON is not correct");
                    // Rethrows so that GenerateSongList shows the error dialog for this file.
                    throw;
                }
            }

            // JSON IS WITHOUT DATA WE CANT READ IT
            if (jdSongList.songdata == null)
            {
                // A songdata that comes back null ends the read with no song added and no dialog.
                Debug.Log("Incorrect data in songdata");
                return;
            }

            string songCodeName = "";

            // Only the first songdata entry is used, and an empty array throws here and is
            // reported as a bad file. songCodeName wins over vipCodeName; if both are null, the
            // key stays empty.
            if (jdSongList.songdata[0].songCodeName != null)
            {
                songCodeName = jdSongList.songdata[0].songCodeName;
            }
            else if (jdSongList.songdata[0].vipCodeName != null)
            {
                songCodeName = jdSongList.songdata[0].vipCodeName;
            }

            // The first file to claim a code name keeps it; a later duplicate still reaches
            // AddSongToList, which also keeps the existing Song.
            if (!StateDataController.songCodeNameToAssetBundle.ContainsKey(songCodeName))
            {
                StateDataController.songCodeNameToAssetBundle.Add(songCodeName, jdSongData);
                StateDataController.dataPathToCodename.Add(dataPath, songCodeName);
            }

            AddSongToList(true);
        }
    }

    void ReadZipData(string dataPath)
    {
        // ARE WE GOING TO READ THE SONG AGAIN
        if (!StateDataController.dataPathToCodename.ContainsKey(dataPath))
        {
            // READ THE ZIP FILE
            using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(dataPath))
            {
                // SEARCH THE JSON FILE
                var assetSongListInfo = assetName + ".json";
                // entry.Name is the file name without folders, so a songdata.json at any depth
                // matches, in any letter case.
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.Name.Equals(assetSongListInfo, System.StringComparison.OrdinalIgnoreCase))
                    {
                        using (StreamReader reader = new StreamReader(entry.Open()))
                        {
                            string reading = reader.ReadToEnd();
                            try
                            {
                                jdSongList = JsonUtility.FromJson<SongList>(reading);
                            }
                            catch
                            {
                                try
                                {
                                    reading = StateDataController.EncryptDecryptJson(reading);
                                    jdSongList = JsonUtility.FromJson<SongList>(reading);
                                }
                                catch
                                {
                                    Debug.Log("Songdata JSON is not correct");
                                    throw;
                                }
                            }
                            
                            // JSON IS WITHOUT DATA WE CANT READ IT
                            if (jdSongList.songdata == null)
                            {
                                Debug.Log("Incorrect data in songdata");
                                // Returning here leaves the whole method, and the using block
                                // disposes the archive.
                                return;
                            }

                            string songCodeName = "";

                            if (jdSongList.songdata[0].songCodeName != null)
                            {
                                songCodeName = jdSongList.songdata[0].songCodeName;
                            }
                            else if (jdSongList.songdata[0].vipCodeName != null)
                            {
                                songCodeName = jdSongList.songdata[0].vipCodeName;
                            }

                            if (!StateDataController.songCodeNameToAssetBundle.ContainsKey(songCodeName))
                            {
                                // A null bundle marks the song as zip-based, and its archive path
                                // is kept in songCodeNameToZipPath.
                                StateDataController.songCodeNameToAssetBundle.Add(songCodeName, null);
                                StateDataController.songCodeNameToZipPath.Add(songCodeName, dataPath);
                                StateDataController.dataPathToCodename.Add(dataPath, songCodeName);
                            }

                            Debug.Log("ADDED ZIP FILE: " + songCodeName);
                            // Each matching entry adds a song, so an archive holding two
                            // songdata.json files runs this twice.
                            AddSongToList(false);
                        }
                    }
                }
            }
        }
    }

    public void AddSongToList(bool isBundleSong)
    {
        Song currentSong = new Song();

        // Fill the song with the correct data
        string songCodeName = "";

        // Reads the shared jdSongList, so this must run right after the file it describes was
        // parsed.
        if (jdSongList.songdata[0].songCodeName != null)
        {
            currentSong.codeName = jdSongList.songdata[0].songCodeName;
            currentSong.isVipSong = false;
            songCodeName = jdSongList.songdata[0].songCodeName;
        }
        else if (jdSongList.songdata[0].vipCodeName != null)
        {
            currentSong.codeName = jdSongList.songdata[0].vipCodeName;
            currentSong.isVipSong = true;
            songCodeName = jdSongList.songdata[0].vipCodeName;
        }

        currentSong.isBundleSong = isBundleSong;
        currentSong.name = jdSongList.songdata[0].songName;
        currentSong.artist = jdSongList.songdata[0].artist;
        currentSong.color = jdSongList.songdata[0].menuColor;
        currentSong.secondaryColor = jdSongList.songdata[0].menuSecondaryColor;
        currentSong.lyricsColor = jdSongList.songdata[0].lyricsColor;
        currentSong.bpm = jdSongList.songdata[0].bpm;
        currentSong.players = jdSongList.songdata[0].players;
        currentSong.coaches = jdSongList.songdata[0].coaches;
        currentSong.coachesLevel = jdSongList.songdata[0].coachesLevel;
        currentSong.difficulty = jdSongList.songdata[0].difficulty;
        currentSong.lyricsType = jdSongList.songdata[0].lyricsType;
        currentSong.version = jdSongList.songdata[0].version;
        currentSong.tagsOther = jdSongList.songdata[0].tags;
        currentSong.tagGame = jdSongList.songdata[0].tagGame;
        currentSong.tagsArtist = jdSongList.songdata[0].tagsArtist;
        currentSong.tagsMadeBy = jdSongList.songdata[0].tagsMadeBy;
        currentSong.tagsPerformance = jdSongList.songdata[0].tagsPerformance;
        currentSong.tagsChoreo = jdSongList.songdata[0].tagsChoreo;
        currentSong.tagsPictos = jdSongList.songdata[0].tagsPictos;
        currentSong.tagsAssets = jdSongList.songdata[0].tagsAssets;
        currentSong.tagsEditing = jdSongList.songdata[0].tagsEditing;

        // Builds one space-separated search string. With code name A, name B, artist C, tagGame D
        // and coaches [E, F], tags reads "A B C D E F" before the other tag arrays are appended; a
        // null string field adds an empty word.
        currentSong.tags = currentSong.codeName + " " + currentSong.name + " " + currentSong.artist + " " + currentSong.tagGame;

        if(jdSongList.songdata[0].coaches != null)
        {
            foreach(var item in jdSongList.songdata[0].coaches)
            {
                currentSong.tags += " " + item;
            }
        }

        if (jdSongList.songdata[0].tags != null)
        {
            foreach (var item in jdSongList.songdata[0].tags)
            {
                currentSong.tags += " " + item;
            }
        }

        if (jdSongList.songdata[0].tagsArtist != null)
        {
            foreach (var item in jdSongList.songdata[0].tagsArtist)
            {
                currentSong.tags += " " + item;
            }
        }

        if (jdSongList.songdata[0].tagsMadeBy != null)
        {
            foreach (var item in jdSongList.songdata[0].tagsMadeBy)
            {
                currentSong.tags += " " + item;
            }
        }

        if (jdSongList.songdata[0].tagsPerformance != null)
        {
            foreach (var item in jdSongList.songdata[0].tagsPerformance)
            {
                currentSong.tags += " " + item;
            }
        }

        if (jdSongList.songdata[0].tagsChoreo != null)
        {
            foreach (var item in jdSongList.songdata[0].tagsChoreo)
            {
                currentSong.tags += " " + item;
            }
        }

        if (jdSongList.songdata[0].tagsPictos != null)
        {
            foreach (var item in jdSongList.songdata[0].tagsPictos)
            {
                currentSong.tags += " " + item;
            }
        }

        if (jdSongList.songdata[0].tagsAssets != null)
        {
            foreach (var item in jdSongList.songdata[0].tagsAssets)
            {
                currentSong.tags += " " + item;
            }
        }

        if (jdSongList.songdata[0].tagsEditing != null)
        {
            foreach (var item in jdSongList.songdata[0].tagsEditing)
            {
                currentSong.tags += " " + item;
            }
        }

        Debug.Log("Tags for " + songCodeName + ": " + currentSong.tags);

        // MotionDataReader must sit on this same GameObject.
        motionDataReader = GetComponent<MotionDataReader>();
        // One move count per player; players of 0 gives an empty array and skips the loop.
        currentSong.movesCount = new int[jdSongList.songdata[0].players];

        for (int i = 0; i < jdSongList.songdata[0].players; i++)
        {
            // Parse data
            motionDataReader.SetSongToLoad(songCodeName, i.ToString());
            currentSong.movesCount[i] = motionDataReader.GetTotalMoves();
        }

        // Keeps the first Song stored under a code name.
        if (!StateDataController.songs.ContainsKey(songCodeName))
        {
            StateDataController.songs.Add(songCodeName, currentSong);
        }
    }

    public void ClearItemList()
    {

        // Emptying these maps makes the next reads treat every path as new.
        StateDataController.dataPathToCodename.Clear();
        StateDataController.songCodeNameToAssetBundle.Clear();
        StateDataController.songCodeNameToZipPath.Clear();
        StateDataController.songs.Clear();

        // Passing true also unloads the objects loaded from the bundles, so a rescan can load the
        // same files again.
        AssetBundle.UnloadAllAssetBundles(true);

        // Only songsHolder is emptied here; GenerateSongCovers later clears the favorites and
        // search holders as well.
        for (int i = 0; i < songsHolder.transform.childCount; i++)
        {
            Destroy(songsHolder.transform.GetChild(i).gameObject);
        }
    }

    public Color GetSongColor()
    {
        Color colorOut = Color.gray;

        // A hash is prepended to menuColor, so ff0000 parses as red; if parsing fails, the gray
        // default is returned.
        if (ColorUtility.TryParseHtmlString("#" + jdSongList.songdata[0].menuColor, out Color colorToSet))
        {
            colorOut = colorToSet;
        }

        return colorOut;
    }

    public SongData GetSongData()
    {
        // Returns the first entry of the most recently parsed file, so a read with at least one
        // entry must come first.
        return jdSongList.songdata[0];
    }

    /// <summary>
    /// JsonUtility maps fields by name, so renaming a field stops it from being read from existing
    /// songdata files.
    /// </summary>
    [System.Serializable]
    public class SongData
    {
        public string songCodeName;
        public string vipCodeName;
        public string songName;
        public string artist;
        public int bpm;
        public int difficulty;
        public int lyricsType;
        public string menuColor;
        public string menuSecondaryColor;
        public string lyricsColor;
        public int players;
        public string[] coaches = null;
        public int[] coachesLevel = null;
        public int version;
        public string[] tags = null;
        public string tagGame;
        public string[] tagsArtist = null;
        public string[] tagsMadeBy = null;
        public string[] tagsPerformance = null;
        public string[] tagsChoreo = null;
        public string[] tagsPictos = null;
        public string[] tagsAssets = null;
        public string[] tagsEditing = null;
    }

    [System.Serializable]
    public class SongList
    {
        public SongData[] songdata;
    }
}
