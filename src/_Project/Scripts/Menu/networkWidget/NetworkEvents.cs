/*
 * Static event hub: whichever instance runs Awake last becomes current, and its methods raise
 * onPlayerJoin or onSendSongDataToDevices, doing nothing when no handler is attached.
 */
using MultiplayerGameModels;
using System;
using UnityEngine;

public class NetworkEvents : MonoBehaviour
{
    public static NetworkEvents current;

    private void Awake()
    {
        current = this;
    }

    public event Action<string> onPlayerJoin;
    public void PlayerJoin(string id)
    {
        if (onPlayerJoin != null)
        {
            onPlayerJoin(id);
        }
    }

    public event Action<SongStartDataSend> onSendSongDataToDevices;
    public void SendSongDataToDevices(SongStartDataSend songData)
    {
        if (onSendSongDataToDevices != null)
        {
            onSendSongDataToDevices(songData);
        }
    }
}
