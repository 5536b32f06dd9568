using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = System.Object;

/// <summary>
/// Scans a project folder for files named codename plus suffix and shows OK or Not found for each.
/// Found paths are recorded in filePaths, and tabs are enabled only when their inputs exist.
/// </summary>
public class JdMakerFilesAndAssets : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textSongdata;
    [SerializeField] private TextMeshProUGUI textData;
    [SerializeField] private Transform motiondataHolder;
    [SerializeField] private TextMeshProUGUI textLyrics;
    [SerializeField] private TextMeshProUGUI textBackground;
    [SerializeField] private TextMeshProUGUI textCover;
    [SerializeField] private TextMeshProUGUI textCoverBlur;
    [SerializeField] private TextMeshProUGUI textTitle;
    [SerializeField] private TextMeshProUGUI textCovercoach;
    [SerializeField] private Transform coachesHolder;
    [SerializeField] private TextMeshProUGUI textMusic;
    [SerializeField] private TextMeshProUGUI textMusicPreview;
    [SerializeField] private TextMeshProUGUI textVideo;
    [SerializeField] private TextMeshProUGUI textVideoPreview;
    [SerializeField] private TextMeshProUGUI textPictograms;

    [SerializeField] private Button buttonImportFiles;
    [SerializeField] private Button buttonRefresh;

    [Header("Menus")]
    [SerializeField] private MenuJDMaker menuJdMaker;
    [SerializeField] private JdMakerTimingData menuTimings;
    [SerializeField] private GameObject menuImportFiles;
    
    [Header("Assets Preview")]
    [SerializeField] private JdMakerButtonSong buttonSongPreview;
    [SerializeField] private Image imageBackground;
    [SerializeField] private Transform holderCoachImages;
    [Header("Menu Buttons")]
    [SerializeField] private GameObject buttonTimeSettings;
    [SerializeField] private GameObject buttonTracking;
    [SerializeField] private GameObject buttonLyrics;
    
    public string[] imageFormats = new []{ ".png", ".jpg", ".webp" };
    public string[] soundFormats = new []{ ".ogg", ".mp3", ".wav" };
    public string[] videoFormats = new []{ ".mp4", ".webm" };
    
    [Header("Video Player")]
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private AudioSource musicPlayer;
    private string projectPath;
    private string songCodeName;
    private int currentFormatIndex;
    private int audioFormatIndex;

    public Dictionary<string, string> filePaths = new Dictionary<string, string>();   
    
    private void OnEnable()
    {
        menuImportFiles.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        buttonRefresh.onClick.AddListener(CheckFiles);
        buttonImportFiles.onClick.AddListener(EnableImporter);
        menuImportFiles.SetActive(false);
    }
    
    private void EnableImporter() => menuImportFiles.SetActive(true);

    public void CheckFiles()
    {
        // filePaths must be emptied first because Dictionary.Add throws on a duplicate key.
        // Without this, a rescan would throw at the first file found again.
        filePaths.Clear();
        
        projectPath = menuJdMaker.GetProjectPath();
        songCodeName = menuJdMaker.GetProjectCodename();


        StateDataController.jdMakerSongPath = projectPath;
        StateDataController.jdMakerSongCodename = songCodeName;
        
        //Show if songdata is present or not on the project
        if (File.Exists(Path.Combine(projectPath, "songdata.json")))
        {
            filePaths.Add("songdata", Path.Combine(projectPath, "songdata.json"));
            textSongdata.text = "songdata.json: <color=green>OK</color>";
        }
        else
        {
            textSongdata.text = "songdata.json: <color=red>Not found</color>";
        }

        // Timing data is loaded from _data.json when it exists, otherwise from defaults.
        if (CheckJsonFile("data", "_data.json", textData))
        { 
            menuTimings.LoadTimeData(filePaths["data"]);
        }
        else
        {
            menuTimings.LoadTimeDefaultData();
        }
        
        CheckJsonFile("lyrics", "_lyrics.json",textLyrics);

        // All rows are hidden, then one is shown per coach. motiondataHolder needs at least
        // GetCoachesCount children or GetChild throws.
        DisableEveryChild(motiondataHolder);
        for (int i = 0; i < menuJdMaker.GetCoachesCount(); i++)
        {
            motiondataHolder.GetChild(i).gameObject.SetActive(true);
            CheckJsonFile("motiondata_" + i, "_motiondata_" + i + ".json", motiondataHolder.GetChild(i).GetComponent<TextMeshProUGUI>());
        }
        

        // Each scan tries each extension list from its first entry.
        currentFormatIndex = 0;
        audioFormatIndex = 0;
        
        CheckFileFormats("background", "_background", textBackground, imageFormats, currentFormatIndex);
        CheckFileFormats("cover", "_cover", textCover, imageFormats, currentFormatIndex);
        CheckFileFormats("cover_blur", "_cover_blur", textCoverBlur, imageFormats, currentFormatIndex);
        CheckFileFormats("title", "_title", textTitle, new []{".png"}, currentFormatIndex);
        CheckFileFormats("covercoach", "_covercoach", textCovercoach, new []{".png"}, currentFormatIndex);
        
        DisableEveryChild(coachesHolder);
        for (int i = 0; i < menuJdMaker.GetCoachesCount(); i++)
        {
            coachesHolder.GetChild(i).gameObject.SetActive(true);
            CheckFileFormats("coach_" + i, "_coach_" + i, coachesHolder.GetChild(i).GetComponent<TextMeshProUGUI>(), new []{".png"}, currentFormatIndex);
        }
        
        CheckFileFormats("musicpreview", "_musicpreview", textMusicPreview, soundFormats, currentFormatIndex);

        bool hasVideo = false;
        bool hasMusic = false;
        if (CheckFileFormats("video", "_video", textVideo, videoFormats, currentFormatIndex))
        {
            hasVideo = true;
            Debug.Log("video found");
        }
        // audioFormatIndex is overwritten by every successful CheckFileFormats, including for
        // images and video. So music must be checked right before the switch below, whose cases
        // follow soundFormats order: 0 ogg, 1 mp3, 2 wav.
        if (CheckFileFormats("music", "_music", textMusic, soundFormats, currentFormatIndex))
        {
            hasMusic = true;
            filePaths.TryGetValue("music", out string musicPath);
            Debug.Log("FILE AUDIO FORMAT INDEX: " + audioFormatIndex);
            AudioType audioType = AudioType.OGGVORBIS;
            switch (audioFormatIndex)
            {
                case 0:
                    audioType = AudioType.OGGVORBIS;
                    break;
                case 1:
                    audioType = AudioType.MPEG;
                    break;
                case 2:
                    audioType = AudioType.WAV;
                    break;
            }
            // The clip loads in a coroutine, so musicPlayer.clip is set some frames after this
            // scan returns.
            StartCoroutine(GetAudioClip(musicPath, audioType));
            
            currentFormatIndex = 0;
        }
        
        // Lyrics need music. Time settings also need video, and tracking additionally needs
        // _data.json.
        if (hasMusic)
        {
            buttonLyrics.GetComponent<ButtonTab>().EnableButton();
            if (hasVideo)
            {
                buttonTimeSettings.GetComponent<ButtonTab>().EnableButton();
                filePaths.TryGetValue("video", out string videoPath);
                Debug.Log("video PATH:"+videoPath);
                videoPlayer.url = videoPath;
                videoPlayer.Prepare();
                if (filePaths.ContainsKey("data"))
                {
                    buttonTracking.GetComponent<ButtonTab>().EnableButton();
                }
                else
                {
                    buttonTracking.GetComponent<ButtonTab>().DisableButton();
                }
            }
            else
            {
                Debug.LogWarning("Video file not found");
                buttonTimeSettings.GetComponent<ButtonTab>().DisableButton();
                buttonTracking.GetComponent<ButtonTab>().DisableButton();
            }
        }
        else
        {
            buttonLyrics.GetComponent<ButtonTab>().DisableButton();   
            
        }

        
        
        CheckFileFormats("videopreview", "_videopreview", textVideoPreview, videoFormats, currentFormatIndex);


        // -1 means the pictograms folder is missing, which is shown differently from an empty
        // folder.
        int pictogramsCount = CountFilesWithExtension(Path.Combine(projectPath, "pictograms"), "*.png");
        switch (pictogramsCount)
        {
            case -1:
                textPictograms.text = $"Pictograms folder: <color=red>Folder Not found</color>";
                break;
            case 0:
                textPictograms.text = $"Pictograms folder: <color=red>0 pictograms</color>";
                break;
            default:
                textPictograms.text = $"Pictograms folder: <color=green>{pictogramsCount} pictograms</color>";
                break;
        }

        //Add data to preview songinfo
        buttonSongPreview.SetSongInfo(filePaths);

        // This is not awaited. SetImages yields at its first image load, so the loop below removes
        // the previous scan's extra coach images before new ones are added. Child 0 is kept as the
        // template.
        SetImages().Forget();
        
        //destroy extra images
        for (int i = 1; i < holderCoachImages.childCount; i++)
        {
            Destroy(holderCoachImages.GetChild(i).gameObject);
        }
    }

    public async UniTask SetImages()
    {
        //set background image
        Sprite image = await LoadImage("background");
        if (image != null)
        {
            imageBackground.sprite = image;
        }
        else
        {
            imageBackground.sprite = Resources.Load<Sprite>("Maps/default/default_background");
        }
        //set coach images
        for (int i = 0; i < menuJdMaker.GetCoachesCount(); i++)
        {
            //instantiate prefabs here
            if (i > 0)
            {
                // Child 0 is cloned so that a child at index i exists for every coach after the
                // first.
                Instantiate(holderCoachImages.GetChild(0).gameObject, holderCoachImages);
            }
            
            Sprite coachimage = await LoadImage("coach_" + i);
            if (coachimage != null)
            {
                holderCoachImages.GetChild(i).GetComponent<Image>().sprite = coachimage;
            }
            else
            {
                holderCoachImages.GetChild(i).GetComponent<Image>().sprite = Resources.Load<Sprite>("Maps/default/default_coach_0");
            }
        }
        
    }

    /// <summary>
    /// Returns null on any failed load and disposes the request on every path. With UniTask, a
    /// failed request can also throw UnityWebRequestException on await, which is mapped to null
    /// too.
    /// </summary>
    private async UniTask<Sprite> LoadImage(string fileString)
    {
        filePaths.TryGetValue(fileString, out string filePath);
        var imageReq = UnityWebRequestTexture.GetTexture(filePath);
        try
        {
            await imageReq.SendWebRequest();
            
            if (imageReq.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error cargando textura: " + imageReq.error);
                return null;
            }
            
            Texture2D texture = DownloadHandlerTexture.GetContent(imageReq);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        catch (UnityWebRequestException) { return null; }
        finally
        {
            imageReq.Dispose();
        }
    }

    private IEnumerator GetAudioClip(string path, AudioType type)
    {
        using (UnityWebRequest audioWebRequest = UnityWebRequestMultimedia.GetAudioClip(path, type))
        {
            yield return audioWebRequest.SendWebRequest();
            if (audioWebRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(audioWebRequest.error);
                Debug.LogWarning("Music file not found");
            }
            else
            {
                Debug.LogWarning("Music file found: " + path + ", TYPE: " + type);
                AudioClip audioClip = DownloadHandlerAudioClip.GetContent(audioWebRequest);
                musicPlayer.clip = audioClip;
                musicPlayer.clip.LoadAudioData();
                Debug.Log("Loaded music file");
            }
        }
    }

    private void DisableEveryChild(Transform holder)
    {
        for (int i = 0; i < holder.childCount; i++)
        {
            holder.GetChild(i).gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// On success the path is added to filePaths. Checking the same asset name twice in one scan
    /// throws, since Add rejects duplicates.
    /// </summary>
    private bool CheckJsonFile(string assetName, string fileName, TextMeshProUGUI textObject)
    {
        string jsonPath = Path.Combine(projectPath, songCodeName + fileName);
        if (File.Exists(jsonPath))
        {
            textObject.text = songCodeName + fileName + ": <color=green>OK</color>";
            filePaths.Add(assetName, jsonPath);
            return true;
        }
        else
        {
            textObject.text = songCodeName + fileName + ": <color=red>Not found</color>";
            return false;
        }
    }

    /// <summary>
    /// Tries formatList[formatIndex], then each later extension by recursion, and the first
    /// existing file wins. Success is read back from filePaths, so the recursive call's result is
    /// not needed. A total miss lists every extension, e.g.
    /// "&lt;codename&gt;_cover.(.png/.jpg/.webp) : Not found".
    /// </summary>
    private bool CheckFileFormats(string assetName, string fileName, TextMeshProUGUI textObject, string[] formatList, int formatIndex)
    {
        
        if (formatIndex < formatList.Length)
        {
            string filePath = Path.Combine(projectPath, songCodeName + fileName + formatList[formatIndex]);
            if (File.Exists(filePath))
            {
                textObject.text = songCodeName + fileName + formatList[formatIndex] + ": <color=green>OK</color>";
                filePaths.Add(assetName, filePath);
                audioFormatIndex = formatIndex;
                
            }
            else
            {
                formatIndex++;
                CheckFileFormats(assetName, fileName, textObject, formatList, formatIndex);
            }
        }
        else
        {
            textObject.text = songCodeName + fileName + ".(" + string.Join("/", formatList) + ") : <color=red>Not found</color>";
            currentFormatIndex = 0;
        }

        if (filePaths.ContainsKey(assetName))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    
    /// <summary>
    /// Returns -1 when the folder is missing. Only the top level is counted, using a pattern such
    /// as "*.png".
    /// </summary>
    private int CountFilesWithExtension(string path, string extension)
    {
        // Check if the specified folder exists.
        if (!Directory.Exists(path))
        {
            return -1;
        }

        // Get all files with the specified extension in the folder.
        string[] files = Directory.GetFiles(path, extension, SearchOption.TopDirectoryOnly);

        // Return the count of files.
        return files.Length;
    }
}
