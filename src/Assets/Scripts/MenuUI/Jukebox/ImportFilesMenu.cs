/*
 * Lets the user pick image, audio and video files through a native file dialog and stores them in
 * the current song's folder, named from the song codename plus a fixed suffix. Start binds each
 * button to ImportImageFile or ImportMediaFile with its title, filter kind, extension, suffix and
 * target size. Images are read through UnityWebRequest, stretched to a fixed size on the GPU and
 * re-encoded, while media files are copied on a worker thread that a coroutine watches. Both paths
 * end in a popup whose close callback is CloseWindow. OnEnable shows as many coach buttons as the
 * coaches dropdown asks for and plays a pop-in tween, and Update hides the panel on any left click
 * outside it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using EditorAttributes;
using TMPro;

/// <summary>
/// Open files using a explorer by the user
/// </summary>
[AddComponentMenu("MenuUI/ImportFilesMenu")]
public class ImportFilesMenu : MonoBehaviour
{
    /// <summary>
    /// Buttons and actions
    /// </summary>
    [SerializeField] private GameObject buttonBackground;
    [SerializeField] private GameObject buttonCover;
    [SerializeField] private GameObject buttonCoverBlur;
    [SerializeField] private GameObject buttonCoverCoach;
    [SerializeField] private GameObject buttonTitle;
    [SerializeField] private GameObject buttonMusic;
    [SerializeField] private GameObject buttonMusicPreview;
    [SerializeField] private GameObject buttonVideo;
    [SerializeField] private GameObject buttonVideoPreview;

    [HeaderAttribute("Coaches")]
    [SerializeField] private TMP_Dropdown dropdownCoachesCount;
    /// <summary>
    /// Six slots, matched by index to the "_coach_0" to "_coach_5" imports wired in Start; OnEnable
    /// shows or hides them by coach count.
    /// </summary>
    [SerializeField] private GameObject[] coachButtons = new GameObject[6];
    private int coachesCount = 1;

    /// <summary>
    /// Listeners are added once, so every later enable reuses them. Each image button passes a size
    /// that the chosen picture is stretched to, e.g. the background is written as a 1920x1080 JPEG
    /// whatever the source size.
    /// </summary>
    private void Start()
    {
        buttonBackground.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Background", "image", ".jpg", "_background", new Vector2(1920, 1080));
        });
        buttonCover.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Cover", "image", ".jpg", "_cover", new Vector2(1280, 720));
        });
        buttonCoverBlur.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Cover Blur", "image", ".jpg", "_cover_blur", new Vector2(640, 360));
        });
        buttonCoverCoach.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Cover Coach", "image-transparent", ".png", "_covercoach", new Vector2(900, 650));
        });
        buttonTitle.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Title Image", "image-transparent", ".png", "_title", new Vector2(1024, 512));
        });
        coachButtons[0].GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Coach 1", "image-transparent", ".png", "_coach_0", new Vector2(1024, 1024));
        });
        coachButtons[1].GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Coach 2", "image-transparent", ".png", "_coach_1", new Vector2(1024, 1024));
        });
        coachButtons[2].GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Coach 3", "image-transparent", ".png", "_coach_2", new Vector2(1024, 1024));
        });
        coachButtons[3].GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Coach 4", "image-transparent", ".png", "_coach_3", new Vector2(1024, 1024));
        });
        coachButtons[4].GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Coach 5", "image-transparent", ".png", "_coach_4", new Vector2(1024, 1024));
        });
        coachButtons[5].GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportImageFile("Coach 6", "image-transparent", ".png", "_coach_5", new Vector2(1024, 1024));
        });

        // Media files are copied byte for byte and keep their own extension, so these buttons pass
        // no size or format.
        buttonMusic.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportMediaFile("Music File", "_music", "audio");
        });
        buttonMusicPreview.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportMediaFile("Music Preview File", "_musicpreview", "audio");
        });
        buttonVideo.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportMediaFile("Video File", "_video", "video");
        });
        buttonVideoPreview.GetComponent<MultiTargetButton>().onClick.AddListener(delegate
        {
            ImportMediaFile("Video Preview File", "_videopreview", "video");
        });
    }

    /// <summary>
    /// Reading the dropdown here refreshes the coach count every time the panel opens, not only the
    /// first time.
    /// </summary>
    private void OnEnable()
    {
        // The dropdown index is zero based, so index 0 means one coach; e.g. index 2 gives
        // coachesCount 3.
        coachesCount = dropdownCoachesCount.value + 1;
        // All buttons are hidden first so that a lower count than last time also hides the extra
        // ones; the second loop then shows buttons 0 to coachesCount - 1.
        for (int i = 0; i < coachButtons.Length; i++)
        {
            coachButtons[i].SetActive(false);
        }
        for (int i = 0; i < coachesCount; i++)
        {
            coachButtons[i].SetActive(true);
        }
        // Set the initial scale to zero
        transform.localScale = Vector2.zero;
        // Grows from the zero scale set above to full size over 0.3 seconds, overshooting slightly
        // because of the OutBack ease.
        transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// fileType picks the filter list: "audio" offers ogg, mp3 and wav, and "video" offers mp4 and
    /// webm.
    /// </summary>
    private void ImportMediaFile(string fileTitle, string fileName, string fileType)
    {
        ExtensionFilter[] filters = null;
        switch (fileType)
        {
            case "audio":
                filters = new[]
                {
                    new ExtensionFilter("Audio Files", "ogg", "mp3", "wav"),
                };
                break;
            case "video":
                filters = new[]
                {
                    new ExtensionFilter("Video Files", "mp4", "webm"),
                };
                break;
        }
        // Multiselect is false, so at most one path is used; a cancelled dialog yields no paths
        // and nothing happens.
        var paths = StandaloneFileBrowser.OpenFilePanel("Import " + fileTitle, "", filters, false);
        
        if (paths.Length > 0)
        {
            string sourcePath = paths[0];
            string extension = System.IO.Path.GetExtension(sourcePath);
            // The source extension is kept, so e.g. codename "song" with suffix "_music" and a
            // picked "track.mp3" gives "song_music.mp3" in the song folder.
            Task copyTask = CopyAndRenameFileAsync(sourcePath, System.IO.Path.Combine(StateDataController.jdMakerSongPath, StateDataController.jdMakerSongCodename + fileName + extension));
            // The task is already running at this point; the coroutine only watches it so that a
            // failure gets logged.
            StartCoroutine(RunCopyTaskAsCoroutine(copyTask));
        }
    }

    /// <summary>
    /// Polls the task once per frame instead of blocking the main thread. IOExceptions are handled
    /// inside CopyAndRenameFileAsync, so only other exception types, or ones thrown before its try
    /// block such as from creating the directory, leave the task faulted and reach this log.
    /// </summary>
    public static IEnumerator RunCopyTaskAsCoroutine(Task task)
    {
        // Wait until the task is completed
        while (!task.IsCompleted)
        {
            yield return null; // Yield until the next frame
        }

        // Handle exceptions if any
        if (task.IsFaulted)
        {
            Debug.LogError($"Task failed: {task.Exception}");
        }
    }

    /// <summary>
    /// Everything before the Task.Run await executes synchronously on the caller's thread,
    /// including directory creation and the delete; only File.Copy runs on the thread pool.
    /// </summary>
    public async Task CopyAndRenameFileAsync(string sourcePath, string destPath)
    {
        // Ensure the destination directory exists
        string destDirectory = System.IO.Path.GetDirectoryName(destPath);
        if (!System.IO.Directory.Exists(destDirectory))
        {
            System.IO.Directory.CreateDirectory(destDirectory);
        }

        DialogWindowComponent dialogWait = null;
        try
        {
            // Check if source file exists
            if (System.IO.File.Exists(sourcePath))
            {
                // Check if the destination file already exists, and if so, delete it
                if (System.IO.File.Exists(destPath))
                {
                    // File.Copy without the overwrite flag throws IOException when the target
                    // exists, so an earlier import with the same name is removed first.
                    System.IO.File.Delete(destPath); // Delete the existing file at destination
                }

                // Perform the file copy asynchronously
                string message = "Importing File, Please Wait...";
                // The wait window stays open until the copy finishes and is closed before the
                // success window appears, so the two are not shown together.
                dialogWait = PopupsHandler.current.ShowWaitWindow(message);
                await Task.Run(() => System.IO.File.Copy(sourcePath, destPath));

                Debug.Log($"Successfully moved '{sourcePath}' to '{destPath}'.");

                // Close the wait window
                CloseWindow(dialogWait);

                string successMessage = "The file was successfully imported!";
                // CloseWindow is passed as the callback, so dismissing the popup plays its sound
                // and closes it.
                PopupsHandler.current.ShowInfoWindow(successMessage, null, CloseWindow);
            }
            else
            {
                // Handle case when source file does not exist
                Debug.LogWarning($"Source file not found at '{sourcePath}'.");
                string message = $"Source file not found at '{sourcePath}'.";
                PopupsHandler.current.ShowErrorWindow(message, null, CloseWindow);
            }
        }
        catch (System.IO.IOException ex)
        {
            // Log or handle errors as necessary
            if (dialogWait != null)
            {
                // The wait window exists only if the failure came after it was shown, e.g. during
                // the copy itself; a failure in the delete leaves it null.
                CloseWindow(dialogWait);
            }
            Debug.LogError($"The process failed: {ex.Message}");
            string message = $"The process failed: {ex.Message}";
            PopupsHandler.current.ShowErrorWindow(message, null, CloseWindow);
        }
    }

    // Button that opens an image from explorer and saves it in a spesified folder in the game
    private void ImportImageFile(string fileTitle, string fileType, string fileFormat, string fileName, Vector2 imageSize)
    {
        // Plain images accept png, jpg or jpeg and transparent ones only png; the saved format
        // comes from fileFormat, not from the picked file.
        ExtensionFilter[] filters = null;
        switch (fileType)
        {
            case "image":
                filters = new[]
                {
                    new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
                };
                break;
            case "image-transparent":
                filters = new[]
                {
                    new ExtensionFilter("Transparent Image Files", "png"),
                };
                break;
        }
        var paths = StandaloneFileBrowser.OpenFilePanel("Import " + fileTitle, "", filters, false);
        
        if (paths.Length > 0)
        {
            string sourcePath = paths[0];
            // The image is loaded over several frames by the coroutine, so this method returns as
            // soon as the dialog closes.
            StartCoroutine(LoadResizeAndSave(sourcePath, StateDataController.jdMakerSongPath, fileName, fileFormat, (int)imageSize.x, (int)imageSize.y));
        }
    }

    private IEnumerator LoadResizeAndSave(string inputPath, string outputPath, string fileName, string fileFormat, int newWidth, int newHeight)
    {
        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture("file://" + inputPath))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error loading image: " + www.error);
                string message = "Error loading image: " + www.error;
                PopupsHandler.current.ShowErrorWindow(message, null, CloseWindow);
            }
            else
            {
                Texture2D originalTexture = DownloadHandlerTexture.GetContent(www);
                Texture2D resizedTexture = ResizeTexture(originalTexture, newWidth, newHeight);

                // The finally destroys both textures even if encoding or writing throws; in that
                // case the success popup below is not shown.
                try
                {
                    SaveTextureToFile(resizedTexture, System.IO.Path.Combine(outputPath, StateDataController.jdMakerSongCodename + fileName + fileFormat), fileFormat);
                }
                finally
                {
                    Destroy(originalTexture);
                    Destroy(resizedTexture);
                }

                string message = "The image was imported and successfully formatted!";
                PopupsHandler.current.ShowInfoWindow(message, null, CloseWindow);
            }
        }
    }

    private void CloseWindow(DialogWindowComponent dialog)
    {
        // Used as the close callback for every popup opened here, including the wait window, so
        // each one plays its own sound as it closes.
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    /// <summary>
    /// Blit draws the source over the whole render target, so the image is stretched to the target
    /// size without keeping its aspect ratio; e.g. a 4000x3000 photo imported as a cover becomes
    /// 1280x720.
    /// </summary>
    private Texture2D ResizeTexture(Texture2D originalTexture, int targetX, int targetY)
    {
        RenderTexture rt = new RenderTexture(targetX, targetY, 24);
        // ReadPixels copies from whichever render texture is active, so rt must be made active
        // before the read.
        RenderTexture.active = rt;
        Graphics.Blit(originalTexture, rt);
        Texture2D resizedTexture = new Texture2D(targetX, targetY);
        // Reads the full targetX by targetY area into the origin of the new texture; Apply then
        // uploads the pixels.
        resizedTexture.ReadPixels(new Rect(0, 0, targetX, targetY), 0, 0);
        resizedTexture.Apply();

        // Clean up
        RenderTexture.active = null;
        // Clearing the active target and destroying rt keeps the temporary GPU buffer from
        // outliving this call.
        Destroy(rt);

        return resizedTexture;
    }

    private void SaveTextureToFile(Texture2D texture, string fullPath, string fileFormat)
    {
        byte[] bytes;
        // Any format other than ".png" is written as JPEG, which covers the ".jpg" callers in
        // Start.
        if (fileFormat == ".png")
        {
            bytes = texture.EncodeToPNG();
        }
        else
        {
            bytes = texture.EncodeToJPG();
        }

        string directoryPath = System.IO.Path.GetDirectoryName(fullPath);

        if (!System.IO.Directory.Exists(directoryPath))
        {
            System.IO.Directory.CreateDirectory(directoryPath);
        }

        // Overwrites any existing file with the same name.
        System.IO.File.WriteAllBytes(fullPath, bytes);

        Debug.LogFormat("Saved image to: {0}", fullPath);
    }

    /// <summary>
    /// Acts as click-outside-to-close: on each left press it raycasts against all UI under the
    /// pointer.
    /// </summary>
    private void Update() {
        if (Input.GetMouseButtonDown(0)) // Check for left mouse button click
        {
            // Create a pointer event data
            PointerEventData pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            // Perform the raycast
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            // Check if the raycast hit this object
            bool wasClicked = false;
            foreach (var result in results)
            {
                // Hits on child objects count too, so clicks on the import buttons keep the panel
                // open.
                if (result.gameObject == this.gameObject || result.gameObject.transform.IsChildOf(transform))
                {
                    wasClicked = true;
                    break;
                }
            }

            // If neither this object nor its children were clicked, close it
            if (!wasClicked)
            {
                // Also reached when the click hits nothing at all, since the results list is then
                // empty. Disabling the object means OnEnable runs again the next time it is shown.
                gameObject.SetActive(false);
            }
        }
    }
}
