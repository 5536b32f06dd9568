/*
 * Holds program-wide state in public static fields and the helpers that work on it: status and
 * profile lookups, a reversible character transform, time parsing, SHA-256 hashes, and loading of
 * song assets. A song's audio comes from the asset bundle registered for its codename when there
 * is one, and otherwise from its zip. In a zip, entries are matched by base name and extension in
 * any folder. Images are decoded straight into sprites. Audio and video are first extracted on the
 * thread pool into a cache folder for each zip and then read from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

public static class StateDataController
{
    // Discord
    public static string activity;
    public static string activityDetails;
    public static string currentSong;

    // Server addresses
    public static string assetsOnlineUrl = "https://files.example/assets/";
    public static string onlineProfilePicturesUrl = "https://files.example/profiles/";
    public static string onlineSeasonsUrl = "https://files.example/files/seasons/";
    public static string onlineSongPacksUrl = "https://files.example/files/songpacks/";
    public static bool hasServerConnection;

    // Files
    public static string dataPath = PlayerPrefs.GetString("dataPath", Path.Combine(Application.persistentDataPath, "JDEXE Files"));
    public static string errorMessage;

    // Songs
    public static Dictionary<string, Song> songs = new Dictionary<string, Song>();
    /// <summary>
    /// FindSongAudioFile tries a codename's bundle here first and only then the zip path in
    /// songCodeNameToZipPath.
    /// </summary>
    public static Dictionary<string, AssetBundle> songCodeNameToAssetBundle = new Dictionary<string, AssetBundle>();
    public static Dictionary<string, string> songCodeNameToZipPath = new Dictionary<string, string>();
    public static Dictionary<string, string> dataPathToCodename = new Dictionary<string, string>();
    public static Dictionary<string, int> justDanceStars = new Dictionary<string, int>();
    public static GameObject[] searchSongs = new GameObject[0];
    public static string seachQueue = "";
    public static bool shouldReloadSongs;
    public static AudioSource currentMusicPreview;
    public static int menuZoom;
    public static CurrentSeasonData seasonData = new CurrentSeasonData() { codeName = "", name = "", description = "", type = "" };
    public static string selectedSongName;

    // Song packs
    public static Dictionary<string, SongPack> songPacks = new Dictionary<string, SongPack>();
    public static Dictionary<string, AssetBundle> songPackCodeNameToAssetBundle = new Dictionary<string, AssetBundle>();
    public static Dictionary<string, string> dataPathToCodenameSongPack = new Dictionary<string, string>();
    public static Dictionary<string, OnlineSongPack> onlineSongPacks = new Dictionary<string, OnlineSongPack>();
    public static bool shouldReloadSongPacks;

    // Menus
    public static string menuCommand = "home";
    public static GameObject lastMenu;
    public static EnumIds.Activity selectedActivity;
    public static EnumIds.Gamemode selectedGamemode;
    public static List<string> nonStopShufflePlayed = new List<string>();
    public static Dictionary<string, LeaderboardData> leaderBoardTop = new Dictionary<string, LeaderboardData>();
    public static int myHighScore;
    public static int scoreObjective;

    // Profiles
    public static Dictionary<string, GameData> profilesGameData = new Dictionary<string, GameData>();
    public static GameData currentGameData;
    public static string selectedProfileId;
    public static int profilesCount;
    public static bool hasSelectedDancerCard;
    public static string selectedDancerCard;
    public static Dictionary<string, PlayerCard> playerCards = new Dictionary<string, PlayerCard>();
    public static Dictionary<int, string> playerIDtoName = new Dictionary<int, string>();

    // Customization catalogue
    public static List<string> colors = new List<string>();
    public static Dictionary<string, string> avatars = new Dictionary<string, string>();
    public static List<string> aliases = new List<string>();
    public static Dictionary<string, string> feedbackStyles = new Dictionary<string, string>();
    public static Dictionary<string, string> menuSongs = new Dictionary<string, string>();

    // Players
    public static List<string> activePlayers = new List<string>();
    public static List<string> connectedPlayers = new List<string>();
    public static string[] joyconConnectedPlayers;
    public static string leaderPlayer;
    public static Dictionary<string, PlayerCardData> selectedCoachByPlayerId = new Dictionary<string, PlayerCardData>();

    // Gameplay
    public static GameObject gameController;
    public static string songNameCode;
    public static int selectedCoach;
    public static bool isPlayingSong;
    public static double elapsedSongTime;
    public static int currentSongBpm;
    public static int maxCurrentSongScore;
    public static bool devMode;

    // JD Maker
    public static string jdMakerSongPath;
    public static string jdMakerSongCodename;
    public static VideoPlayer jdMakerVideoPlayer;
    public static float jdMakerVideoStartTime;
    public static int timeChangesCount;

    /// <summary>
    /// The key EncryptDecryptJson applies one character per text character, starting over at its
    /// start when the text is longer.
    /// </summary>
    private const string encryptionKey = "JDEXE-46751946";
    private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
    private static readonly string[] audioExtensions = { ".ogg", ".mp3", ".wav" };
    private static readonly string[] videoExtensions = { ".mp4", ".webm", ".mov" };

    // Read once here: the zip extraction runs on the thread pool, where Unity refuses persistentDataPath.
    public static string CacheFolder = Path.Combine(Application.persistentDataPath, "Cache");

    /// <summary>
    /// True for the vip, helper and crew player types; any other type returns
    /// DBManager.isDancerOfTheWeek.
    /// </summary>
    public static bool CheckForVipStatus()
    {
        switch (DBManager.playerType)
        {
            case "vip":
            case "helper":
            case "crew":
                return true;
        }
        return DBManager.isDancerOfTheWeek;
    }

    public static GameData GetProfileGameData(string profileId)
    {
        GameData data;
        // A null id returns null here, because TryGetValue would throw on a null key; an unknown
        // id also gives null.
        return profileId != null && profilesGameData.TryGetValue(profileId, out data) ? data : null;
    }

    /// <summary>
    /// XORs each character with the key character at index i modulo the key length. Applying it to
    /// its own output therefore gives back the input, and the result always has the same length as
    /// the input.
    /// </summary>
    public static string EncryptDecryptJson(string json)
    {
        StringBuilder result = new StringBuilder(json.Length);
        for (int i = 0; i < json.Length; i++)
        {
            result.Append((char)(json[i] ^ encryptionKey[i % encryptionKey.Length]));
        }
        return result.ToString();
    }

    /// <summary>
    /// Accepts seconds or minutes:seconds with a dot as the decimal mark in every culture: "1:30.5"
    /// gives 90.5 and "45" gives 45. Text that is not a number throws FormatException.
    /// </summary>
    public static float ParseTime(string time)
    {
        time = time.Trim();
        float minutes = 0;
        if (time.Contains(":"))
        {
            string[] parts = time.Split(':');
            minutes = float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            time = parts[1];
        }
        return minutes * 60f + float.Parse(time, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the SHA-256 of the UTF-8 bytes as lowercase hex, which is always 64 characters.
    /// </summary>
    public static string HashPassword(string password)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(password));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static string UsernameToID(string username, int length)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(username ?? ""));
        // A null username hashes like an empty one; length is how many of the 64 hex digits to
        // keep and must lie between 0 and 64, or Substring throws.
        return Convert.ToHexString(hash).ToLowerInvariant().Substring(0, length);
    }

    public static void SeparateAndAssignColors(Color color, Material target)
    {
        // Sets the material's main colour to the given colour unchanged.
        target.color = color;
    }

    // Song zips: assets are found by base name in any folder of the archive

    private static ZipArchiveEntry FindEntry(ZipArchive zip, string baseName, string[] extensions)
    {
        // Matches on the entry's file name alone, so folders inside the zip do not matter. The
        // extension is compared lowercased, the base name ignores case, and the first match in
        // archive order wins.
        return zip.Entries.FirstOrDefault(e => extensions.Contains(Path.GetExtension(e.Name).ToLowerInvariant())
            && string.Equals(Path.GetFileNameWithoutExtension(e.Name), baseName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns null when no .json entry has that base name; the archive is opened and closed again
    /// on every call.
    /// </summary>
    public static string LoadJsonFromZip(string zipPath, string entryBaseName)
    {
        using ZipArchive zip = ZipFile.OpenRead(zipPath);
        ZipArchiveEntry entry = FindEntry(zip, entryBaseName, new[] { ".json" });
        if (entry == null) return null;
        using StreamReader reader = new StreamReader(entry.Open());
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Returns null when no image entry matches or its bytes do not decode.
    /// </summary>
    public static Sprite LoadSpriteFromZip(string zipPath, string assetName)
    {
        using ZipArchive zip = ZipFile.OpenRead(zipPath);
        ZipArchiveEntry entry = FindEntry(zip, assetName, imageExtensions);
        if (entry == null) return null;
        using MemoryStream data = new MemoryStream();
        using Stream entryStream = entry.Open();
        entryStream.CopyTo(data);
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(data.ToArray())) return null;
        // LoadImage has already resized the 2×2 texture to the image, so the sprite covers the
        // whole picture with a centred pivot.
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = assetName;
        return sprite;
    }

    /// <summary>
    /// Returns the full path of the extracted file, or "" when no entry matches; files go to
    /// Cache/&lt;zip name without extension&gt;/&lt;entry name&gt;.
    /// </summary>
    private static string ExtractToCache(string zipPath, string assetName, string[] extensions)
    {
        using ZipArchive zip = ZipFile.OpenRead(zipPath);
        ZipArchiveEntry entry = FindEntry(zip, assetName, extensions);
        if (entry == null) return "";
        string folder = Path.Combine(CacheFolder, Path.GetFileNameWithoutExtension(zipPath));
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, entry.Name);
        // An existing cached file is reused when its size equals the entry's uncompressed size;
        // otherwise it is overwritten.
        if (!File.Exists(path) || new FileInfo(path).Length != entry.Length)
        {
            entry.ExtractToFile(path, true);
        }
        return path;
    }

    public static async UniTask<string> GetVideoFromZip(string zipPath, string assetName)
    {
        // The caller gets the cached file path, or "" when the zip holds no video of that name.
        return await UniTask.RunOnThreadPool(() => ExtractToCache(zipPath, assetName, videoExtensions));
    }

    /// <summary>
    /// Looks up fileBaseName followed by suffix. It returns null when the codename has no bundle
    /// and no zip, when no audio entry matches, or when the clip fails to load.
    /// </summary>
    public static async UniTask<AudioClip> FindSongAudioFile(string songCodeName, string fileBaseName, string suffix)
    {
        AssetBundle bundle;
        // A registered bundle is used alone, without a fallback to the zip; a bundle that was
        // unloaded compares equal to null under Unity's object equality and falls through to the
        // zip.
        if (songCodeNameToAssetBundle.TryGetValue(songCodeName, out bundle) && bundle != null)
        {
            return await bundle.LoadAssetAsync<AudioClip>(fileBaseName + suffix) as AudioClip;
        }
        string zipPath;
        if (!songCodeNameToZipPath.TryGetValue(songCodeName, out zipPath))
        {
            return null;
        }
        string path = await UniTask.RunOnThreadPool(() => ExtractToCache(zipPath, fileBaseName + suffix, audioExtensions));
        if (path == "") return null;
        string extension = Path.GetExtension(path).ToLowerInvariant();
        // The extension picks the decoder: .ogg as Ogg Vorbis, .mp3 as MPEG, and anything else,
        // here .wav, as WAV.
        AudioType type = extension == ".ogg" ? AudioType.OGGVORBIS : extension == ".mp3" ? AudioType.MPEG : AudioType.WAV;
        using UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + path, type);
        await request.SendWebRequest();
        // A failed request yields null rather than an exception.
        return request.result == UnityWebRequest.Result.Success ? DownloadHandlerAudioClip.GetContent(request) : null;
    }
}
