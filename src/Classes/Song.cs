/*
 * Settable metadata for one song: code name, display fields, colors, tempo, difficulty, player
 * count and bundle and VIP flags. coaches, coachesLevel and movesCount are separate arrays, and
 * nothing here ties their lengths together. Tags exist both as arrays grouped by category and as a
 * single tags string, and the two are not kept in sync here.
 */
using UnityEngine;
public class Song
{
    public string codeName { get; set; }
    public bool isBundleSong { get; set; }
    public bool isVipSong { get; set; }
    public string name { get; set; }
    public string artist { get; set; }
    public string color { get; set; }
    public string secondaryColor { get; set; }
    public string lyricsColor { get; set; }
    public int bpm { get; set; }
    public int lyricsType { get; set; }
    public int difficulty { get; set; }
    public int players { get; set; }
    public int[] movesCount { get; set; }
    public string[] coaches { get; set; }
    public int[] coachesLevel { get; set; }
    public int version { get; set; }
    public string[] tagsOther { get; set; }
    public string tagGame { get; set; }
    public string[] tagsArtist { get; set; }
    public string[] tagsMadeBy { get; set; }
    public string[] tagsPerformance { get; set; }
    public string[] tagsChoreo { get; set; }
    public string[] tagsPictos { get; set; }
    public string[] tagsAssets { get; set; }
    public string[] tagsEditing { get; set; }
    public string tags { get; set; }
}
