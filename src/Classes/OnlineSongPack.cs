/*
 * Song pack metadata; unlike SongPack, it keeps songCodes as a list and has a madeBy string.
 */
using System.Collections.Generic;
using UnityEngine;
public class OnlineSongPack
{
    public string songPackCodeName { get; set; }
    public string songPackName { get; set; }
    public string songPackDescription { get; set; }
    public string menuColor { get; set; }
    public string madeBy { get; set; }
    public List<string> songCodes { get; set; }
}
