using System.IO;
using TMPro;
using UnityEngine;

public class JdMakerSongData : MonoBehaviour
{
    [SerializeField] private MenuJDMaker menuJDMaker;

    [Header("Texts")]
    [SerializeField] private TextMeshProUGUI textSongName;
    [SerializeField] private TextMeshProUGUI textArtist;
    [SerializeField] private TextMeshProUGUI textBpm;
    [SerializeField] private TextMeshProUGUI textCoaches;
    [SerializeField] private TextMeshProUGUI textDifficulty;

    public void SetSongData(string projectPath)
    {
        string songDataPath = Path.Combine(projectPath, "songdata.json");
        if (!File.Exists(songDataPath))
        {
            textSongName.text = "";
            textArtist.text = "";
            textBpm.text = "";
            textCoaches.text = "";
            textDifficulty.text = "";
            return;
        }

        BundleSongsReader.SongList songList = JsonUtility.FromJson<BundleSongsReader.SongList>(File.ReadAllText(songDataPath));
        BundleSongsReader.SongData songData = songList.songdata[0];

        textSongName.text = songData.songName;
        textArtist.text = songData.artist;
        textBpm.text = songData.bpm.ToString();
        textCoaches.text = songData.players.ToString();
        textDifficulty.text = songData.difficulty.ToString();

        menuJDMaker.SetBPM(songData.bpm);
        menuJDMaker.SetCoachesCount(songData.players);
    }
}
