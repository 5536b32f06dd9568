// Stand-in for the game's songs API (songs-api.example/songs.php): songs, packs and seasons from the catalogue
// files of the data folder, and scores (highscores, leaderboard, song stats, submitscore) kept in scores.json.
using System.Collections.Specialized;
using System.Text.Json;

namespace Servers
{
    public class SongsApi
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        private readonly string _dataPath;
        private readonly AuthService _auth;
        private readonly List<ScoreRecord> _scores;

        public SongsApi(string dataPath, AuthService auth)
        {
            _dataPath = dataPath;
            _auth = auth;
            _scores = File.Exists(ScoresFile) ? JsonSerializer.Deserialize<List<ScoreRecord>>(File.ReadAllText(ScoresFile), Json) : new List<ScoreRecord>();
        }

        private string ScoresFile => Path.Combine(_dataPath, "scores.json");

        public class SongEntry
        {
            public string codename, songname, artist, season_id, status, type, agetype, order, season_codename, season_name;
        }

        public class PackEntry
        {
            public string codename, songpackname, description, menucolor, madeby, agetype, order;
            public List<string> songs;
        }

        public class SeasonEntry
        {
            public int id;
            public string codename, name, description, type, status;
        }

        /// <summary>One play of a song: every submitted score is kept.</summary>
        public class ScoreRecord
        {
            public string username, codename, updated_at;
            public int score, stars;
        }

        public static int StarsFor(int score) => Math.Clamp(score / 2000, 0, 5);

        private List<T> Catalogue<T>(string name)
        {
            string path = Path.Combine(_dataPath, "catalog", name);
            return File.Exists(path) ? JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path), Json) : new List<T>();
        }

        private static object Fail(string message) => new { success = false, message };

        /// <summary>Answers one request; body and bearer token are used by submitscore only.</summary>
        public object Handle(NameValueCollection query, string method, string body, string bearer)
        {
            string codename = query["codename"];
            int limit = int.TryParse(query["limit"], out int l) && l > 0 ? l : 10;
            var songs = Catalogue<SongEntry>("songs.json");
            var song = songs.FirstOrDefault(s => s.codename == codename);
            switch (query["action"])
            {
                case "songs":
                    return new { success = true, message = "Songs retrieved", count = songs.Count, songs };
                case "song":
                    if (song == null) return Fail("Song not found");
                    var inPacks = Catalogue<PackEntry>("packs.json").Where(p => p.songs != null && p.songs.Contains(codename))
                        .Select(p => new { p.codename, p.songpackname, p.menucolor }).ToList();
                    return new
                    {
                        success = true, message = "Song retrieved",
                        song = new
                        {
                            song.codename, song.songname, song.artist, song.season_id, song.status, song.type, song.agetype,
                            song.order, song.season_codename, song.season_name, packs = inPacks,
                        },
                    };
                case "packs":
                    var packs = Catalogue<PackEntry>("packs.json")
                        .Select(p => new { p.codename, p.songpackname, p.description, p.menucolor, p.madeby, p.agetype, p.order }).ToList();
                    return new { success = true, message = "Packs retrieved", count = packs.Count, packs };
                case "pack":
                    var pack = Catalogue<PackEntry>("packs.json").FirstOrDefault(p => p.codename == codename);
                    if (pack == null) return Fail("Pack not found");
                    var packSongs = (pack.songs ?? new List<string>()).Select(c => songs.FirstOrDefault(s => s.codename == c)).Where(s => s != null)
                        .Select(s => new { s.codename, s.songname, s.artist, s.status, s.type, s.agetype, s.order }).ToList();
                    return new
                    {
                        success = true, message = "Pack retrieved",
                        pack = new
                        {
                            pack.codename, pack.songpackname, pack.description, pack.menucolor, pack.madeby, pack.agetype, pack.order,
                            song_count = packSongs.Count, songs = packSongs,
                        },
                    };
                case "seasons":
                    var seasons = Catalogue<SeasonEntry>("seasons.json");
                    return new { success = true, message = "Seasons retrieved", count = seasons.Count, seasons };
                case "highscores":
                    if (song == null) return Fail("Song not found");
                    var highscores = Highscores(codename).Take(limit).ToList();
                    return new { success = true, message = "Highscores retrieved", songcodename = codename, count = highscores.Count, highscores };
                case "songstats":
                    if (song == null) return Fail("Song not found");
                    var (played, totalStars) = Stats(codename);
                    return new { success = true, message = "Song stats retrieved", songcodename = codename, playedtimes = played, totalstars = totalStars };
                case "leaderboard":
                    var leaderboard = songs.Select(s => (s, stats: Stats(s.codename))).Where(x => x.stats.played > 0)
                        .OrderByDescending(x => x.stats.played).ThenByDescending(x => x.stats.stars).Take(limit)
                        .Select((x, i) => new
                        {
                            rank = i + 1, songcodename = x.s.codename, x.s.songname, x.s.artist,
                            playedtimes = x.stats.played, totalstars = x.stats.stars,
                        }).ToList();
                    return new { success = true, message = "Leaderboard retrieved", leaderboard };
                case "submitscore":
                    return SubmitScore(method, body, bearer, songs);
                default:
                    return Fail("Unknown action");
            }
        }

        private object SubmitScore(string method, string body, string bearer, List<SongEntry> songs)
        {
            if (method != "POST") return Fail("POST required");
            string username, codename;
            int score;
            try
            {
                var root = JsonDocument.Parse(body).RootElement;
                username = root.GetProperty("username").GetString();
                codename = root.GetProperty("codename").GetString();
                score = root.GetProperty("score").GetInt32();
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is FormatException)
            {
                return Fail("Expected a JSON body {username, codename, score}");
            }
            if (username == null || _auth.UserOfToken(bearer) != username) return Fail("Invalid or expired session");
            if (!songs.Any(s => s.codename == codename)) return Fail("Song not found");
            if (score < 0) return Fail("Invalid score");

            lock (_scores)
            {
                int previousBest = _scores.Where(r => r.codename == codename && r.username == username).Select(r => r.score).DefaultIfEmpty(0).Max();
                var record = new ScoreRecord
                {
                    username = username, codename = codename, score = score, stars = StarsFor(score),
                    updated_at = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                };
                _scores.Add(record);
                Directory.CreateDirectory(_dataPath);
                File.WriteAllText(ScoresFile, JsonSerializer.Serialize(_scores, Json));
                var (played, totalStars) = Stats(codename);
                return new
                {
                    success = true, message = "Score submitted",
                    result = new
                    {
                        score, record.stars, highscore_beaten = score > previousBest, previous_best = previousBest,
                        leaderboard_rank = Highscores(codename).First(h => h.username == username).rank,
                        song_play_count = played, song_total_stars = totalStars,
                    },
                };
            }
        }

        public class Highscore
        {
            public int rank;
            public string username;
            public int score, stars;
            public string updated_at;
        }

        /// <summary>Each user's best score on the song, best first (an earlier score wins a tie).</summary>
        private List<Highscore> Highscores(string codename)
        {
            lock (_scores)
            {
                return _scores.Where(r => r.codename == codename).GroupBy(r => r.username)
                    .Select(g => g.OrderByDescending(r => r.score).First())
                    .OrderByDescending(r => r.score).ThenBy(r => r.updated_at, StringComparer.Ordinal)
                    .Select((r, i) => new Highscore { rank = i + 1, username = r.username, score = r.score, stars = r.stars, updated_at = r.updated_at })
                    .ToList();
            }
        }

        private (int played, int stars) Stats(string codename)
        {
            lock (_scores)
            {
                var plays = _scores.Where(r => r.codename == codename).ToList();
                return (plays.Count, plays.Sum(r => r.stars));
            }
        }
    }
}
