/*
 * Shows a progress window while one song bundle downloads over HTTP into the Songs folder under
 * StateDataController.dataPath. DownloadSong activates the window, loads the cover asynchronously,
 * and starts a WebClient download to a .part file; progress events update the bar and text. On
 * success, the .part file is moved onto the final name and a notification is posted. On error, the
 * .part file is deleted and an error popup is shown. Either way the window is hidden and
 * MenuEvents.DoNextSongToDownload is raised, so queued downloads run one after another.
 */
using System.ComponentModel;
using UnityEngine;
using DG.Tweening;
using System.IO;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;
using TMPro;
using System.Net;
using Cysharp.Threading.Tasks;

public class DownloadingWindow : MonoBehaviour
{
    [Header("Objects")]
    [SerializeField] GameObject downloadIconAnimation;
    [SerializeField] GameObject dialogWindowDelete;
    [SerializeField] GameObject dialogWindowInfo;
    [SerializeField] GameObject notificationDownloadPrefab;
    [SerializeField] GameObject notificationPanel;

    [Header("Images")]
    [SerializeField] Image barFill;
    [SerializeField] Image imageCover;


    [Header("Texts")]
    [SerializeField] TextMeshProUGUI textSongName;
    [SerializeField] TextMeshProUGUI textDownloadProgress;

    private string songDownloadCodeName;
    private string songDownloadTitle;

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// songDownloadCodeName and songDownloadTitle are set before SetCoverImage and DownloadAsset
    /// run, because those methods and the completion handler read them.
    /// </summary>
    public void DownloadSong(string songCodeName, string songTitle)
    {
        this.gameObject.SetActive(true);
        Debug.Log("Downloading Song: " + songCodeName);
        songDownloadCodeName = songCodeName;
        textSongName.text = "Downloading: " + songTitle;
        songDownloadTitle = songTitle;
        SetCoverImage();
        DownloadAsset(songCodeName);
    }

    /// <summary>
    /// This is async void and is not awaited, so the cover can arrive after the download has
    /// started. A null sprite falls back to the default cover.
    /// </summary>
    public async void SetCoverImage()
    {
        Sprite urlSprite = await GameUtilities.GetRemoteSprite(GameUtilities.GetSongUrlFile(songDownloadCodeName) + "_cover.jpg");

        if(urlSprite != null)
        {
            imageCover.sprite = urlSprite;
        } else {
            imageCover.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
        }
    }

    /// <summary>
    /// Raises SongDownloaded first. Only after the 0.3-second shrink does it hide the window and
    /// request the next download.
    /// </summary>
    public void ShowNotificationCompleted()
    {
        var notificationDownload = Instantiate(notificationDownloadPrefab, notificationPanel.transform).GetComponent<NotificationDownloadComponent>();
        notificationDownload.SetNotificationText(songDownloadTitle + " has been downloaded successfully!");
        notificationDownload.SetNotificationType(NotificationDownloadComponent.NotificationType.Completed);
        MenuEvents.current.SongDownloaded(songDownloadCodeName);

        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(0f, 0.3f).SetEase(Ease.InBack));
        sequence.AppendCallback(() =>
        {
            this.gameObject.SetActive(false);
            MenuEvents.current.DoNextSongToDownload();
        });
    }

    private void OnEnable()
    {
        transform.localScale = new Vector2(0,0);
        transform.DOScale(1f,0.3f).SetEase(Ease.OutBack);
        downloadIconAnimation.SetActive(true);
    }

    /// <summary>
    /// The try block covers only starting the download. Errors during the transfer arrive through
    /// DownloadFileCompleted as e.Error.
    /// </summary>
    private void DownloadAsset(string songCodeName)
    {
        string fileUrl = GameUtilities.GetSongUrlFile(songDownloadCodeName) + ".bundle";
        Debug.Log("Downloading:" + fileUrl);
        string saveFile = Path.Combine(StateDataController.dataPath, "Songs");
        saveFile = Path.Combine(saveFile, songCodeName + ".bundle");

        string auth = GlobalFunctions.authenticate();

        try
        {
            using (WebClient webClient = new WebClient())
            {
                webClient.Headers.Add("Authorization", auth);
                webClient.DownloadProgressChanged += Client_DownloadProgressChanged;
                webClient.DownloadFileCompleted += DownloadFileCompleted;

                // Downloaded beside the installed file, which is only replaced once the download succeeds
                webClient.DownloadFileAsync(new Uri(fileUrl), saveFile + ".part");
            }
        }
        catch (WebException ex)
        {
            string messageText = "Web error: " + ex.Message;
            PopupsHandler.current.ShowErrorWindow(messageText, "OK", CloseWindow);
        }
        catch (IOException ex)
        {
            string messageText = "File error: " + ex.Message;
            PopupsHandler.current.ShowErrorWindow(messageText, "OK", CloseWindow);
        }
    }

    void CloseWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    void Client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
    {
        // Integer division by 1,000,000 truncates, so 2,500,000 bytes shows as 2MB. When the total
        // size is unknown, TotalBytesToReceive is -1, which shows as 0MB.
        textDownloadProgress.text = (e.BytesReceived / 1000000).ToString() + "MB / " + (e.TotalBytesToReceive / 1000000).ToString() + "MB";
        barFill.fillAmount = (e.ProgressPercentage / 100f);
    }

    /// <summary>
    /// File.Move with overwrite set to true replaces an installed bundle of the same name.
    /// </summary>
    void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        string saveFile = Path.Combine(StateDataController.dataPath, "Songs", songDownloadCodeName + ".bundle");
        
        // Only notify when the download finished without errors
        if (e.Error == null)
        {
            File.Move(saveFile + ".part", saveFile, true);
            ShowNotificationCompleted();
        }
        else
        {
            File.Delete(saveFile + ".part");
            PopupsHandler.current.ShowErrorWindow("Download failed: " + songDownloadTitle + "\n" + e.Error.Message, "OK", CloseWindow);
            // Unlike the success path, this hides the window at once without the shrink tween,
            // then requests the next song.
            this.gameObject.SetActive(false);
            MenuEvents.current.DoNextSongToDownload();
        }
    }
}
