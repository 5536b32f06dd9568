/*
 * Builds the list of remote song pack covers on Start and opens the song pack popup when
 * MenuEvents raises onOpenSongPack. Loading runs in two stages: one request fills
 * StateDataController.onlineSongPacks with pack metadata. A coroutine then requests each pack's
 * detail in turn to fill its song codes, and only after that are covers instantiated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Linq;

public class MenuSongPacks : MonoBehaviour
{
    [SerializeField] GameObject songPackPopup;
    [SerializeField] GameObject onlineSongPackCoverPrefab;
    [SerializeField] GameObject onlineSongPacksHolder;

    void OnEnable()
    {
        MenuEvents.current.onOpenSongPack += OpenSongPack;
    }
    private void OnDisable()
    {
        MenuEvents.current.onOpenSongPack -= OpenSongPack;

    }
    private void OpenSongPack(string songPackCodeName, bool isOnline)
    {
        // Activated before being filled so its OnEnable animation plays, and because Unity starts
        // coroutines only on an active object.
        songPackPopup.SetActive(true);
        if (isOnline)
        {
            songPackPopup.GetComponent<MenuSongPackPopup>().GenerateOnlineSongCovers(songPackCodeName);
        }
        else
        {
            songPackPopup.GetComponent<MenuSongPackPopup>().GenerateSongCovers(songPackCodeName);
        }
    }
    private void Start()
    {
        GetSongPacksListData();
    }
    private void GetSongPacksListData()
    {
        for (int i = 0; i < onlineSongPacksHolder.transform.childCount; i++) //Clear cover Online
        {
            // Destroy takes effect later in the frame, so childCount stays fixed and indexing
            // every child here works.
            Destroy(onlineSongPacksHolder.transform.GetChild(i).gameObject);
        }
        StateDataController.onlineSongPacks.Clear();
        GetSongPacksData();
    }
    public void GetSongPacksData()
    {
        Debug.Log("Processing Song Packs Data");
        StartCoroutine(SongDataManager.instance.GetPacksCoroutine(
            packs =>
            {
                foreach (var pack in packs)
                {
                    var newSongPack = new OnlineSongPack
                    {
                        songPackCodeName = pack.codename,
                        songPackName = pack.songpackname,
                        songPackDescription = pack.description,
                        menuColor = pack.menucolor,
                        madeBy = pack.madeby,
                        songCodes = new System.Collections.Generic.List<string>()
                    };

                    // Dictionary.Add throws if two packs share a codename.
                    StateDataController.onlineSongPacks.Add(newSongPack.songPackCodeName, newSongPack);
                }

                StartCoroutine(GetSongCodesThenProcessData());
            },
            error =>
            {
                Debug.LogException(new Exception(error));
            }
        ));
    }
    // The packs list has no songs: each pack's detail gives its song codes
    IEnumerator GetSongCodesThenProcessData()
    {
        // Iterates a copy of the values; requests run one after another, and a failed one leaves
        // that pack's songCodes empty.
        foreach (var songPack in StateDataController.onlineSongPacks.Values.ToList())
        {
            yield return SongDataManager.instance.GetPackByCodenameCoroutine(songPack.songPackCodeName,
                pack => songPack.songCodes.AddRange(pack.songs.Select(song => song.codename)),
                error => Debug.Log(error));
        }
        ProcessData();
    }
    private void ProcessData()
    {
        foreach (var songPack in StateDataController.onlineSongPacks)
        {
            // One cover per pack in the dictionary, each given only the pack's codename.
            GameObject songPackObject = Instantiate(onlineSongPackCoverPrefab, onlineSongPacksHolder.transform);
            songPackObject.GetComponent<ButtonSongPackOnline>().SetSongPackData(songPack.Key);
        }
        StartCoroutine(WaitOneFrameThenRebuild());
    }
    IEnumerator WaitOneFrameThenRebuild()
    {
        // Waits for end of frame so the new covers are measured, then rebuilds the holder and its
        // parent.
        yield return new WaitForEndOfFrame();

        LayoutRebuilder.ForceRebuildLayoutImmediate(onlineSongPacksHolder.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(onlineSongPacksHolder.transform.parent.GetComponent<RectTransform>());
    }


}
