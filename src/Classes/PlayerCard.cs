/*
 * Profile card data: username, numeric id and songs played, plus the chosen avatar, background,
 * alias, color, music, feedback style and star style names.
 */
using UnityEngine;
public class PlayerCard
{
    public string username { get; set; }
    public int id { get; set; }
    public string avatarName { get; set; }
    public string backgroundName { get; set; }
    public string playerAlias { get; set; }
    public string colorName { get; set; }
    public string musicName { get; set; }
    public string feedbackStyleName { get; set; }
    public string starStyleName { get; set; }
    public int songsPlayed { get; set; }
}
