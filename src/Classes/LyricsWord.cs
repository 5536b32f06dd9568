/*
 * One lyric word with time, duration, text and an integer isLineEnding.
 */
using UnityEngine;
public class LyricsWord
{
    public float time { get; set; }
    public float duration { get; set; }
    public string text { get; set; }
    public int isLineEnding { get; set; }
}
