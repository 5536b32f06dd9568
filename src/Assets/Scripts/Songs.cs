/*
 * Keeps a queue of song requests as two parallel arrays of titles and requesters, and shows the
 * current and next entries on two animated cards. New requests go into slot maxSongs, and
 * currentSong marks the slot now playing; NextSong moves it forward. Every change goes through
 * UpdateList, which shrinks both cards and refreshes their text only after the current card's
 * shrink finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using System;

public class Songs : MonoBehaviour
{
    public int currentSong;
    public int maxSongs;
    public string[] songNames;
    public string[] userNames;

    public GameObject currentSongName;
    public GameObject currentSongUser;
    public GameObject nextSongName;
    public GameObject nextSongUser;
    public GameObject currentSongCard;
    public GameObject nextSongCard;

    private void OnEnable()
    {
        UpdateList();
    }

    public void AddSong(string songName, string userName)
    {
        // Sets both arrays to maxSongs + 2 entries so the new slot and the slot after it both
        // exist.
        Array.Resize(ref songNames, maxSongs + 2);
        Array.Resize(ref userNames, maxSongs + 2);

        // Chat commands keep only the text after the first space: in "!sr Song Title" the space is
        // at index 3, so the substring starts at 4 and yields "Song Title".
        if(songName.StartsWith("!sr") || songName.StartsWith("!song"))
        {
            int index = songName.IndexOf(" ");
            string song = songName.Substring(index+1, songName.Length - index - 1);
            songNames[maxSongs] = song;
        }
        else
        {
            songNames[maxSongs] = songName;
        }
        userNames[maxSongs] = userName;
        maxSongs++;
        UpdateList();
    }

    public void NextSong()
    {
        userNames[currentSong] = "";
        currentSong++;
        UpdateList();
    }

    public void UpdateList()
    {
        currentSongCard.transform.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() =>
        {
            UpdateSongs();
        });
        nextSongCard.transform.DOScale(0, 0.6f).SetEase(Ease.InBack);
    }

    private void UpdateSongs()
    {
        // Grows the arrays when needed so that index currentSong + 1 exists for the next-song
        // card.
        Array.Resize(ref songNames, Math.Max(songNames.Length, currentSong + 2));
        Array.Resize(ref userNames, Math.Max(userNames.Length, currentSong + 2));
        currentSongName.GetComponent<TextMeshProUGUI>().SetText(songNames[currentSong]);
        currentSongUser.GetComponent<TextMeshProUGUI>().SetText(userNames[currentSong]);
        nextSongName.GetComponent<TextMeshProUGUI>().SetText(songNames[currentSong + 1]);
        nextSongUser.GetComponent<TextMeshProUGUI>().SetText(userNames[currentSong + 1]);

        currentSongCard.transform.DOScale(1, 0.6f).SetEase(Ease.OutBack);
        nextSongCard.transform.DOScale(1, 0.6f).SetEase(Ease.OutBack);
    }
}
