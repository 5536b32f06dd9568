/*
 * Scans the SongPacks folder for .songpack asset bundles, reads the JSON metadata inside each, and
 * builds one menu cover per pack. GenerateSongPackList runs the whole pass, either on
 * onLoadedSongs or on enable when StateDataController asks for a reload. It unloads all cached
 * bundles, then refills StateDataController's path, code-name and pack dictionaries through
 * ReadBundleData and AddSongPackToList. Covers are created in name order and queued, and
 * NextSongPack gives them their data one per call. jdSongPackList holds the most recently parsed
 * pack, which GetSongPackColor and GetSongPackData report.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System;
using UnityEngine.UI;

public class BundleSongPacksReader : MonoBehaviour
{
    [SerializeField] private string assetName = "songpackdata";

    /// <summary>
    /// Filled by GenerateSongPackList with the full path of each found .songpack file.
    /// </summary>
    [SerializeField] private string[] songPackCodeName;

    public List<SongPack> songpackItem = new List<SongPack>();

    public SongPackList jdSongPackList = new SongPackList();

    /// <summary>
    /// Set once GenerateSongPackCovers has started the NextSongPack chain, so it starts it only
    /// once. NextSongPack clears it when the queue runs dry, and a new scan resets it.
    /// </summary>
    private bool isLoading = false;

    [SerializeField] private GameObject songPackCoverPrefab;

    [SerializeField] private GameObject songPacksHolder;

    [SerializeField] GameObject songpackListObject;

    private Queue<GameObject> songPacksToLoad = new Queue<GameObject>();

    /// <summary>
    /// JsonUtility fills fields by name, so these must match the keys in the bundle's JSON.
    /// </summary>
    [System.Serializable]
    public class SongPackData
    {
        public string songPackCodeName;
        public string songPackName;
        public string songPackDescription;
        public string menuColor;
        public string tagsMadeBy;
        public string[] songCodes;
    }

    /// <summary>
    /// JsonUtility needs an object at the top level, so entries are read from its songpackdata
    /// array; only element 0 is ever used.
    /// </summary>
    [System.Serializable]
    public class SongPackList
    {
        public SongPackData[] songpackdata;
    }

    public TextAsset songPackListJSON;

    void Start()
    {
        MenuEvents.current.onLoadedSongs += GenerateSongPackList;
        MenuEvents.current.onLoadNextSongPack += NextSongPack;
    }

    private void OnEnable()
    {
        // Runs a reload requested while this object was inactive, then clears the flag so it
        // happens once.
        if (StateDataController.shouldReloadSongPacks)
        {
            GenerateSongPackList();
            StateDataController.shouldReloadSongPacks = false;
        }
    }

    private void OnDestroy()
    {
        MenuEvents.current.onLoadedSongs -= GenerateSongPackList;
        MenuEvents.current.onLoadNextSongPack -= NextSongPack;
    }

    // Generate the song list in the home page
    public void GenerateSongPackList()
    {
        // ClearItemList empties the dictionaries first, so each file found below is loaded from
        // disk rather than reused.
        ClearItemList();

        songPacksToLoad.Clear();      // Clears the queue
        isLoading = false;  // Resets variable state


        string modsPath = Path.Combine(StateDataController.dataPath, "SongPacks");

        if (!Directory.Exists(modsPath))
        {
            Debug.Log("Directory doesn't exists, creating 'songs' folder");
            Directory.CreateDirectory(modsPath);
        }

        // Any failure, such as a bundle without the metadata asset, is only logged, and the covers
        // and the LoadedSongPacks event for that pass are skipped.
        try
        {
            string[] files = Directory.GetFiles(modsPath + "/", "*.songpack");     // Finds all the bundles

            Array.Resize(ref songPackCodeName, files.Length);     // Resizes the array to have the correct number of songs

            if (files.Length != 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    songPackCodeName[i] = files[i]; // Adds every file found into an array

                    ReadBundleData(songPackCodeName[i]);

                }
            }

            Debug.Log("Files found: " + files.Length);

            GenerateSongPackCovers();

            MenuEvents.current.LoadedSongPacks();
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    private void GenerateSongPackCovers()
    {
        // Destroyed covers stay in the hierarchy until the current update ends, which is why the
        // layout rebuild waits for the end of the frame.
        ClearSongPackCovers();

        // Sorted by display name: packs named "Beta" and "Alpha" get covers in the order Alpha,
        // Beta, and they load in that order.
        foreach (var songpack in StateDataController.songPacks.OrderBy(data => data.Value.name).ToArray())
        {

            GameObject go = Instantiate(songPackCoverPrefab, songPacksHolder.transform);
            go.GetComponent<ButtonSongPackInfoSetter>().SetCodeNameSongPack(songpack.Value.codeName);
            songPacksToLoad.Enqueue(go);
        }

        // Load first song pack only ONCE
        if (!isLoading)
        {
            Debug.Log("Loading Song Pack Assets");
            NextSongPack();
            isLoading = true;
        }

        StartCoroutine(WaitOneFrameThenRebuild());
    }

    /// <summary>
    /// Each call hands one queued cover its data. Walking the whole queue needs further calls, such
    /// as through onLoadNextSongPack.
    /// </summary>
    public void NextSongPack()
    {
        if (songPacksToLoad.Count == 0)
        {
            Debug.Log("There's no song packs on the queue");
            isLoading = false;
            return;
        }

        GameObject currentSongPackGO = songPacksToLoad.Dequeue();
        
        // Gets the script from the instantiated song pack
        ButtonSongPackInfoSetter setter = currentSongPackGO.GetComponent<ButtonSongPackInfoSetter>();

        // Creates the thumbnail
        setter.LoadSongPackData();

    }

    private IEnumerator WaitOneFrameThenRebuild()
    {
        // The holder is rebuilt before its parent, so the parent lays out using the holder's new
        // size.
        yield return new WaitForEndOfFrame();
        // Forces refresh
        LayoutRebuilder.ForceRebuildLayoutImmediate(songPacksHolder.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(songPacksHolder.transform.parent.GetComponent<RectTransform>());
    }


    private void ClearSongPackCovers()
    {
        // Destroying by index works because Destroy leaves children in place until the frame ends,
        // so childCount does not shrink during the loop.
        for (int i = 0; i < songPacksHolder.transform.childCount; i++)
        {
            Destroy(songPacksHolder.transform.GetChild(i).gameObject);
        }
    }

    // Read the bundle data
    private void ReadBundleData(string dataPath)
    {
        // Reuses a bundle cached for this path, otherwise loads it from disk, then registers it
        // under the first JSON entry's code name.
        AssetBundle bundle = null;
        if (!StateDataController.dataPathToCodenameSongPack.ContainsKey(dataPath))
        {
            bundle = AssetBundle.LoadFromFile(dataPath);
        }
        else
        {
            if (StateDataController.dataPathToCodenameSongPack.TryGetValue(dataPath, out string codename))
                StateDataController.songPackCodeNameToAssetBundle.TryGetValue(codename, out bundle);
        }

        if (bundle != null)
        {
            songPackListJSON = bundle.LoadAsset<TextAsset>(assetName);
            jdSongPackList = JsonUtility.FromJson<SongPackList>(songPackListJSON.text);

            // The first bundle seen for a code name wins. A different bundle with the same code
            // name is unloaded with Unload(false) and its path is not recorded. For example, if
            // a.songpack and b.songpack both declare X, only a's bundle and metadata remain.
            if (!StateDataController.songPackCodeNameToAssetBundle.ContainsKey(jdSongPackList.songpackdata[0].songPackCodeName))
            {
                StateDataController.songPackCodeNameToAssetBundle.Add(jdSongPackList.songpackdata[0].songPackCodeName, bundle);
                StateDataController.dataPathToCodenameSongPack.Add(dataPath, jdSongPackList.songpackdata[0].songPackCodeName);
            }
            else if (StateDataController.songPackCodeNameToAssetBundle[jdSongPackList.songpackdata[0].songPackCodeName] != bundle)
            {
                bundle.Unload(false);
            }

            AddSongPackToList();
        }
    }

    // Instantiate the object
    public void AddSongPackToList()
    {
        // Copies the last parsed bundle's first entry; the ContainsKey check below keeps an
        // existing pack with the same code name.
        SongPack songPackItem = new SongPack();
        songPackItem.codeName = jdSongPackList.songpackdata[0].songPackCodeName;
        songPackItem.name = jdSongPackList.songpackdata[0].songPackName;
        songPackItem.color = jdSongPackList.songpackdata[0].menuColor;
        songPackItem.description = jdSongPackList.songpackdata[0].songPackDescription;
        songPackItem.tagMadeBy = jdSongPackList.songpackdata[0].tagsMadeBy;
        songPackItem.songCodes = jdSongPackList.songpackdata[0].songCodes;

        if (!StateDataController.songPacks.ContainsKey(jdSongPackList.songpackdata[0].songPackCodeName))
            StateDataController.songPacks.Add(jdSongPackList.songpackdata[0].songPackCodeName, songPackItem);
    }

    public void ClearItemList()
    {
        // Unload(true) also destroys assets already loaded from each bundle, before the three
        // dictionaries and the covers are cleared.
        foreach (AssetBundle bundle in StateDataController.songPackCodeNameToAssetBundle.Values)
        {
            if (bundle != null)
                bundle.Unload(true);
        }
        StateDataController.dataPathToCodenameSongPack.Clear();
        StateDataController.songPackCodeNameToAssetBundle.Clear();
        StateDataController.songPacks.Clear();

        for (int i = 0; i < songPacksHolder.transform.childCount; i++)
        {
            Destroy(songPacksHolder.transform.GetChild(i).gameObject);
        }
    }

    public Color GetSongPackColor()
    {
        Color songPackColor = Color.gray;
        // Prefixes "#" so a stored hex like "FF8800" parses as "#FF8800"; an unparsable value
        // leaves the gray default.
        if (ColorUtility.TryParseHtmlString("#" + jdSongPackList.songpackdata[0].menuColor, out Color newColor))
        {
            songPackColor = newColor;
        }
        return songPackColor;
    }

    /// <summary>
    /// Returns the most recently parsed pack, not one chosen by code name.
    /// </summary>
    public SongPackData GetSongPackData()
    {
        return jdSongPackList.songpackdata[0];
    }
}
