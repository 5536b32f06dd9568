// Stand-in for the game's sign-in server (auth.example/login.php): math challenges, login against the shared
// Users collection, session and refresh tokens, and token validation, as JDAuthManager expects them.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using MongoDB.Bson;

namespace Servers
{
    public class AuthService
    {
        private const int ChallengeSeconds = 120;
        private const int RefreshSeconds = 30 * 24 * 3600;

        private readonly DocumentCollection _users;
        private readonly ConcurrentDictionary<string, (double answer, DateTime expires)> _challenges = new ConcurrentDictionary<string, (double, DateTime)>();
        private readonly ConcurrentDictionary<string, (string username, DateTime expires)> _sessions = new ConcurrentDictionary<string, (string, DateTime)>();
        private readonly ConcurrentDictionary<string, (string username, DateTime expires)> _refreshTokens = new ConcurrentDictionary<string, (string, DateTime)>();

        public AuthService(DocumentCollection users) { _users = users; }

        /// <summary>Lifetime of a session token, in seconds.</summary>
        public int TokenSeconds { get; set; } = 3600 * 24;

        /// <summary>The client-side password hash (StateDataController.HashPassword): SHA-256 of UTF-8, lowercase hex.</summary>
        public static string HashPassword(string password) =>
            Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));

        /// <summary>The secret the client derives from a challenge's value (JDAuthManager.ComputeSecret).</summary>
        public static int Secret(double value) => ((int)Math.Floor(value * 13)) ^ 42;

        public object Challenge()
        {
            int a = Random.Shared.Next(1, 20), b = Random.Shared.Next(1, 20), c = Random.Shared.Next(1, 10);
            (string text, double value) = Random.Shared.Next(4) switch
            {
                0 => ($"{a} + {b} * {c}", a + (double)b * c),
                1 => ($"({a} + {b}) * {c}", ((double)a + b) * c),
                2 => ($"{a} * {c} - {b}", (double)a * c - b),
                _ => ($"{a} / {c} + {b}", (double)a / c + b),
            };
            string id = NewToken();
            _challenges[id] = (value, DateTime.UtcNow.AddSeconds(ChallengeSeconds));
            return new { challenge_id = id, equation = text + " = ?" };
        }

        public object Login(string username, string password, string challengeId, int secret)
        {
            if (challengeId == null || !_challenges.TryRemove(challengeId, out var challenge) || challenge.expires < DateTime.UtcNow)
                return new { error = "Invalid or expired challenge" };
            if (secret != Secret(challenge.answer))
                return new { error = "Challenge failed" };
            var user = FindUser(username);
            if (user == null || user.GetValue("password", "").ToString() != HashPassword(password))
                return new { error = "Invalid username or password" };
            return IssueTokens(user["username"].AsString);
        }

        public object Refresh(string refreshToken)
        {
            if (refreshToken == null || !_refreshTokens.TryRemove(refreshToken, out var entry) || entry.expires < DateTime.UtcNow)
                return new { error = "Invalid or expired refresh token" };
            if (FindUser(entry.username) == null)
                return new { error = "User not found" };
            return IssueTokens(entry.username);
        }

        public object Validate(string sessionToken)
        {
            string username = UserOfToken(sessionToken, out var expires);
            var user = FindUser(username);
            if (user == null) return new { error = "Invalid or expired session" };
            return new
            {
                user_id = user["_id"].ToString(),
                username,
                role = user.GetValue("type", "").ToString(),
                status = user.GetValue("status", "").ToString(),
                expires_at = new DateTimeOffset(expires).ToUnixTimeSeconds().ToString(),
            };
        }

        /// <summary>The user name a live session token belongs to, or null.</summary>
        public string UserOfToken(string sessionToken) => UserOfToken(sessionToken, out _);

        private string UserOfToken(string sessionToken, out DateTime expires)
        {
            expires = default;
            if (sessionToken == null || !_sessions.TryGetValue(sessionToken, out var s)) return null;
            expires = s.expires;
            if (s.expires >= DateTime.UtcNow) return s.username;
            _sessions.TryRemove(sessionToken, out _);
            return null;
        }

        private BsonDocument FindUser(string username) =>
            username == null ? null : _users.Find(new BsonDocument("username", username), 1).FirstOrDefault();

        private object IssueTokens(string username)
        {
            string session = NewToken(), refresh = NewToken();
            _sessions[session] = (username, DateTime.UtcNow.AddSeconds(TokenSeconds));
            _refreshTokens[refresh] = (username, DateTime.UtcNow.AddSeconds(RefreshSeconds));
            return new { session_token = session, refresh_token = refresh, expires_in = (long)TokenSeconds };
        }

        private static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
    }
}
