/*
 * A serializable snapshot of the player's settings, copied from DBManager's static values when it
 * is constructed.
 */
using System;

[Serializable]
public class PlayerData
{
    public PlayerData()
    {
        this.username = DBManager.username;
        this.shareScores = DBManager.shareScores;
        this.showMature = DBManager.showMature;
    }

    public string username = "";
    public bool shareScores;
    public bool showMature;
}
