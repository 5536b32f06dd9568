/*
 * One leaderboard row: user name, score and position.
 */
using UnityEngine;
public class LeaderboardData
{
    public string userName { get; set; }
    public int score { get; set; }
    public int position { get; set; }
}
