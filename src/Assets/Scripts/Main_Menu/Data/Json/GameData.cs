/*
 * Holds one profile's saved state: dancer-card choices, unlocked rewards, per-song results and
 * cumulative stats, serialized to and from JSON as a whole. The field initializers are the
 * defaults for new profiles, and Newtonsoft leaves them in place for any field missing from a
 * loaded file.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class GameData
{
    // Dancer card
    public string playerName = "";
    public string alias = "alias_000";
    public string avatarName = "manedwulf";
    public string color = "golden";
    public string backgroundName = "wulfgdl";
    public string feedbackStyle = "legacy";
    public string starStyle = "jdnext";
    public string menuSong = "sommarjobb";

    // Rewards
    public int mojo;
    public List<string> unlockedAliases = new List<string>();
    public List<string> unlockedColors = new List<string>();
    public List<string> unlockedAvatars = new List<string>();
    public List<string> unlockedBackgrounds = new List<string>();
    public List<string> unlockedScoringEffects = new List<string>();
    public List<string> unlockedStarStyles = new List<string>();
    public List<string> unlockedTracks = new List<string>();

    // Songs
    public HashSet<string> favoriteSongs = new HashSet<string>();
    public Dictionary<string, int> justdance_songScores = new Dictionary<string, int>();
    public Dictionary<string, int> justdance_songStars = new Dictionary<string, int>();
    public Dictionary<string, string> justdance_songPerformance = new Dictionary<string, string>();
    public Dictionary<string, string> justdance_goldPerformance = new Dictionary<string, string>();
    public Dictionary<string, int> justdance_finishPerformance = new Dictionary<string, int>();

    // Stats
    public int playedSongs;
    public int starsEarned;
    public float caloriesBurned;

    /// <summary>
    /// Only the justdance key is recognised, and it sums every song's star count, so 3 and 5 stars
    /// give 8; any other key returns 0.
    /// </summary>
    public int GetTotalStarsObtained(string gameKey)
    {
        switch (gameKey)
        {
            case "justdance":
                return justdance_songStars.Values.Sum();
            default:
                return 0;
        }
    }
}
