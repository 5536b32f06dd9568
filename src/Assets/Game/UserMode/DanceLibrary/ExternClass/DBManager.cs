/*
 * Holds the signed-in user's profile fields and session tokens in static fields shared across
 * scenes; a user counts as logged in when both the session token and the username are set.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

public static class DBManager
{
    // User Data
    public static string username;
    public static string playerType;
    public static string profileImageName;
    public static bool shareScores;
    public static bool showMature;
    public static bool isDancerOfTheWeek;

    // User Session
    public static string sessionToken;
    public static string refreshToken;
    public static long tokenExpiresAt;

    public static bool LoggedIn
    {
        get { return sessionToken != null && username != null; }
    }

    public static void LoggedOut()
    {
        username = null;
        sessionToken = null;
        refreshToken = null;
        tokenExpiresAt = 0;
    }
}
