/*
 * Menu-side song pack record that BundleSongPacksReader fills from a bundle's first JSON entry.
 */
using UnityEngine;
public class SongPack
{
    public string codeName { get; set; }

    public string name { get; set; }

    public string description { get; set; }

    public string color { get; set; }

    public string tagMadeBy { get; set; }

    public string[] songCodes { get; set; }
}
