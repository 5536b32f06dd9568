/*
 * Edits a project's song data: SetSongData fills the inputs from the project's songdata.json, or
 * clears them when the file is missing, and the save button writes them back into that file. Each
 * load and save passes the bpm and coach count on to menuJDMaker. The bpm input and the coaches
 * dropdown also pass their values on as soon as they change, before any save.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class JdMakerSongData : MonoBehaviour
{
    [SerializeField] private MenuJDMaker menuJDMaker;

    [Header("Inputs")]
    [SerializeField] private TMP_InputField inputSongName;
    [SerializeField] private TMP_InputField inputArtist;
    [SerializeField] private TMP_InputField inputBpm;
    [SerializeField] private TMP_InputField inputDifficulty;
    [SerializeField] private TMP_Dropdown dropdownCoachesCount;
    [SerializeField] private Button buttonSave;

    /// <summary>
    /// The first entry of the loaded file, kept so a save rewrites its other fields unchanged; null
    /// when the project has no file.
    /// </summary>
    private BundleSongsReader.SongData songData;

    private void Start()
    {
        // A bpm that does not parse is passed on as 0, because TryParse leaves its out value at 0
        // on failure.
        inputBpm.onEndEdit.AddListener(value => { int.TryParse(value, out int bpm); menuJDMaker.SetBPM(bpm); });
        // The dropdown index is zero-based: index 0 means one coach.
        dropdownCoachesCount.onValueChanged.AddListener(value => menuJDMaker.SetCoachesCount(value + 1));
        buttonSave.onClick.AddListener(SaveSongData);
    }

    public void SetSongData(string projectPath)
    {
        string songDataPath = Path.Combine(projectPath, "songdata.json");
        if (!File.Exists(songDataPath))
        {
            songData = null;
            inputSongName.text = "";
            inputArtist.text = "";
            inputBpm.text = "";
            inputDifficulty.text = "";
            dropdownCoachesCount.value = 0;
            menuJDMaker.SetBPM(0);
            menuJDMaker.SetCoachesCount(1);
            return;
        }

        BundleSongsReader.SongList songList = JsonUtility.FromJson<BundleSongsReader.SongList>(File.ReadAllText(songDataPath));
        // Only the first entry of the file's songdata array is read, so the file must hold at
        // least one.
        songData = songList.songdata[0];

        inputSongName.text = songData.songName;
        inputArtist.text = songData.artist;
        inputBpm.text = songData.bpm.ToString();
        inputDifficulty.text = songData.difficulty.ToString();
        // Players is clamped to 1–6 only for the dropdown: 8 players selects index 5 and 0 players
        // selects index 0, while SetCoachesCount below still gets the unclamped count.
        dropdownCoachesCount.value = Mathf.Clamp(songData.players, 1, 6) - 1;

        menuJDMaker.SetBPM(songData.bpm);
        menuJDMaker.SetCoachesCount(songData.players);
    }

    private void SaveSongData()
    {
        if (songData == null)
        {
            songData = new BundleSongsReader.SongData { menuColor = "FFFFFF", menuSecondaryColor = "FFFFFF", lyricsColor = "FFFFFF", version = 1 };
        }

        songData.songCodeName = menuJDMaker.GetProjectCodename();
        songData.songName = inputSongName.text;
        songData.artist = inputArtist.text;
        // Text that does not parse is saved as 0.
        int.TryParse(inputBpm.text, out songData.bpm);
        int.TryParse(inputDifficulty.text, out songData.difficulty);
        songData.players = dropdownCoachesCount.value + 1;

        // The file is rewritten whole and pretty-printed, with this entry as its single entry.
        string json = JsonUtility.ToJson(new BundleSongsReader.SongList { songdata = new[] { songData } }, true);
        File.WriteAllText(Path.Combine(menuJDMaker.GetProjectPath(), "songdata.json"), json);

        menuJDMaker.SetBPM(songData.bpm);
        menuJDMaker.SetCoachesCount(songData.players);
        PopupsHandler.current.ShowInfoWindow("Song data saved!", null, CloseWindow);
    }

    /// <summary>
    /// Plays the dialog's own sound before closing it, so the dialog object must carry an
    /// AudioSource.
    /// </summary>
    private void CloseWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }
}
