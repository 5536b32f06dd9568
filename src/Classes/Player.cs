/*
 * Minimal player record holding a username and a string id.
 */
using UnityEngine;
public class Player
{
    public string username { get; set; }
    public string id { get; set; }
}
