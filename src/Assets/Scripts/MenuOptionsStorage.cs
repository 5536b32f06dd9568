/*
 * Manages the folder holding the game data, whose path is kept in the static
 * StateDataController.dataPath and read by other code. The buttons open that folder in Windows
 * Explorer, pick a new parent folder through a file-browser dialog, or reload songs and song
 * packs. Choosing a folder creates a "JDEXE Files" subfolder under it if needed and stores that
 * path in memory and PlayerPrefs. It then reloads the data and shows a confirmation dialog that
 * plays a sound and closes on confirm.
 */
using SimpleFileBrowser;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuOptionsStorage : MonoBehaviour
{
    [Header("Game Data")]

    [SerializeField]
    Button
        buttonReloadData;

    [SerializeField]
    Button
       buttonOpenFolder;

    [SerializeField]
    Button
       buttonChangePath;

    [SerializeField]
    TextMeshProUGUI
        textFilesPath;

    [SerializeField]
    GameObject
        dialogWindowsInfo;

    [SerializeField]
    Transform
        fullscreenPopupsPanel;

    void Start()
    {
        buttonReloadData.onClick.AddListener(ReloadData);
        buttonOpenFolder.onClick.AddListener(OpenFilesFolder);
        buttonChangePath.onClick.AddListener(ChangeFilesPath);

        textFilesPath.text = StateDataController.dataPath;

    }

    void OpenFilesFolder()
    {
        // Explorer takes backslash separators; quotes are stripped and the path is wrapped in one
        // pair so spaces do not split it into several arguments.
        var newPath = StateDataController.dataPath.Replace("/", "\\");
        Process.Start("explorer.exe", "\"" + newPath.Replace("\"", "") + "\"");
    }

    void ChangeFilesPath()
    {
        // Folder pick mode with single selection; the first lambda gets the chosen paths, the
        // second runs on cancel.
        FileBrowser.ShowLoadDialog((paths) => {
            UnityEngine.Debug.Log("Selected: " + paths[0]);
            string newPath = paths[0];

            if (newPath != null)
            {
                SaveNewPath(newPath);
            }

        },
            () => {
                UnityEngine.Debug.Log("Canceled");
            },
            FileBrowser.PickMode.Folders, false, null, null,
            "Select new Folder for Files",
            "Select");
    }

    void SaveNewPath(string path)
    {
        //Create JDEXE Files folder

        string folderName = "JDEXE Files";
        // Data goes into this subfolder of the chosen folder, not into the chosen folder itself.
        string folderPath = System.IO.Path.Combine(path, folderName);

        if (!System.IO.Directory.Exists(folderPath))
        {
            UnityEngine.Debug.Log("Directory doesn't exists, creating JDEXE Files folder");

            System.IO.Directory.CreateDirectory(folderPath);

        }

        textFilesPath.text = folderPath;
        StateDataController.dataPath = folderPath;
        //Save
        PlayerPrefs.SetString("dataPath", folderPath);

        GameObject instantiatedWindow = Instantiate(dialogWindowsInfo, fullscreenPopupsPanel);
        DialogWindowComponent infoDialog = instantiatedWindow.GetComponent<DialogWindowComponent>();

        infoDialog.textMessage.text = "The file path has been changed correctly.";
        infoDialog.buttonConfirm.onClick.AddListener(() => { ConfirmWindowClose(infoDialog); });

        // Reloads so the song and pack lists reflect the files in the new location.
        MenuEvents.current.ReloadSongs();
        MenuEvents.current.ReloadSongPacks();
    }

    void ReloadData()
    {
        MenuEvents.current.ReloadSongs();
        MenuEvents.current.ReloadSongPacks();

        GameObject instantiatedWindow = Instantiate(dialogWindowsInfo, fullscreenPopupsPanel);
        DialogWindowComponent infoDialog = instantiatedWindow.GetComponent<DialogWindowComponent>();

        infoDialog.textMessage.text = "The data has been reloaded";
        infoDialog.buttonConfirm.onClick.AddListener(() => { ConfirmWindowClose(infoDialog); });
    }

    private void ConfirmWindowClose(DialogWindowComponent dialog)
    {
        // Expects an AudioSource on the dialog prefab; it plays before the window closes.
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }
}
