/*
 * Collects timestamped, colour-tagged log lines in one persistent instance and draws them as a
 * full-screen IMGUI panel that F6 toggles. AutoInit creates it before the first scene loads, and
 * Awake hooks Unity's log stream. The static helpers add auth request, response and failure lines
 * through the same Append. Append trims the buffer past 40,000 characters and asks OnGUI to jump
 * to the bottom on its next repaint.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Live debug overlay — shows when Auth API requests are made and responses arrive.
/// Auto-initializes (no GameObject setup required).
/// Toggle with F6.
/// </summary>
public class JDDebugOverlay : MonoBehaviour
{
    public static JDDebugOverlay Instance { get; private set; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void AutoInit()
    {
        // AddComponent runs Awake at once, which sets Instance and subscribes to the log, so the
        // ready line below is the first entry.
        if (Instance != null) return;
        var go = new GameObject("[JDDebugOverlay]");
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<JDDebugOverlay>();
        Log("Debug overlay ready — F6 to toggle");
    }

    void Awake()
    {
        // Any later instance destroys its own GameObject, keeping the first one and its log.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        Application.logMessageReceived += OnUnityLog;
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= OnUnityLog;
    }

    // ── Unity log capture ────────────────────────────────────────────────────
    void OnUnityLog(string condition, string stackTrace, LogType type)
    {
        // Assert and plain Log messages both fall under the default [LOG] prefix.
        string prefix = type switch
        {
            LogType.Error     => "<color=#ff6b6b>[ERROR]</color>",
            LogType.Exception => "<color=#ff4444>[EXCEPTION]</color>",
            LogType.Warning   => "<color=#ffd93d>[WARN]</color>",
            _                 => "<color=#aaaaaa>[LOG]</color>"
        };
        Append($"{prefix} {condition}");
        // Only errors and exceptions add a stack trace line, and only its first line, greyed and
        // indented.
        if ((type == LogType.Exception || type == LogType.Error) &&
            !string.IsNullOrEmpty(stackTrace))
        {
            string[] lines = stackTrace.Split('\n');
            string firstLine = lines[0].Trim();
            if (!string.IsNullOrEmpty(firstLine))
                Append($"    <color=#888888>{firstLine}</color>");
        }
    }

    // ── Input ────────────────────────────────────────────────────────────────
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F6))
            _visible = !_visible;
    }

    // ── Static helpers for Auth API callers ─────────────────────────────────

    public static void Log(string message)
        => Instance?.Append($"<color=#88d8ff>[AUTH]</color> {message}");

    /// <summary>
    /// Like every static helper, this does nothing while Instance is null; the JSON is written as
    /// given.
    /// </summary>
    public static void LogSend(string label, string json)
    {
        Instance?.Append($"<color=#a8e6cf>[SEND:{label}]</color> {json}");
    }

    public static void LogRecv(string label, string json)
        => Instance?.Append($"<color=#ffd3b6>[RECV:{label}]</color> {json}");

    public static void LogError(string label, string error)
        => Instance?.Append($"<color=#ff6b6b>[FAIL:{label}]</color> {error}");

    // ── Internals ────────────────────────────────────────────────────────────
    void Append(string line)
    {
        _sb.AppendLine($"[{DateTime.Now:HH:mm:ss.fff}] {line}");
        // Cap at ~40 KB to stay memory-safe
        if (_sb.Length > 40_000)
        {
            string s = _sb.ToString();
            // Keeps roughly the newest 25,000 characters, starting after the first newline in that
            // tail, so no partial entry remains. Example: at 40,050 characters the search starts
            // at 15,050. With no newline there, everything is cleared.
            int cut = s.IndexOf('\n', s.Length - 25_000);
            _sb.Clear();
            if (cut >= 0)
                _sb.Append(s.Substring(cut + 1));
        }
        // Any new line, even while the panel is hidden, schedules a jump to the bottom.
        _autoScroll = true;
    }

    void OnGUI()
    {
        if (!_visible) return;

        // The styles copy GUI.skin, which is only usable inside OnGUI, so they are built here on
        // the first visible draw.
        if (!_stylesInit) InitStyles();

        float w = Screen.width  - 20f;
        float h = Screen.height - 20f;

        // Background
        GUI.color = new Color(0f, 0f, 0f, 0.88f);
        GUI.DrawTexture(new Rect(10, 10, w, h), Texture2D.whiteTexture);
        GUI.color = Color.white;

        // Header
        var header = new Rect(15, 14, w - 120, 28);
        GUI.Label(header, "JD Auth Debug  <color=#888>[F6 toggle]</color>", _headerStyle);

        if (GUI.Button(new Rect(w - 95, 16, 60, 22), "Clear"))
        {
            _sb.Clear();
            _autoScroll = true;
        }
        if (GUI.Button(new Rect(w - 30, 16, 24, 22), "×"))
            _visible = false;

        // Divider
        GUI.color = new Color(1,1,1,0.15f);
        GUI.DrawTexture(new Rect(15, 42, w - 20, 1), Texture2D.whiteTexture);
        GUI.color = Color.white;

        // Scroll area
        float rowHeight = _labelStyle.lineHeight + 1f;
        int lineCount = 0;
        string logText = _sb.ToString();
        // The larger of the newline count times row height and the wrapped height wins, plus 10
        // px. Example: 50 lines at a 14 px row give 710 px.
        foreach (char c in logText) if (c == '\n') lineCount++;
        // Entries wider than the label (the scroll area less its scrollbar) wrap onto more rows
        _contentHeight = Mathf.Max(lineCount * rowHeight, _labelStyle.CalcHeight(new GUIContent(logText), w - 36f)) + 10f;

        var scrollArea = new Rect(15, 48, w - 20, h - 58);
        var viewRect   = new Rect(0, 0, scrollArea.width - 16, Mathf.Max(_contentHeight, scrollArea.height));

        // Auto-scroll to bottom on new content
        if (_autoScroll && Event.current.type == EventType.Repaint)
        {
            // The jump is applied on Repaint only, once per new content, and is clamped at 0.
            // Example: 900 px of content in a 600 px area scrolls to 300.
            _scroll.y = Mathf.Max(0, _contentHeight - scrollArea.height);
            _autoScroll = false;
        }

        // The returned position is stored back, so manual scrolling holds until the next new line.
        _scroll = GUI.BeginScrollView(scrollArea, _scroll, viewRect);
        GUI.Label(new Rect(0, 0, viewRect.width, viewRect.height), logText, _labelStyle);
        GUI.EndScrollView();
    }

    void InitStyles()
    {
        _headerStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize  = 13,
            fontStyle = FontStyle.Bold,
            richText  = true
        };
        _headerStyle.normal.textColor = Color.white;

        _labelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize  = 11,
            wordWrap  = true,
            richText  = true
        };
        _labelStyle.normal.textColor = new Color(0.9f, 0.9f, 0.9f);

        _stylesInit = true;
    }

    /// <summary>
    /// The whole log lives in this one buffer: Append grows and trims it, Clear empties it, and
    /// OnGUI copies it each draw.
    /// </summary>
    readonly StringBuilder _sb = new StringBuilder();
    bool _visible    = false;
    bool _autoScroll = true;
    Vector2 _scroll;
    GUIStyle _areaStyle;
    GUIStyle _labelStyle;
    GUIStyle _headerStyle;
    bool _stylesInit = false;
    float _contentHeight = 0f;
}
