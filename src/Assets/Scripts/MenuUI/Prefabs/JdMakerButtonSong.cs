/*
 * Fills one song carousel button from a song's files, given as paths keyed by kind such as
 * "songdata", "title", "cover", "cover_blur" and "covercoach". SetSongInfo stores the paths and
 * starts SetData without awaiting it. SetData starts the JSON coroutine, loads the four images
 * concurrently with default sprites for any that fail, then waits for the coroutine's
 * songDataLoaded flag before applying title and color. It ends by asking MenuEvents to load the
 * next song.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Carousel Button for the Song Selector Scene
/// </summary>
[AddComponentMenu("MenuUI/JdMakerButtonSong")]
public class JdMakerButtonSong : MonoBehaviour
{
    [Serializable]
    public class SongData {
        public string songName;
        public string menuColor;
    }

    [Serializable]
    public class SongDataWrapper {
        public SongData[] songdata;
    }

    // Song info file
    public SongDataWrapper songDataFile = new SongDataWrapper();
    public Dictionary<string, string> filePaths = new Dictionary<string, string>();
    /// <summary>
    /// Reset in SetData and set by LoadJsonFile once its request ends, on success or on error;
    /// SetData waits on it.
    /// </summary>
    private bool songDataLoaded;

    // Song Covers
    [SerializeField] private Image coverImage, blurImage, coachImage, gradientColor;
    [SerializeField] private UIGradient outlineColor;

    // Titles
    [SerializeField] private TextMeshProUGUI songTitleCover;
    [SerializeField] private GameObject songTitleCoverHolder;

    /// <summary>
    /// Data Binding
    /// </summary>
    public async UniTask SetData()
    {

        string dataFile = "";
        // When the key is missing, TryGetValue replaces the empty string with null.
        filePaths.TryGetValue("songdata", out dataFile);

        // Data from the Json File
        songDataLoaded = false;
        // The JSON request runs alongside the four image loads below; each image load returns null
        // on failure instead of throwing, so WhenAll still completes.
        StartCoroutine(LoadJsonFile(dataFile));

        // load data
        var (songTitleSprite, coverSprite, coverBlurSprite, coachImageSprite) = await UniTask.WhenAll(
            LoadImage("title"),
            LoadImage("cover"),
            LoadImage("cover_blur"),
            LoadImage("covercoach")
        );

        // set cover
        if (coverSprite != null)
        {
            coverImage.sprite = coverSprite;
        }
        else
        {
            coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
        }
        if (coverBlurSprite != null)
        {
            blurImage.sprite = coverBlurSprite;
        }
        else
        {
            blurImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover_blur");
        }
        if (coachImageSprite != null)
        {
            coachImage.sprite = coachImageSprite;
        }
        else
        {
            coachImage.sprite = Resources.Load<Sprite>("Maps/default/default_covercoach");
        }

        // WaitUntil checks the flag every frame; the JSON coroutine may finish before or after the
        // images.
        await UniTask.WaitUntil(() => songDataLoaded);
        // Title and color read the first entry only, so they are skipped when the JSON failed or
        // held no entries; the sprites set above still apply.
        if (songDataFile.songdata != null && songDataFile.songdata.Length > 0)
        {
            SetSongTitle(songTitleSprite);
            SetSongColor();
        }
        MenuEvents.current.DoLoadNextSong();
    }

    /// <summary>
    /// Sends request to load the json.
    /// </summary>
    private IEnumerator LoadJsonFile(string filePath)
    {
        using UnityWebRequest www = UnityWebRequest.Get(filePath);
        yield return www.Send();

        // On failure the error message goes to StateDataController and songDataFile keeps its
        // previous value.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            StateDataController.errorMessage = "Motion Data text JSON not found";
        }
        else
        {
            try
            {
                // The JSON's top-level object needs a "songdata" array to match SongDataWrapper's
                // field name.
                songDataFile = JsonUtility.FromJson<SongDataWrapper>(www.downloadHandler.text);
            }
            catch (ArgumentException e)
            {
                Debug.Log(e.Message);
            }
        }
        songDataLoaded = true;
    }

    /// <summary>
    /// Image File.
    /// </summary>
    private async UniTask<Sprite> LoadImage(string fileString)
    {
        string filePath = "";
        filePaths.TryGetValue(fileString, out filePath);
        using UnityWebRequest www = UnityWebRequestTexture.GetTexture(filePath);
        // Exceptions from a failed request are swallowed here; the result check below turns them
        // into a null sprite.
        try { await www.SendWebRequest(); } catch (UnityWebRequestException) { }

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"Error cargando textura: {www.error}");
            return null;
        }

        Texture2D texture = DownloadHandlerTexture.GetContent(www);
        // The sprite spans the whole texture with a centered pivot.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Sets the song's color.
    /// </summary>
    public void SetSongColor()
    {
        // Set menu color
        Color menuColor = Color.gray;
        string menuColorString = songDataFile.songdata[0].menuColor;
        // The JSON stores the color without '#', e.g. "FF8800" becomes "#FF8800"; a string that
        // doesn't parse leaves the gray default.
        if (ColorUtility.TryParseHtmlString("#" + menuColorString, out Color color))
        {
            menuColor = color;
        }
        gradientColor.color = menuColor;
        outlineColor.m_color1 = menuColor;
        outlineColor.m_color2 = menuColor;
    }

    /// <summary>
    /// Sets the song's title.
    /// </summary>
    public void SetSongTitle(Sprite title)
    {
        songTitleCover.text = songDataFile.songdata[0].songName;
        // The title sprite only decides visibility: with an image the text holder is hidden,
        // without one the song name text is shown.
        if (title != null)
        {
            songTitleCoverHolder.SetActive(false);
            GetComponent<ButtonSongCover>().hasTitle = true;
        } else {
            songTitleCoverHolder.SetActive(true);
            GetComponent<ButtonSongCover>().hasTitle = false;
        }
        // Runs after hasTitle is set, so ButtonSongCover starts from the matching title state.
        GetComponent<ButtonSongCover>().SetInicialState();
    }

    /// <summary>
    /// Function to set the paths of the song's files and load them.
    /// </summary>
    /// <param name="filePaths">Paths of the song's files, keyed by file kind.</param>
    public void SetSongInfo(Dictionary<string, string> filePaths)
    {
        this.filePaths = filePaths;

        // Forget starts SetData without waiting, so this returns before any file is loaded.
        SetData().Forget();
    }
}
