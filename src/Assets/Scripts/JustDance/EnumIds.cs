/*
 * Nested enums naming game modes and activity kinds, with Activity.None first.
 */
using UnityEngine;

public class EnumIds
{
    public enum Gamemode
    {
        JustDance,
        ChallengeForTheTop
    }

    public enum Activity
    {
        None,
        Normal,
        NonStopShuffle
    }
}
