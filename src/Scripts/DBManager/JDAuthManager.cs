/*
 * Runs a challenge-based login against a JSON web endpoint and keeps the resulting tokens on the
 * device. The data path runs from GetChallengeCoroutine's equation through EvaluateEquation and
 * ComputeSecret into the integer secret that LoginCoroutine sends with the challenge_id and
 * credentials. Tokens are held in static DBManager fields and mirrored into PlayerPrefs.
 * SaveTokens, LoadTokens and ClearTokens keep those two stores in step, and RefreshCoroutine,
 * ValidateCoroutine and IsTokenExpiringSoon read the in-memory copies. The network methods are
 * Unity coroutines that yield on the web request, so a coroutine runner must drive them, and they
 * report only through their callbacks.
 */
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public static class JDAuthManager
{
    private const string API_BASE = "https://auth.example/login.php";
    /// <summary>
    /// Both constants are read only by ComputeSecret, so changing either one changes every secret
    /// that login sends.
    /// </summary>
    private const int ALGO_MULTIPLIER = 13;
    private const int ALGO_XOR_KEY = 42;

    // ═══════════════════════════════════════════
    //  TOKEN PERSISTENCE
    // ═══════════════════════════════════════════
    private const string PREF_SESSION = "jd_session_token";
    private const string PREF_REFRESH = "jd_refresh_token";
    /// <summary>
    /// The expiry is stored as a decimal string of Unix seconds because PlayerPrefs has no setter
    /// for a 64-bit integer.
    /// </summary>
    private const string PREF_EXPIRES = "jd_token_expires";

    /// <summary>
    /// Writes the in-memory fields first and then the persisted copies, so code that reads
    /// DBManager sees the new tokens even before the disk write.
    /// </summary>
    public static void SaveTokens(string session, string refresh, long expiresAt)
    {
        DBManager.sessionToken = session;
        DBManager.refreshToken = refresh;
        DBManager.tokenExpiresAt = expiresAt;
        PlayerPrefs.SetString(PREF_SESSION, session);
        PlayerPrefs.SetString(PREF_REFRESH, refresh);
        PlayerPrefs.SetString(PREF_EXPIRES, expiresAt.ToString());
        // Flushes to storage right away so the tokens are still there if the app is killed before
        // Unity's own save on quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns true only when both a session and a refresh token were stored. On false, the
    /// DBManager fields are left exactly as they were.
    /// </summary>
    public static bool LoadTokens()
    {
        string session = PlayerPrefs.GetString(PREF_SESSION, null);
        string refresh = PlayerPrefs.GetString(PREF_REFRESH, null);
        string expires = PlayerPrefs.GetString(PREF_EXPIRES, "0");

        // A session token without a refresh token counts as no login at all, so a half-written
        // pair is never loaded.
        if (string.IsNullOrEmpty(session) || string.IsNullOrEmpty(refresh))
            return false;

        DBManager.sessionToken = session;
        DBManager.refreshToken = refresh;
        // If the stored value is not a number, TryParse sets tokenExpiresAt to 0.
        // IsTokenExpiringSoon then treats the expiry as unknown rather than imminent.
        long.TryParse(expires, out DBManager.tokenExpiresAt);
        return true;
    }

    /// <summary>
    /// Removes the persisted keys and resets the in-memory fields, so a later LoadTokens returns
    /// false and the validate and refresh coroutines fail early.
    /// </summary>
    public static void ClearTokens()
    {
        PlayerPrefs.DeleteKey(PREF_SESSION);
        PlayerPrefs.DeleteKey(PREF_REFRESH);
        PlayerPrefs.DeleteKey(PREF_EXPIRES);
        PlayerPrefs.Save();

        DBManager.sessionToken = null;
        DBManager.refreshToken = null;
        DBManager.tokenExpiresAt = 0;
    }

    // ═══════════════════════════════════════════
    //  ALGORITHM IMPLEMENTATION
    //  Must match the server exactly.
    // ═══════════════════════════════════════════

    /// <summary>
    /// Parse and evaluate the equation string.
    /// Supports full C# operator precedence: + - * / % == != < > <= >= && || ?: ()
    /// All arithmetic is done in double; final value is mapped to int.
    /// </summary>
    public static double EvaluateEquation(string equation)
    {
        // Strip any trailing " = something"
        var eqMatch = System.Text.RegularExpressions.Regex.Match(equation, "(?<![=!<>])=(?!=)");
        // The lookarounds skip '=' when it is part of ==, !=, <= or >=. For example, "3 + 4 * 2 =
        // ?" is cut to "3 + 4 * 2" and evaluates to 11.
        if (eqMatch.Success) equation = equation.Substring(0, eqMatch.Index).Trim();

        // Simple recursive descent parser that respects all operators
        var parser = new ExpressionParser(equation);
        // Throws on malformed input, such as an empty string or unbalanced parentheses, instead of
        // returning a value, so callers must catch it.
        return parser.Parse();
    }

    /// <summary>
    /// Compute the secret: floor(result * 13) XOR 42
    /// </summary>
    public static int ComputeSecret(double equationResult)
    {
        // Floor runs before the cast, so negative values round down. For example, 11 gives 11*13 =
        // 143, and 143 ^ 42 = 165; -1.5 gives floor(-19.5) = -20, and -20 is then XORed with 42.
        return ((int)Math.Floor(equationResult * ALGO_MULTIPLIER)) ^ ALGO_XOR_KEY;
    }

    // ═══════════════════════════════════════════
    //  NETWORK CALLS
    // ═══════════════════════════════════════════

    /// <summary>Request a new math challenge from the server.</summary>
    public static IEnumerator GetChallengeCoroutine(Action<ChallengeResponse> onDone, Action<string> onError)
    {
        string url = API_BASE + "?action=challenge";
        JDDebugOverlay.LogSend("challenge", "GET " + url);

        // A plain GET carries no body. The default download handler that UnityWebRequest.Get
        // installs supplies downloadHandler.text.
        using (var www = UnityWebRequest.Get(url))
        {
            www.SetRequestHeader("Accept", "application/json");
            yield return www.SendWebRequest();

            // Result is Success only for a completed 2xx response. HTTP error codes and connection
            // failures both take this branch, so the parse below only ever sees success bodies.
            if (www.result != UnityWebRequest.Result.Success)
            {
                JDDebugOverlay.LogError("challenge", www.error + " (HTTP " + www.responseCode + ")");
                onError?.Invoke(www.error);
                yield break;
            }

            JDDebugOverlay.LogRecv("challenge", www.downloadHandler.text);

            var resp = ParseResponse<ChallengeResponse>(www.downloadHandler.text);
            // Only challenge_id is checked. The equation field is handed to onDone as received,
            // even when it is null or empty.
            if (resp == null || string.IsNullOrEmpty(resp.challenge_id))
            {
                JDDebugOverlay.LogError("challenge", "Invalid response — no challenge_id");
                onError?.Invoke("Invalid challenge response");
                yield break;
            }

            onDone?.Invoke(resp);
        }
    }

    /// <summary>Login with username + password + solved challenge.</summary>
    public static IEnumerator LoginCoroutine(string username, string password, string challengeId, int secret,
                                              Action<LoginResponse> onDone, Action<string> onError)
    {
        string url = API_BASE + "?action=login";
        // LoginRequest's field names become the JSON keys, so they must match what the endpoint
        // reads.
        string body = JsonConvert.SerializeObject(new LoginRequest
        {
            username = username,
            password = password,
            challenge_id = challengeId,
            secret = secret
        });

        // The logged copy is a separate anonymous object with the password replaced by "***"; the
        // real body is the one serialized above.
        JDDebugOverlay.LogSend("login", "POST " + url + " | " + JsonConvert.SerializeObject(new { username, challenge_id = challengeId, secret, password = "***" }));

        byte[] bodyRaw = Encoding.UTF8.GetBytes(body);
        using (var www = new UnityWebRequest(url, "POST"))
        {
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Accept", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                JDDebugOverlay.LogError("login", www.error + " (HTTP " + www.responseCode + ")");
                onError?.Invoke(www.error);
                yield break;
            }

            // Only the response length is logged, because the body carries the session and refresh
            // tokens.
            JDDebugOverlay.LogRecv("login", "(" + www.downloadHandler.text.Length + " chars, tokens redacted)");

            var resp = ParseResponse<LoginResponse>(www.downloadHandler.text);
            // A 2xx body that holds an "error" field still counts as a failure. Its text is passed
            // to onError, with a fixed message when the body did not parse.
            if (resp == null || !string.IsNullOrEmpty(resp.error))
            {
                JDDebugOverlay.LogError("login", resp?.error ?? "Login failed (null response)");
                onError?.Invoke(resp?.error ?? "Login failed");
                yield break;
            }

            // Validate the token received
            if (string.IsNullOrEmpty(resp.session_token))
            {
                JDDebugOverlay.LogError("login", "No session_token in response");
                onError?.Invoke("No session token returned");
                yield break;
            }

            JDDebugOverlay.Log("Login OK — session token received");
            // This method does not store the tokens. The LoginResponse goes to onDone as is,
            // unlike RefreshCoroutine, which calls SaveTokens itself.
            onDone?.Invoke(resp);
        }
    }

    /// <summary>Refresh an expired session using a refresh token.</summary>
    public static IEnumerator RefreshCoroutine(Action<bool> onDone)
    {
        // Reads the in-memory copy, so SaveTokens or LoadTokens must have filled DBManager first;
        // otherwise the call ends at once with false.
        string refreshToken = DBManager.refreshToken;
        if (string.IsNullOrEmpty(refreshToken))
        {
            JDDebugOverlay.LogError("refresh", "No refresh token available");
            onDone?.Invoke(false);
            yield break;
        }

        string url = API_BASE + "?action=refresh";
        JDDebugOverlay.LogSend("refresh", "POST " + url + " | {refresh_token: \"***\"}");

        string body = JsonConvert.SerializeObject(new RefreshRequest { refresh_token = refreshToken });
        byte[] bodyRaw = Encoding.UTF8.GetBytes(body);
        using (var www = new UnityWebRequest(url, "POST"))
        {
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Accept", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                JDDebugOverlay.LogError("refresh", www.error + " (HTTP " + www.responseCode + ")");
                onDone?.Invoke(false);
                yield break;
            }

            JDDebugOverlay.LogRecv("refresh", "(" + www.downloadHandler.text.Length + " chars, tokens redacted)");

            var resp = ParseResponse<LoginResponse>(www.downloadHandler.text);
            if (resp == null || string.IsNullOrEmpty(resp.session_token))
            {
                JDDebugOverlay.LogError("refresh", "No session_token in refresh response");
                onDone?.Invoke(false);
                yield break;
            }

            // Turns the relative lifetime into an absolute Unix time. For example, a current time
            // of 1,000,000 plus expires_in of 3600 stores 1,003,600, the value IsTokenExpiringSoon
            // compares against.
            long newExpires = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + resp.expires_in;
            // Both the session and refresh tokens are replaced from the response, in memory and in
            // PlayerPrefs.
            SaveTokens(resp.session_token, resp.refresh_token, newExpires);
            JDDebugOverlay.Log("Token refreshed — new expiry in " + resp.expires_in + "s");
            onDone?.Invoke(true);
        }
    }

    /// <summary>Validate the current session token.</summary>
    public static IEnumerator ValidateCoroutine(Action<ValidateResponse> onDone, Action<string> onError)
    {
        string token = DBManager.sessionToken;
        if (string.IsNullOrEmpty(token))
        {
            JDDebugOverlay.LogError("validate", "No session token to validate");
            onError?.Invoke("No session token");
            yield break;
        }

        string url = API_BASE + "?action=validate";
        JDDebugOverlay.LogSend("validate", "POST " + url + " | {session_token: \"***\"}");

        // The token is sent twice, in the JSON body and in the Bearer Authorization header set
        // below.
        string body = JsonConvert.SerializeObject(new { session_token = token });
        byte[] bodyRaw = Encoding.UTF8.GetBytes(body);
        using (var www = new UnityWebRequest(url, "POST"))
        {
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Accept", "application/json");
            www.SetRequestHeader("Authorization", "Bearer " + token);
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                JDDebugOverlay.LogError("validate", www.error + " (HTTP " + www.responseCode + ")");
                onError?.Invoke(www.error);
                yield break;
            }

            JDDebugOverlay.LogRecv("validate", www.downloadHandler.text);

            var resp = ParseResponse<ValidateResponse>(www.downloadHandler.text);
            // As with login, a 2xx reply that carries an "error" field goes to onError rather than
            // onDone.
            if (resp == null || !string.IsNullOrEmpty(resp.error))
            {
                JDDebugOverlay.LogError("validate", resp?.error ?? "Null response");
                onError?.Invoke(resp?.error ?? "Validation failed");
                yield break;
            }

            JDDebugOverlay.Log("Session valid — user=" + resp.username + " role=" + resp.role + " expires=" + resp.expires_at);
            onDone?.Invoke(resp);
        }
    }

    // ═══════════════════════════════════════════
    //  HELPERS
    // ═══════════════════════════════════════════

    /// <summary>Check if the token expires within 1 hour.</summary>
    public static bool IsTokenExpiringSoon()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // An expiry of 0 means unknown and yields false. For example, an expiry of 10,000 at a
        // current time of 7,000 leaves 3,000 seconds, which is under 3,600 and so yields true; an
        // already passed expiry gives a negative gap and also yields true.
        return DBManager.tokenExpiresAt > 0 && (DBManager.tokenExpiresAt - now) < 3600;
    }

    /// <summary>The response's JSON, or null when the body is not JSON (such as an HTML error page).</summary>
    private static T ParseResponse<T>(string text) where T : class
    {
        try
        {
            // Only JsonException is caught. A non-JSON body, such as an HTML error page, becomes
            // null, which every caller treats as a failed response.
            return JsonConvert.DeserializeObject<T>(text);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    // ═══════════════════════════════════════════
    //  EXPRESSION PARSER
    //  Real recursive descent parser with full C# operator precedence:
    //  ||  →  &&  →  == !=  →  < > <= >=  →  + -  →  * / %  →  ()  unary
    // ═══════════════════════════════════════════
    private class ExpressionParser
    {
        private readonly string _s;
        /// <summary>
        /// This is the single read cursor shared by all the Parse methods. Each method advances it
        /// past what it consumed, so the call order below decides precedence.
        /// </summary>
        private int _pos;

        public ExpressionParser(string input)
        {
            // A null input becomes empty text, which makes ParsePrimary throw "Unexpected end of
            // expression".
            _s = input ?? "";
            _pos = 0;
        }

        public double Parse()
        {
            double val = ParseTernary();
            Skip();
            // Anything left after a complete expression, such as a stray ')' or a lone '=', is
            // rejected rather than ignored.
            if (_pos < _s.Length)
                throw new Exception("Unexpected token '" + _s[_pos] + "' at position " + _pos);
            return val;
        }

        private void Skip()
        {
            while (_pos < _s.Length && char.IsWhiteSpace(_s[_pos])) _pos++;
        }

        // Ternary: a ? b : c  (lowest)
        private double ParseTernary()
        {
            double cond = ParseOr();
            Skip();
            // The branches recurse into ParseTernary, so "a ? b : c ? d : e" groups to the right.
            // For example, "1 ? 5 : 7" gives 5 and "0 ? 5 : 7" gives 7.
            if (_pos < _s.Length && _s[_pos] == '?')
            {
                _pos++;
                double ifTrue = ParseTernary();
                Skip();
                if (_pos >= _s.Length || _s[_pos] != ':')
                    throw new Exception("Expected ':' in ternary");
                _pos++;
                double ifFalse = ParseTernary();
                // Both branches have already been parsed and evaluated; only the choice of value
                // depends on the condition.
                return cond != 0 ? ifTrue : ifFalse;
            }
            return cond;
        }

        // ||
        private double ParseOr()
        {
            double left = ParseAnd();
            while (true)
            {
                Skip();
                if (!Peek2('|', '|')) break;
                _pos += 2;
                double right = ParseAnd();
                // There is no short-circuit, because the right side must be parsed to advance the
                // cursor anyway. The result is always 1 or 0, and any nonzero operand counts as
                // true.
                left = (left != 0 || right != 0) ? 1 : 0;
            }
            return left;
        }

        // &&
        private double ParseAnd()
        {
            double left = ParseCmp();
            while (true)
            {
                Skip();
                if (!Peek2('&', '&')) break;
                _pos += 2;
                double right = ParseCmp();
                left = (left != 0 && right != 0) ? 1 : 0;
            }
            return left;
        }

        // == !=, over < > <= >= (relational: those only)
        private double ParseCmp(bool relational = false)
        {
            // With relational false, this handles == and != and hands their right side to
            // ParseCmp(true), which stops at == and !=. That makes < > <= >= bind tighter. For
            // example, "1 == 2 < 3" becomes 1 == (2 < 3), which is 1.
            double left = ParseAdd();
            while (true)
            {
                Skip();
                if (_pos >= _s.Length) break;
                // Checks for two-character operators run before single '<' and '>', so "<=" is not
                // read as '<' followed by a stray '='.
                if (!relational && Peek2('=', '=')) { _pos += 2; left = (left == ParseCmp(true)) ? 1 : 0; }
                else if (!relational && Peek2('!', '=')) { _pos += 2; left = (left != ParseCmp(true)) ? 1 : 0; }
                else if (Peek2('<', '=')) { _pos += 2; left = (left <= ParseAdd()) ? 1 : 0; }
                else if (Peek2('>', '=')) { _pos += 2; left = (left >= ParseAdd()) ? 1 : 0; }
                else if (_s[_pos] == '<') { _pos++; left = (left < ParseAdd()) ? 1 : 0; }
                else if (_s[_pos] == '>') { _pos++; left = (left > ParseAdd()) ? 1 : 0; }
                else break;
            }
            return left;
        }

        // + -
        private double ParseAdd()
        {
            double left = ParseMul();
            while (true)
            {
                Skip();
                // The loop applies each operator to the running total, making + and -
                // left-associative. For example, "10 - 3 - 2" gives 5, not 9.
                if (_pos < _s.Length && _s[_pos] == '+') { _pos++; left += ParseMul(); }
                else if (_pos < _s.Length && _s[_pos] == '-') { _pos++; left -= ParseMul(); }
                else break;
            }
            return left;
        }

        // * / %
        private double ParseMul()
        {
            double left = ParseUnary();
            while (true)
            {
                Skip();
                // Arithmetic is in double, so x/0 gives infinity and x%0 gives NaN instead of
                // throwing. The sign of % follows the dividend, so -7 % 3 is -1.
                if (_pos < _s.Length && _s[_pos] == '*') { _pos++; left *= ParseUnary(); }
                else if (_pos < _s.Length && _s[_pos] == '/') { _pos++; left /= ParseUnary(); }
                else if (_pos < _s.Length && _s[_pos] == '%') { _pos++; left %= ParseUnary(); }
                else break;
            }
            return left;
        }

        // unary minus
        private double ParseUnary()
        {
            Skip();
            // A sign applies directly to a primary, so it binds tighter than * and "-2*3" is
            // (-2)*3. Only one sign is taken, so "--3" reaches ParsePrimary at '-' and throws.
            if (_pos < _s.Length && _s[_pos] == '-')
            {
                _pos++;
                double val = ParsePrimary();
                return -val;
            }
            if (_pos < _s.Length && _s[_pos] == '+')
            {
                _pos++;
                return ParsePrimary();
            }
            return ParsePrimary();
        }

        // ( expr ) | number
        private double ParsePrimary()
        {
            Skip();
            if (_pos >= _s.Length) throw new Exception("Unexpected end of expression");

            // A parenthesized group restarts at the lowest precedence, so any operator, including
            // the ternary, may appear inside.
            if (_s[_pos] == '(')
            {
                _pos++;
                double val = ParseTernary();
                Skip();
                if (_pos >= _s.Length || _s[_pos] != ')') throw new Exception("Expected ')'");
                _pos++;
                return val;
            }

            // Parse number (integer or decimal)
            int start = _pos;
            while (_pos < _s.Length && (char.IsDigit(_s[_pos]) || _s[_pos] == '.')) _pos++;
            // The scan accepts digits and dots in any order. Text such as "1.2.3" passes the scan
            // and then makes double.Parse throw a FormatException.
            if (_pos == start) throw new Exception("Expected number at position " + _pos);
            // The invariant culture keeps '.' as the decimal separator whatever the device locale
            // is.
            return double.Parse(_s.Substring(start, _pos - start), System.Globalization.CultureInfo.InvariantCulture);
        }

        private bool Peek2(char a, char b)
        {
            // Returns false when fewer than two characters remain, so a lone trailing '|' or '&'
            // is not consumed and Parse then rejects it.
            return _pos + 1 < _s.Length && _s[_pos] == a && _s[_pos + 1] == b;
        }
    }

    // ═══════════════════════════════════════════
    //  JSON RESPONSE STRUCTS
    // ═══════════════════════════════════════════

    [Serializable]
    public class ChallengeResponse
    {
        /// <summary>
        /// Its presence is the only test GetChallengeCoroutine applies to a challenge reply.
        /// </summary>
        public string challenge_id;
        public string equation;
    }

    [Serializable]
    private class LoginRequest
    {
        public string username;
        public string password;
        public string challenge_id;
        /// <summary>
        /// The secret is sent as a JSON number, namely the integer that ComputeSecret returns.
        /// </summary>
        public int secret;
    }

    [Serializable]
    public class LoginResponse
    {
        public string session_token;
        public string refresh_token;
        /// <summary>
        /// The refresh code treats this as seconds from now, adding it to the current Unix time.
        /// </summary>
        public long expires_in;
        public string error;
    }

    [Serializable]
    private class RefreshRequest
    {
        public string refresh_token;
    }

    [Serializable]
    public class ValidateResponse
    {
        public string user_id;
        public string username;
        public string role;
        public string status;
        /// <summary>
        /// Unlike tokenExpiresAt, this is kept as text and is only logged, never parsed.
        /// </summary>
        public string expires_at;
        public string error;
    }
}
