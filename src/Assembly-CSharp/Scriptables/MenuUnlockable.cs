/*
 * An unlockable menu item made in the editor, with display text, an image, a price, a tempo, and
 * flags for unlocked and VIP-only status.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MenuUnlockable", menuName = "JDEXE/Unlockable")]
public class MenuUnlockable : ScriptableObject
{
    public string codeName;
    public string title;
    public string description;
    public bool unlocked;
    public bool vipReward;
    public Sprite image;
    public int price;
    public int bpm;
}
