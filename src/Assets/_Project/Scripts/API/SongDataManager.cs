/*
 * Loads the song list and the pack list from one JSON web endpoint when the component starts,
 * keeps both in memory, and serves copies, filters and lookups over them. A single instance,
 * created on demand if none exists, owns that state. Start launches two independent fetch
 * coroutines, and each one ends by setting either a ready flag or a failed flag. Callers either
 * read the cached lists directly, which are empty until loading finishes, or run wait coroutines
 * that poll each frame until a flag is set and then invoke a success or error callback. Single
 * song and pack details are not cached: each call sends its own request and returns the parsed
 * object through callbacks. The serializable classes below give the JSON shapes that JsonUtility
 * maps by field name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Manages song data from API for the game
/// Fetches and caches songs and song packs data
/// </summary>
public class SongDataManager : MonoBehaviour
{
    /// <summary>
    /// The one live instance, assigned either by Awake or by the getter below.
    /// </summary>
    private static SongDataManager _instance;
    public static SongDataManager instance 
    { 
        get 
        {
            // If nothing exists yet, the getter builds a host GameObject. AddComponent runs Awake
            // at once on an active object, so _instance is set, and Start, which begins the
            // fetches, runs later.
            if (_instance == null)
            {
                // Create a new GameObject
                GameObject go = new GameObject("SongDataManager");
                _instance = go.AddComponent<SongDataManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Every request appends an action query parameter to this base address.
    /// </summary>
    private const string API_BASE = "https://songs-api.example/songs.php";

    /// <summary>
    /// The cached lists are replaced wholesale on a successful fetch. They stay empty before that
    /// and after a failure.
    /// </summary>
    private List<SongApiEntry> _songs = new List<SongApiEntry>();
    private List<PackApiEntry> _packs = new List<PackApiEntry>();

    /// <summary>
    /// For each list, ready and failed are end states and only one of them is ever set. While both
    /// are false the fetch is still pending, and the wait coroutines keep looping.
    /// </summary>
    private bool _songsReady = false;
    private bool _packsReady = false;
    private bool _songsFailed = false;
    private bool _packsFailed = false;

    public bool SongsReady => _songsReady;
    public bool PacksReady => _packsReady;

    void Awake()
    {
        // A second copy destroys its own GameObject, so only the first survives. DontDestroyOnLoad
        // then keeps that first one across scene loads.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        // The two fetches run concurrently, and one failing leaves the other untouched.
        StartCoroutine(FetchSongsCoroutine());
        StartCoroutine(FetchPacksCoroutine());
    }

    // ── Callbacks-based API ───────────────────────────────────────────────────

    public List<SongApiEntry> GetAllSongs()
    {
        // Returns a new list, so adding to or removing from it does not change the cache, though
        // the entry objects are shared.
        return new List<SongApiEntry>(_songs);
    }

    public SongApiEntry GetSongByCodename(string codename)
    {
        // Uses an exact, case-sensitive match and takes the first hit when codenames repeat.
        // Returns null when nothing matches or before the songs have loaded.
        return _songs.FirstOrDefault(s => s.codename == codename);
    }

    public List<SongApiEntry> GetSongsByStatus(string status)
    {
        // Uses an exact string match. Gives an empty list when nothing matches or before loading.
        return _songs.Where(s => s.status == status).ToList();
    }

    public List<SongApiEntry> GetSongsByType(string type)
    {
        return _songs.Where(s => s.type == type).ToList();
    }

    public List<PackApiEntry> GetPacks()
    {
        return new List<PackApiEntry>(_packs);
    }

    /// <summary>
    /// Yields once per frame until the songs fetch sets a flag. On success it passes a fresh copy
    /// of the list; otherwise it sends a fixed message. It must be driven by StartCoroutine to
    /// progress.
    /// </summary>
    public IEnumerator WaitForSongsCoroutine(System.Action<List<SongApiEntry>> onReady, System.Action<string> onError = null)
    {
        while (!_songsReady && !_songsFailed)
            yield return null;

        if (_songsReady)
            onReady?.Invoke(new List<SongApiEntry>(_songs));
        else
            onError?.Invoke("Songs not available");
    }

    public IEnumerator GetPacksCoroutine(System.Action<List<PackApiEntry>> onSuccess, System.Action<string> onError)
    {
        // Uses the same polling as the songs wait, but on the pack flags.
        while (!_packsReady && !_packsFailed)
            yield return null;

        if (_packsReady)
            onSuccess?.Invoke(new List<PackApiEntry>(_packs));
        else
            onError?.Invoke("Failed to load song packs");
    }

    /// <summary>
    /// Async song list fetch with callbacks
    /// </summary>
    public void GetAllSongsAsync(System.Action<List<SongApiEntry>> onSuccess, System.Action<string> onError)
    {
        // WaitForSongsCoroutine always hands this lambda a new list. Failures therefore reach the
        // caller through the onError passed as its second argument.
        StartCoroutine(WaitForSongsCoroutine(songs =>
        {
            if (songs != null)
                onSuccess?.Invoke(songs);
            else
                onError?.Invoke("Songs not available");
        }, onError));
    }

    /// <summary>
    /// Fetches full song detail (including pack list) by codename
    /// </summary>
    public void GetSongDetail(string codename, System.Action<SongDetailApiEntry> onSuccess, System.Action<string> onError)
    {
        // The coroutine runs on this component, so the request stops if this object is destroyed
        // or deactivated.
        StartCoroutine(GetSongByCodenameCoroutine(codename, onSuccess, onError));
    }

    /// <summary>
    /// Fetches pack detail (including full song list) by codename
    /// </summary>
    public void GetPackByCodename(string codename, System.Action<PackDetailApiEntry> onSuccess, System.Action<string> onError)
    {
        StartCoroutine(GetPackByCodenameCoroutine(codename, onSuccess, onError));
    }

    /// <summary>
    /// Fetches a song's full detail including its packs
    /// </summary>
    public IEnumerator GetSongByCodenameCoroutine(string codename, System.Action<SongDetailApiEntry> onSuccess, System.Action<string> onError)
    {
        // EscapeURL encodes the codename so that characters such as spaces or & can't break the
        // query string.
        string url = $"{API_BASE}?action=song&codename={UnityWebRequest.EscapeURL(codename)}";
        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            req.SetRequestHeader("Accept", "application/json");
            req.SetRequestHeader("Content-Type", "application/json");
            // Waits until the response arrives. The using block disposes the request on every exit
            // path, including yield break.
            yield return req.SendWebRequest();

            // Connection errors, HTTP error statuses and data processing errors all fail here, and
            // req.error is passed on.
            if (req.result != UnityWebRequest.Result.Success)
            {
                onError?.Invoke(req.error);
                yield break;
            }

            SongDetailResponse response = JsonUtility.FromJson<SongDetailResponse>(req.downloadHandler.text);
            // The server reports a logical failure with success=false. Its message is forwarded,
            // or "Song not found" when the message is null.
            if (response == null || !response.success)
            {
                onError?.Invoke(response?.message ?? "Song not found");
                yield break;
            }

            onSuccess?.Invoke(response.song);
        }
    }

    /// <summary>
    /// Fetches a pack's full detail including songs
    /// </summary>
    public IEnumerator GetPackByCodenameCoroutine(string codename, System.Action<PackDetailApiEntry> onSuccess, System.Action<string> onError)
    {
        // Follows the same request and response flow as the song detail above, using the pack
        // action and envelope.
        string url = $"{API_BASE}?action=pack&codename={UnityWebRequest.EscapeURL(codename)}";
        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            req.SetRequestHeader("Accept", "application/json");
            req.SetRequestHeader("Content-Type", "application/json");
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                onError?.Invoke(req.error);
                yield break;
            }

            PackDetailResponse response = JsonUtility.FromJson<PackDetailResponse>(req.downloadHandler.text);
            if (response == null || !response.success)
            {
                onError?.Invoke(response?.message ?? "Pack not found");
                yield break;
            }

            onSuccess?.Invoke(response.pack);
        }
    }

    // ── Private coroutines ────────────────────────────────────────────────────

    private IEnumerator FetchSongsCoroutine()
    {
        // Runs once from Start. On every path it sets exactly one of _songsReady or _songsFailed,
        // which ends any waiting coroutines.
        string url = $"{API_BASE}?action=songs";
        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            req.SetRequestHeader("Accept", "application/json");
            req.SetRequestHeader("Content-Type", "application/json");
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[SongDataManager] FetchSongs failed: {req.error}");
                _songsFailed = true;
                yield break;
            }

            SongsListResponse response = null;
            // JsonUtility throws ArgumentException on text that is not valid JSON. Catching it
            // leaves response null, and the next check then counts that as a failure.
            try { response = JsonUtility.FromJson<SongsListResponse>(req.downloadHandler.text); } catch (ArgumentException) { }
            if (response == null || !response.success)
            {
                Debug.LogWarning($"[SongDataManager] FetchSongs error: {response?.message ?? "null response"}");
                _songsFailed = true;
                yield break;
            }

            // A successful body without a songs array becomes an empty list, so the getters and
            // filters never see null.
            _songs = response.songs ?? new List<SongApiEntry>();
            // The flag is raised only after _songs is assigned, so a waiter that sees ready always
            // copies the new list.
            _songsReady = true;
            Debug.Log($"[SongDataManager] Loaded {_songs.Count} songs");
        }
    }

    private IEnumerator FetchPacksCoroutine()
    {
        string url = $"{API_BASE}?action=packs";
        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            req.SetRequestHeader("Accept", "application/json");
            req.SetRequestHeader("Content-Type", "application/json");
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[SongDataManager] FetchPacks failed: {req.error}");
                _packsFailed = true;
                yield break;
            }

            PacksListResponse response = null;
            // Malformed pack JSON is handled the same way as for songs: the exception is swallowed
            // and the fetch is marked failed.
            try { response = JsonUtility.FromJson<PacksListResponse>(req.downloadHandler.text); } catch (ArgumentException) { }
            if (response == null || !response.success)
            {
                Debug.LogWarning($"[SongDataManager] FetchPacks error: {response?.message ?? "null response"}");
                _packsFailed = true;
                yield break;
            }

            _packs = response.packs ?? new List<PackApiEntry>();
            _packsReady = true;
            Debug.Log($"[SongDataManager] Loaded {_packs.Count} packs");
        }
    }
}

// ── Data models (plain serializable classes for JsonUtility) ─────────────────

[Serializable]
public class SongApiEntry
{
    /// <summary>
    /// JsonUtility fills these public fields by exact name match with the JSON keys. A key with no
    /// matching field is ignored, and a missing key leaves the field at its default. All values,
    /// including order and season_id, are kept as strings.
    /// </summary>
    public string codename;
    public string songname;
    public string artist;
    public string season_id;
    public string status;
    public string type;
    public string agetype;
    public string order;
    public string season_codename;
    public string season_name;
}

/// <summary>
/// A short pack reference that appears in a song detail's packs list.
/// </summary>
[Serializable]
public class SongPackRef
{
    public string codename;
    public string songpackname;
    public string menucolor;
}

/// <summary>
/// Repeats the SongApiEntry fields and adds the list of packs that contain the song, as returned by
/// the song action.
/// </summary>
[Serializable]
public class SongDetailApiEntry
{
    public string codename;
    public string songname;
    public string artist;
    public string season_id;
    public string status;
    public string type;
    public string agetype;
    public string order;
    public string season_codename;
    public string season_name;
    public List<SongPackRef> packs;
}

/// <summary>
/// One element of the cached pack list loaded at startup.
/// </summary>
[Serializable]
public class PackApiEntry
{
    public string codename;
    public string songpackname;
    public string description;
    public string menucolor;
    public string madeby;
    public string agetype;
    public string order;
}

/// <summary>
/// The song form listed inside a pack detail. It carries no season fields.
/// </summary>
[Serializable]
public class PackSongEntry
{
    public string codename;
    public string songname;
    public string artist;
    public string status;
    public string type;
    public string agetype;
    public string order;
}

[Serializable]
public class PackDetailApiEntry
{
    public string codename;
    public string songpackname;
    public string description;
    public string menucolor;
    public string madeby;
    public string agetype;
    public string order;
    /// <summary>
    /// song_count is sent by the server on its own, and nothing here checks it against songs.Count.
    /// </summary>
    public int song_count;
    public List<PackSongEntry> songs;
}

/// <summary>
/// The envelope for the songs list action. Only success, message and songs are read here.
/// </summary>
[Serializable]
public class SongsListResponse
{
    public bool success;
    public string message;
    public int count;
    public List<SongApiEntry> songs;
}

/// <summary>
/// The envelope for a single song lookup. song is used only when success is true.
/// </summary>
[Serializable]
public class SongDetailResponse
{
    public bool success;
    public string message;
    public SongDetailApiEntry song;
}

/// <summary>
/// The envelope for the pack list action, with the same layout as the songs envelope.
/// </summary>
[Serializable]
public class PacksListResponse
{
    public bool success;
    public string message;
    public int count;
    public List<PackApiEntry> packs;
}

/// <summary>
/// The envelope for a single pack lookup, checked in the same way as the song detail.
/// </summary>
[Serializable]
public class PackDetailResponse
{
    public bool success;
    public string message;
    public PackDetailApiEntry pack;
}

// ── Submit Score Models ───────────────────────────────────────────────────────

[Serializable]
public class SubmitScoreResult
{
    /// <summary>
    /// The result returned after a score is submitted. Fields are mapped by name like the other
    /// models.
    /// </summary>
    public int score;
    public int stars;
    public bool highscore_beaten;
    public int previous_best;
    public int leaderboard_rank;
    public int song_play_count;
    public int song_total_stars;
}

[Serializable]
public class SubmitScoreResponse
{
    public bool success;
    public string message;
    public SubmitScoreResult result;
}

// ── Highscore Models ──────────────────────────────────────────────────────────

[Serializable]
public class HighscoreEntry
{
    public int rank;
    public string username;
    public int score;
    public int stars;
    /// <summary>
    /// The timestamp is kept as the raw string and is not parsed into a date.
    /// </summary>
    public string updated_at;
}

/// <summary>
/// A song's highscore table. The songcodename field identifies which song the list belongs to.
/// </summary>
[Serializable]
public class HighscoresResponse
{
    public bool success;
    public string message;
    public string songcodename;
    public int count;
    public List<HighscoreEntry> highscores;
}

[Serializable]
public class MyHighscoreResponse
{
    public bool success;
    public string message;
    public HighscoreEntry highscore;
}

/// <summary>
/// Per-song play totals: the play count and the stars summed over all plays.
/// </summary>
[Serializable]
public class SongStatsResponse
{
    public bool success;
    public string message;
    public string songcodename;
    public int playedtimes;
    public int totalstars;
}

// ── Leaderboard Models ────────────────────────────────────────────────────────

[Serializable]
public class LeaderboardEntry
{
    /// <summary>
    /// One row of the leaderboard ranking songs, which carries its play and star totals.
    /// </summary>
    public int rank;
    public string songcodename;
    public string songname;
    public string artist;
    public int playedtimes;
    public int totalstars;
}

[Serializable]
public class LeaderboardResponse
{
    public bool success;
    public string message;
    public List<LeaderboardEntry> leaderboard;
}

// ── Season Models ─────────────────────────────────────────────────────────────

[Serializable]
public class SeasonEntry
{
    /// <summary>
    /// The season id is an int here, while SongApiEntry stores season_id as a string.
    /// </summary>
    public int id;
    public string codename;
    public string name;
    public string description;
    public string type;
    public string status;
}

[Serializable]
public class SeasonsResponse
{
    public bool success;
    public string message;
    public int count;
    public List<SeasonEntry> seasons;
}

/// <summary>
/// The season detail reuses SongApiEntry for its songs, so those entries have the same shape as the
/// cached song list.
/// </summary>
[Serializable]
public class SeasonDetailEntry
{
    public int id;
    public string codename;
    public string name;
    public string description;
    public string type;
    public string status;
    public List<SongApiEntry> songs;
}

[Serializable]
public class SeasonDetailResponse
{
    public bool success;
    public string message;
    public SeasonDetailEntry season;
}
