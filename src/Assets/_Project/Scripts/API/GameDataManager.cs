/*
 * Wraps calls to one JSON endpoint, where an action query parameter picks the operation, and
 * reports each result through success and error callbacks. Every read (leaderboard, seasons, song
 * stats, highscores) goes through the generic GetCoroutine. It sends a GET, parses the body with
 * JsonUtility, and uses two small delegates from the caller to read that response type's success
 * flag and message. Score submission builds its own POST with a bearer token taken from DBManager.
 * The public Get methods run their coroutine on this component, so they need a live instance, and
 * the lazy accessor creates one on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Talks to the scores API: highscores, leaderboard, song stats, seasons and score submission
/// </summary>
public class GameDataManager : MonoBehaviour
{
    private static GameDataManager _instance;
    public static GameDataManager instance
    {
        get
        {
            // Creates a GameObject holding this component when none exists, so callers never get
            // null. AddComponent runs Awake at once, which registers the new component and keeps
            // it across scene loads.
            if (_instance == null)
            {
                GameObject go = new GameObject("GameDataManager");
                _instance = go.AddComponent<GameDataManager>();
            }
            return _instance;
        }
    }

    private const string API_BASE = "https://songs-api.example/songs.php";

    void Awake()
    {
        // A second copy, such as one placed in a later scene, destroys its whole GameObject,
        // including any other components on it. Only the first instance keeps serving calls.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(this);
    }

    // ── Callbacks-based API ───────────────────────────────────────────────────

    public void GetHighscores(string songCodeName, Action<List<HighscoreEntry>> onSuccess, Action<string> onError, int limit)
    {
        // The coroutine takes limit as its second argument, while this public method takes it
        // last.
        StartCoroutine(GetHighscoresCoroutine(songCodeName, limit, onSuccess, onError));
    }

    public void GetLeaderboard(Action<List<LeaderboardEntry>> onSuccess, Action<string> onError, int limit)
    {
        // A missing list in the parsed response becomes an empty list, so onSuccess gets an empty
        // list rather than null on this path.
        StartCoroutine(GetCoroutine<LeaderboardResponse>($"{API_BASE}?action=leaderboard&limit={limit}",
            response => response.success, response => response.message,
            response => onSuccess?.Invoke(response.leaderboard ?? new List<LeaderboardEntry>()), onError));
    }

    public void GetSeasons(Action<List<SeasonEntry>> onSuccess, Action<string> onError)
    {
        StartCoroutine(GetCoroutine<SeasonsResponse>($"{API_BASE}?action=seasons",
            response => response.success, response => response.message,
            response => onSuccess?.Invoke(response.seasons ?? new List<SeasonEntry>()), onError));
    }

    public void GetSongStats(string songCodeName, Action<SongStatsResponse> onSuccess, Action<string> onError)
    {
        // The code name is URL-escaped so characters such as spaces or '&' in it cannot break the
        // query string.
        StartCoroutine(GetCoroutine<SongStatsResponse>($"{API_BASE}?action=songstats&codename={UnityWebRequest.EscapeURL(songCodeName)}",
            response => response.success, response => response.message, onSuccess, onError));
    }

    // ── Coroutines ────────────────────────────────────────────────────────────

    public IEnumerator GetHighscoresCoroutine(string songCodeName, int limit, Action<List<HighscoreEntry>> onSuccess, Action<string> onError)
    {
        // Public so a caller can yield on it inside its own coroutine. It only builds the
        // enumerator and starts nothing by itself.
        return GetCoroutine<HighscoresResponse>($"{API_BASE}?action=highscores&codename={UnityWebRequest.EscapeURL(songCodeName)}&limit={limit}",
            response => response.success, response => response.message,
            response => onSuccess?.Invoke(response.highscores ?? new List<HighscoreEntry>()), onError);
    }

    public IEnumerator SubmitScoreCoroutine(string songCodeName, int score, Action<SubmitScoreResult> onSuccess, Action<string> onError)
    {
        // The username is read from DBManager when the call is made, and the field names of
        // SubmitScoreRequest become the JSON keys.
        string body = JsonUtility.ToJson(new SubmitScoreRequest { username = DBManager.username, codename = songCodeName, score = score });
        using (UnityWebRequest req = new UnityWebRequest($"{API_BASE}?action=submitscore", "POST"))
        {
            req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Accept", "application/json");
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + DBManager.sessionToken);
            yield return req.SendWebRequest();

            // Any result other than Success, including an HTTP error status, passes only req.error
            // to onError, so a JSON message in an error body is not read.
            if (req.result != UnityWebRequest.Result.Success)
            {
                onError?.Invoke(req.error);
                yield break;
            }

            SubmitScoreResponse response = JsonUtility.FromJson<SubmitScoreResponse>(req.downloadHandler.text);
            if (response == null || !response.success)
            {
                // A null parse result and a failed response both reach onError, with a fixed text
                // when there is no server message.
                onError?.Invoke(response?.message ?? "Score not submitted");
                yield break;
            }

            onSuccess?.Invoke(response.result);
        }
    }

    /// <summary>
    /// JsonUtility gives the response types no shared base, so callers pass succeeded and message
    /// to read those fields. The using block disposes the request when the coroutine ends, on
    /// success or on yield break.
    /// </summary>
    private IEnumerator GetCoroutine<T>(string url, Func<T, bool> succeeded, Func<T, string> message, Action<T> onSuccess, Action<string> onError)
    {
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

            T response = JsonUtility.FromJson<T>(req.downloadHandler.text);
            if (response == null || !succeeded(response))
            {
                // "Empty response" covers a parse that produced null. Otherwise the server's own
                // message is passed on.
                onError?.Invoke(response != null ? message(response) : "Empty response");
                yield break;
            }

            onSuccess?.Invoke(response);
        }
    }

    /// <summary>
    /// Serialized by JsonUtility, so renaming a field changes the request body sent to the server.
    /// </summary>
    [Serializable]
    private class SubmitScoreRequest
    {
        public string username;
        public string codename;
        public int score;
    }
}
