/*
 * Runs song downloads one at a time. Requests arriving through menu events wait in a first-in,
 * first-out queue, and the head is handed to MenuEvents.DoSongDownload. The next download starts
 * only when onNextSongToDownload fires, and when the queue is empty at that point the song list is
 * reloaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class DownloadManager : MonoBehaviour
{
    public class SongDataDownload
    {
        public string songCodeName;
        public string songTitle;
    }

    private readonly Queue<SongDataDownload> downloadQueue = new Queue<SongDataDownload>();
    private SongDataDownload currentDownload;

    private void Start()
    {
        MenuEvents.current.onSongAddToQueue += AddSongToQueue;
        MenuEvents.current.onNextSongToDownload += NextSongToDownload;
    }

    private void OnDestroy()
    {
        MenuEvents.current.onSongAddToQueue -= AddSongToQueue;
        MenuEvents.current.onNextSongToDownload -= NextSongToDownload;
    }

    private void AddSongToQueue(SongDataDownload songData)
    {
        // A request whose code name matches the running download or any queued one is dropped, so
        // each song is queued at most once.
        if (currentDownload != null && currentDownload.songCodeName == songData.songCodeName)
        {
            return;
        }
        foreach (SongDataDownload queued in downloadQueue)
        {
            if (queued.songCodeName == songData.songCodeName)
            {
                return;
            }
        }
        downloadQueue.Enqueue(songData);
        // Starts right away only when idle. Otherwise it waits for the completion event.
        if (currentDownload == null)
        {
            StartNextDownload();
        }
    }

    private void NextSongToDownload()
    {
        currentDownload = null;
        if (downloadQueue.Count == 0)
        {
            MenuEvents.current.ReloadSongs();
            return;
        }
        StartNextDownload();
    }

    private void StartNextDownload()
    {
        currentDownload = downloadQueue.Dequeue();
        MenuEvents.current.DoSongDownload(currentDownload);
    }
}
