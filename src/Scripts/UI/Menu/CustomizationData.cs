/*
 * An asset whose getters each load every MenuUnlockable found under a fixed Resources folder for
 * one category. It keeps no fields and caches nothing, so each call loads again and returns a new
 * array. Objects of other types in those folders are left out.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Customization/Customization Data")]
public class CustomizationData : ScriptableObject
{
    public IEnumerable<MenuUnlockable> GetAliases()
    {
        return Resources.LoadAll<MenuUnlockable>("GameData/Aliases");
    }

    public IEnumerable<MenuUnlockable> GetColors()
    {
        return Resources.LoadAll<MenuUnlockable>("GameData/Colors");
    }

    public IEnumerable<MenuUnlockable> GetAvatars()
    {
        return Resources.LoadAll<MenuUnlockable>("GameData/Avatars");
    }

    public IEnumerable<MenuUnlockable> GetBackgrounds()
    {
        return Resources.LoadAll<MenuUnlockable>("GameData/Backgrounds");
    }

    public IEnumerable<MenuUnlockable> GetScoringEffects()
    {
        return Resources.LoadAll<MenuUnlockable>("GameData/ScoringStyles");
    }

    public IEnumerable<MenuUnlockable> GetStarStyles()
    {
        return Resources.LoadAll<MenuUnlockable>("GameData/Stars");
    }

    public IEnumerable<MenuUnlockable> GetMenuTracks()
    {
        return Resources.LoadAll<MenuUnlockable>("GameData/MenuTracks");
    }
}
