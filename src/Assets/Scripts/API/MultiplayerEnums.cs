/// <summary>
/// Message tags shared by the server and the phones. Each ushort value is sent as the DarkRift
/// message tag.
/// </summary>
public static class MultiplayerEnums
{
    /// <summary>
    /// The values are implicit, numbered from 0 in the order declared, so reordering shifts every
    /// later tag.
    /// </summary>
    public enum Tags : ushort
    {
        PlayerConnected,
        Cards,
        SongList,
        ReloadSongList,
        GoMenu,
        Message,
        GivePlayerStar,
        MovementDataDevRequest,
        MovementData,
        MovementReset,
        SongStart,
        LoginSuccessful,
        UserCardsRequest,
        SongListRequest,
        Login,
        Motion,
        Button,
        Scored,
        SelectedCoach,
        MovementDataDev
    }
}
