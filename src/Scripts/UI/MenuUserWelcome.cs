/*
 * Drives the signed-in user's welcome panel. Each time the panel is enabled it animates in and
 * shows the name, rank tag, two preference toggles and profile picture, all read from DBManager.
 * Picking a new picture opens a native file dialog; StartUploading then loads the file, shrinks it
 * to fit 256×256, re-encodes it and posts it to the picture server, and UpdateResults records the
 * new file name locally and in the users collection. Removing a picture asks for confirmation,
 * after which DeleteFile erases the server file and clears the name in both places. Both paths end
 * in an info dialog whose confirm button calls SetProfileImage to refresh the picture.
 */
using System.Collections;
using DG.Tweening;
using MongoDB.Bson;
using MongoDB.Driver;
using SFB;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using ExtensionFilter = SFB.ExtensionFilter;

public class MenuUserWelcome : MonoBehaviour
{
    [SerializeField] private Button buttonContinue;
    [SerializeField] private Button buttonLogout;
    [SerializeField] private Button buttonChangeImage;
    [SerializeField] private Button buttonRemoveImage;
    [SerializeField] private TextMeshProUGUI textMeshProUGUI;
    [SerializeField] private Image imageTag;
    [SerializeField] private Image imageProfile;
    [SerializeField] private Sprite tagVip;
    [SerializeField] private Sprite tagHelper;
    [SerializeField] private Sprite tagCrew;
    [SerializeField] private Sprite profileDefault;
    [SerializeField] private Toggle toggleShare;
    [SerializeField] private Toggle toggleMature;
    [SerializeField] private AudioClip audioWelcome;
    [SerializeField] private GameObject dialogWindowsDelete;
    [SerializeField] private GameObject dialogWindowsInfo;
    [SerializeField] private GameObject dialogWindowsUpload;
    [SerializeField] private GameObject dialogWindowsError;
    /// <summary>
    /// Fetched in OnEnable, so it is set before any clip is played from this component.
    /// </summary>
    private AudioSource audioSource;
    /// <summary>
    /// Set at the start of each upload from the chosen file's extension; it picks both the encoder
    /// and the uploaded file's extension.
    /// </summary>
    private ImageType imageType;
    /// <summary>
    /// Shared between StartUploading, which creates and disposes it, and CancelUpload, which aborts
    /// it while it is in flight; it is null whenever no upload is running.
    /// </summary>
    private UnityWebRequest uwr;


    /// <summary>
    /// Listeners are added here rather than in OnEnable, so showing the panel repeatedly does not
    /// stack duplicate handlers on the buttons.
    /// </summary>
    void Start()
    {
        buttonContinue.onClick.AddListener(CloseWindow);
        buttonLogout.onClick.AddListener(LogOut);
        buttonRemoveImage.onClick.AddListener(RemoveImage);
        buttonChangeImage.onClick.AddListener(UploadImage);
    }

    private void OnEnable()
    {
        // Makes the picture fully transparent at once, so the fade-in at the end of
        // SetProfileImage is visible even when the sprite is still loading.
        imageProfile.DOFade(0f, 0f);
        // The panel starts at zero scale and grows to full size over half a second, with OutBack
        // overshooting slightly before settling.
        transform.localScale = new Vector3(0f, 0f, 0f);
        transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
        audioSource = GetComponent<AudioSource>();
        audioSource.clip = audioWelcome;
        audioSource.Play();
        textMeshProUGUI.text = DBManager.username;

        // Only the three listed player types show a badge; any other value, including null, hides
        // the tag image.
        switch (DBManager.playerType)
        {
            case "vip":
                imageTag.sprite = tagVip;
                imageTag.gameObject.SetActive(true);
                break;
            case "helper":
                imageTag.sprite = tagHelper;
                imageTag.gameObject.SetActive(true);
                break;
            case "crew":
                imageTag.sprite = tagCrew;
                imageTag.gameObject.SetActive(true);
                break;
            default:
                imageTag.gameObject.SetActive(false);
                break;
        }

        toggleShare.isOn = DBManager.shareScores;
        toggleMature.isOn = DBManager.showMature;
        SetProfileImage();
    }

    /// <summary>
    /// The Remove button is shown only when a remote picture was actually fetched. With an empty
    /// name, or a fetch that returns null, the default sprite is shown and there is nothing to
    /// remove. The event at the end fires in every case, so listeners can refresh their own copy of
    /// the picture.
    /// </summary>
    public async void SetProfileImage()
    {
        string imageURL = StateDataController.onlineProfilePicturesUrl + "uploaded_images/" + DBManager.profileImageName;
        Sprite mainSprite;

        if (!string.IsNullOrEmpty(DBManager.profileImageName))
        {
            mainSprite = await GameUtilities.GetRemoteSprite(imageURL);

            if (mainSprite == null)
            {
                mainSprite = profileDefault;
                buttonRemoveImage.gameObject.SetActive(false);
            }
            else
            {
                buttonRemoveImage.gameObject.SetActive(true);
            }
        }
        else
        {
            mainSprite = profileDefault;
            buttonRemoveImage.gameObject.SetActive(false);
        }

        imageProfile.sprite = mainSprite;
        imageProfile.DOFade(1f, 0.3f);
        MenuEvents.current.DoUpdateProfilePicture();
    }

    /// <summary>
    /// Unlike CloseWindow, this does not copy the toggle states back into DBManager or save them.
    /// </summary>
    private void LogOut()
    {
        UserDataHandler.current.LogOut();
        transform.DOScale(0f, 0.5f).SetEase(Ease.InBack)
            .OnComplete(() => { gameObject.SetActive(false); });
    }

    /// <summary>
    /// Only opens the confirmation dialog. The deletion itself starts from ConfirmDelete when the
    /// confirm button is pressed, while Cancel just plays the dialog's sound and closes it.
    /// </summary>
    private void RemoveImage()
    {
        var windowsDelete = Instantiate(dialogWindowsDelete, transform);
        var dialog = windowsDelete.GetComponent<DialogWindowComponent>();
        dialog.textMessage.text = "Are you sure you want to REMOVE your profile picture?";
        dialog.textButtonConfirm.text = "REMOVE IMAGE";
        dialog.buttonCancel.onClick.AddListener(() => { CloseDialogWindow(dialog); });
        dialog.buttonConfirm.onClick.AddListener(() => { ConfirmDelete(dialog); });
    }

    private void UploadImage()
    {
        var extensions = new[]
        {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg")
        };

        // The last argument disables multi-select, so at most one path comes back; an empty array
        // means the user cancelled.
        var path = StandaloneFileBrowser.OpenFilePanel("Select Image", "", extensions, false);

        if (path.Length > 0)
        {
            // Stops any coroutine this component is running, including an earlier upload or a
            // pending delete, before the new upload begins.
            StopAllCoroutines();
            StartCoroutine(StartUploading(path[0]));
        }
    }

    private Texture2D LoadTexture(string path)
    {
        if (System.IO.File.Exists(path))
        {
            var fileData = System.IO.File.ReadAllBytes(path);
            // The 2×2 size is only a placeholder, because LoadImage replaces the texture's size
            // and contents with the decoded image. LoadImage returns false for data it cannot
            // decode, and that case falls through to return null.
            var tex = new Texture2D(2, 2);
            if (tex.LoadImage(fileData))
            {
                return tex; // Return loaded texture
            }
        }

        return null; // Couldn't load texture from path
    }

    private bool IsImagePath(string path)
    {
        // The comparison is case-insensitive, so "photo.JPG" passes, while a name with no
        // extension yields an empty string and fails.
        var extension = System.IO.Path.GetExtension(path).ToLower();
        return extension == ".png" || extension == ".jpg" || extension == ".jpeg";
    }

    private Texture2D ResizeTexture(Texture2D originalTexture, int maxWidth, int maxHeight)
    {
        // Calculate the target width and height while preserving the aspect ratio
        var originalWidth = originalTexture.width;
        var originalHeight = originalTexture.height;
        var aspectRatio = (float)originalWidth / originalHeight;
        var targetWidth = originalWidth;
        var targetHeight = originalHeight;

        // Images that already fit are left at their own size, e.g. 100×50 stays 100×50. A
        // landscape 1024×512 image (aspect 2) becomes 256×128. A portrait or square image uses the
        // other branch, so 300×600 (aspect 0.5) becomes 128×256 and 512×512 becomes 256×256.
        if (originalWidth > maxWidth || originalHeight > maxHeight)
            if (aspectRatio > 1)
            {
                targetWidth = maxWidth;
                targetHeight = Mathf.RoundToInt(maxWidth / aspectRatio);
            }
            else
            {
                targetHeight = maxHeight;
                targetWidth = Mathf.RoundToInt(maxHeight * aspectRatio);
            }

        // Create a new RenderTexture with the target width and height
        var renderTexture = new RenderTexture(targetWidth, targetHeight, 24);
        RenderTexture.active = renderTexture;

        // Blit the original texture to the new RenderTexture
        Graphics.Blit(originalTexture, renderTexture);

        // Create a new texture from the RenderTexture
        var resizedTexture = new Texture2D(targetWidth, targetHeight, TextureFormat.RGBA32, false);
        // ReadPixels copies from whichever RenderTexture is active, which is why renderTexture was
        // made active before the blit.
        resizedTexture.ReadPixels(new Rect(0, 0, targetWidth, targetHeight), 0, 0);
        resizedTexture.Apply();

        // Cleanup
        RenderTexture.active = null;
        renderTexture.Release();
        Destroy(renderTexture);

        return resizedTexture;
    }

    IEnumerator StartUploading(string path)
    {
        if (!IsImagePath(path))
        {
            ShowErrorWindow("File must be an image. \n Supported formats: .png and .jpg");
            yield break;
        }

        // A ".jpeg" file is treated as JPG, so it is uploaded with the extension "jpg".
        imageType = System.IO.Path.GetExtension(path).ToLower() == ".png" ? ImageType.PNG : ImageType.JPG;
        
        Debug.Log("STARTING UPLOAD TO: " + StateDataController.onlineProfilePicturesUrl + "image_uploader.php");
        var form = new WWWForm();

        byte[] bytes = null;
        var loadedTexture = LoadTexture(path);
        if (loadedTexture == null)
        {
            ShowErrorWindow("The image could not be read. \n Supported formats: .png and .jpg");
            yield break;
        }
        var originalTexture = loadedTexture;
        // Each intermediate texture is destroyed as soon as the next one exists: the decoded
        // original after resizing, the resized one after copying, and the copy after encoding.
        // This leaves only the byte array alive.
        loadedTexture = ResizeTexture(loadedTexture, 256, 256);
        Destroy(originalTexture);
        var resizedTextureCopy = GetTextureCopy(loadedTexture);
        Destroy(loadedTexture);

        switch (imageType)
        {
            case ImageType.PNG:
                bytes = resizedTextureCopy.EncodeToPNG();
                break;
            case ImageType.JPG:
                bytes = resizedTextureCopy.EncodeToJPG();
                break;
        }
        Destroy(resizedTextureCopy);

        var extension = imageType.ToString().ToLower();
        // The server file name is always the username plus the extension taken from the enum name,
        // e.g. "alice.png". Re-uploading in the same format therefore reuses the same name.
        form.AddBinaryData("image", bytes, DBManager.username + "." + extension, "image/" + extension);
        var authenticatedString = GlobalFunctions.authenticate();
        uwr = UnityWebRequest.Post(StateDataController.onlineProfilePicturesUrl + "image_uploader.php", form);
        uwr.SetRequestHeader("AUTHORIZATION", authenticatedString);

        if (uwr.result == UnityWebRequest.Result.ConnectionError ||
            uwr.result == UnityWebRequest.Result.ProtocolError ||
            !string.IsNullOrWhiteSpace(uwr.error))
        {
            ShowErrorWindow("Download Failed: " + uwr.error);
            yield break;
        }

        // The upload dialog's confirm button acts as Cancel. Aborting makes SendWebRequest finish
        // with a non-success result, so the error branch below closes this dialog and reports the
        // failure.
        var windowsUpload = Instantiate(dialogWindowsUpload, transform);
        var dialogUpload = windowsUpload.GetComponent<DialogWindowComponent>();
        dialogUpload.textMessage.text = "Uploading Image";
        dialogUpload.buttonConfirm.onClick.AddListener(() => { CancelUpload(dialogUpload); });

        yield return uwr.SendWebRequest();

        if (uwr.result == UnityWebRequest.Result.Success)
        {
            dialogUpload.CloseWindow();
            UpdateResults(DBManager.username + "." + extension);
        }
        else
        {
            dialogUpload.CloseWindow();
            ShowErrorWindow("Error uploading image: " + uwr.error);
        }
        // The request is disposed and cleared on both outcomes, so a later CancelUpload finds
        // nothing to abort.
        uwr.Dispose();
        uwr = null;
    }

    private void ShowErrorWindow(string text)
    {
        var windowsError = Instantiate(dialogWindowsError, transform);
        var dialogError = windowsError.GetComponent<DialogWindowComponent>();
        dialogError.textMessage.text = text;
        dialogError.buttonConfirm.onClick.AddListener(() => { OkClick(dialogError); });
    }

    private void OkClick(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    private void CancelUpload(DialogWindowComponent dialog)
    {
        // Aborting is attempted only while a request exists and is still running; otherwise the
        // press only writes a log message.
        if (uwr != null && !uwr.isDone)
        {
            uwr.Abort();
        }
        else
        {
            Debug.Log("Not downloading, nothing to do ...", this);
        }
    }

    /// <summary>
    /// Reads the texture back through a temporary RenderTexture. The previously active target is
    /// restored afterwards, so other rendering that relies on RenderTexture.active is left as it
    /// was.
    /// </summary>
    private Texture2D GetTextureCopy(Texture2D source)
    {
        // Create a temporary RenderTexture of the same size as the texture
        var tmp = RenderTexture.GetTemporary(
            source.width,
            source.height,
            0,
            RenderTextureFormat.Default,
            RenderTextureReadWrite.Linear);

        // Blit the pixels on texture to the RenderTexture
        Graphics.Blit(source, tmp);
        // Backup the currently set RenderTexture
        var previous = RenderTexture.active;
        // Set the current RenderTexture to the temporary one we created
        RenderTexture.active = tmp;
        // Create a new readable Texture2D to copy the pixels to it
        var myTexture2D = new Texture2D(source.width, source.height);
        // Copy the pixels from the RenderTexture to the new Texture
        myTexture2D.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0);
        myTexture2D.Apply();
        // Reset the active RenderTexture
        RenderTexture.active = previous;
        // Release the temporary RenderTexture
        RenderTexture.ReleaseTemporary(tmp);
        return myTexture2D;
    }

    /// <summary>
    /// The local name is set before the database write, so the refresh triggered by the info dialog
    /// uses the new file even while the update is still in progress. The database document is
    /// matched by username, and only its pictureurl field is replaced.
    /// </summary>
    private async void UpdateResults(string fileName)
    {
        DBManager.profileImageName = fileName;
        var filter = Builders<BsonDocument>.Filter.Eq("username", DBManager.username);
        var update = Builders<BsonDocument>.Update.Set("pictureurl", fileName);
        await DatabaseMongoDB.current.usersCollection.UpdateOneAsync(filter, update);

        var windowsInfo = Instantiate(dialogWindowsInfo, transform);
        var infoDialog = windowsInfo.GetComponent<DialogWindowComponent>();
        infoDialog.textMessage.text = "Image uploaded successfully";
        infoDialog.buttonConfirm.onClick
            .AddListener(() => { ConfirmWindowDelete(infoDialog); });
    }

    public IEnumerator DeleteFile(string fileName, DialogWindowComponent dialog)
    {
        var form = new WWWForm();
        form.AddField("fileName", fileName);
        var authenticatedString = GlobalFunctions.authenticate();
        // The using declaration disposes the request when the coroutine ends, including on the
        // early yield break paths.
        using var www = UnityWebRequest.Post(StateDataController.onlineProfilePicturesUrl + "image_eraser.php", form);
        www.SetRequestHeader("AUTHORIZATION", authenticatedString);

        if (www.result == UnityWebRequest.Result.ConnectionError ||
            www.result == UnityWebRequest.Result.ProtocolError ||
            !string.IsNullOrWhiteSpace(www.error))
        {
            ShowErrorWindow("Download Failed: " + www.error);
            yield break;
        }

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            // On success both the local name and the stored pictureurl become empty, so the next
            // SetProfileImage shows the default sprite and hides Remove.
            DBManager.profileImageName = "";
            var filter = Builders<BsonDocument>.Filter.Eq("username", DBManager.username);
            var update = Builders<BsonDocument>.Update.Set("pictureurl", "");
            DatabaseMongoDB.current.usersCollection.UpdateOne(filter, update);

            dialog.gameObject.GetComponent<AudioSource>().Play();
            dialog.CloseWindow();

            var windowsInfo = Instantiate(dialogWindowsInfo, transform);
            var infoDialog = windowsInfo.GetComponent<DialogWindowComponent>();
            infoDialog.textMessage.text = "Image Removed";
            infoDialog.buttonConfirm.onClick
                .AddListener(() => { ConfirmWindowDelete(infoDialog); });
        }
        else
        {
            ShowErrorWindow("Operation Failed: " + www.error);
        }
    }

    /// <summary>
    /// With no current picture name, nothing is sent and the confirmation dialog stays open.
    /// </summary>
    private void ConfirmDelete(DialogWindowComponent dialog)
    {
        if (DBManager.profileImageName != null && DBManager.profileImageName.Length > 0)
            StartCoroutine(DeleteFile(DBManager.profileImageName, dialog));
    }

    private void CloseDialogWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    /// <summary>
    /// Shared by the upload and removal success dialogs; closing one reloads the picture so the
    /// panel reflects the change.
    /// </summary>
    private void ConfirmWindowDelete(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow(); // this is the confirm window
        SetProfileImage();
    }

    /// <summary>
    /// The toggle states are stored in DBManager and saved before the user data reload is
    /// triggered, so the reload sees the new preferences. The panel then shrinks and deactivates
    /// itself.
    /// </summary>
    private void CloseWindow()
    {
        DBManager.shareScores = toggleShare.isOn;
        DBManager.showMature = toggleMature.isOn;
        SaveDataJSON.SavePlayerData();
        MenuEvents.current.DoLoadUserData();
        transform.DOScale(0f, 0.5f).SetEase(Ease.InBack)
            .OnComplete(() => { gameObject.SetActive(false); });
    }
}
